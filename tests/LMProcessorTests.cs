/*
 * Tests of LMProcessor: both fitting methods must reproduce an exact straight line, F must give
 * its expected values at X0 and at an overflowing exponent, null input must throw, and the
 * analytic Jacobian must match central differences of the residual function.
 */
using System;
using LMGui;
using Xunit;

public class LMProcessorTests
{
	// Points of y = 2 + 3x, which the model meets exactly (B = 0 makes the sigmoid term flat).
	static LMProcessor.Pt[] Line()
	{
		LMProcessor.Pt[] points = new LMProcessor.Pt[7];
		for (int i = 0; i < points.Length; i++)
			points[i] = new LMProcessor.Pt { X = i, Y = 2 + 3 * i };
		return points;
	}

	[Theory]
	[InlineData(LMProcessor.Method.V)]
	[InlineData(LMProcessor.Method.VJ)]
	public void CalculateFitsAStraightLine(LMProcessor.Method method)
	{
		LMProcessor.Pt[] points = Line();
		LMProcessor.Result result = new LMProcessor().Calculate(points, method);

		Assert.Equal(4, result.RetCode);
		Assert.Equal(1, result.R, 6);
		// CalculatedData must hold one point per input with the same X, so fitted Y values can be
		// compared index by index.
		Assert.Equal(points.Length, result.CalculatedData.Length);
		for (int i = 0; i < points.Length; i++)
		{
			Assert.Equal(points[i].X, result.CalculatedData[i].X);
			Assert.Equal(points[i].Y, result.CalculatedData[i].Y, 4);
		}
	}

	[Fact]
	public void FAddsHalfOfAAtX0AndAllOfAFarAbove()
	{
		LMProcessor.FunctionCoeffs p = new LMProcessor.FunctionCoeffs { Y0 = 1, C = 2, A = 6, B = 5, X0 = 3 };
		// At x = X0 the expected value is 1 + 2·3 + 6/2 = 10, with the sigmoid term giving half of
		// A.
		Assert.Equal(1 + 2 * 3 + 6 / 2.0, new LMProcessor().F(p, 3), 12);
		// B*(x-X0) is past where e^ overflows.
		Assert.Equal(1 + 2 * 1000 + 6, new LMProcessor().F(p, 1000), 9);
	}

	[Fact]
	public void CalculateRefusesNullData()
	{
		Assert.Throws<ArgumentNullException>(() => new LMProcessor().Calculate(null, LMProcessor.Method.V));
	}

	// B = 300 takes B*(x-X0) past where e^ overflows.
	[Theory]
	[InlineData(0.7)]
	[InlineData(300)]
	public void JacobianAgreesWithFiniteDifferencesOfFvec(double b)
	{
		LMProcessor lm = new LMProcessor();
		LMProcessor.Pt[] points = Line();
		// Calculate runs first on the seven Line() points, and the fi and jac arrays below are
		// sized m = 7 for the direct calls that follow.
		lm.Calculate(points, LMProcessor.Method.VJ);
		int m = points.Length;
		double[] w = { 0.5, -1.5, 4, b, 2.5 };
		double[] fi = new double[m], up = new double[m], down = new double[m];
		double[,] jac = new double[m, 5];
		lm.function1_jac(w, fi, jac, null);
		// Each column j is checked against (up − down) / (2h) with h = 1e-6, to six decimal
		// places.
		double h = 1e-6;
		for (int j = 0; j < 5; j++)
		{
			double[] ws = (double[])w.Clone();
			ws[j] = w[j] + h;
			lm.function1_fvec(ws, up, null);
			ws[j] = w[j] - h;
			lm.function1_fvec(ws, down, null);
			for (int i = 0; i < m; i++)
				Assert.Equal((up[i] - down[i]) / (2 * h), jac[i, j], 6);
		}
	}
}
