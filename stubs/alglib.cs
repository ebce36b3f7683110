// Stand-in for ALGLIB, which no registry here serves: only the members that LMProcessor calls,
// handing the work on to MathNet.Numerics (its Levenberg-Marquardt minimiser and Pearson's r).
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;
using MathNet.Numerics.Statistics;

public class alglib
{
	public delegate void fvec_callback(double[] x, double[] fi, object obj);
	public delegate void jac_callback(double[] x, double[] fi, double[,] jac, object obj);
	public delegate void rep_callback(double[] x, double func, object obj);

	public class minlmstate
	{
		public int m;
		public double[] x;
		public double diffstep, epsg, epsf, epsx;
		public int maxits, terminationtype;
	}

	public class minlmreport
	{
		public int terminationtype;
	}

	public static void minlmcreatev(int m, double[] x, double diffstep, out minlmstate state)
	{
		state = new minlmstate { m = m, x = (double[])x.Clone(), diffstep = diffstep };
	}

	public static void minlmcreatevj(int m, double[] x, out minlmstate state)
	{
		minlmcreatev(m, x, 0, out state);
	}

	public static void minlmsetcond(minlmstate state, double epsg, double epsf, double epsx, int maxits)
	{
		state.epsg = epsg;
		state.epsf = epsf;
		state.epsx = epsx;
		state.maxits = maxits;
	}

	// The Jacobian by central differences of fvec, with the step given to minlmcreatev.
	public static void minlmoptimize(minlmstate state, fvec_callback fvec, rep_callback rep, object obj)
	{
		minlmoptimize(state, fvec, (x, fi, jac, o) =>
		{
			double[] up = new double[state.m], down = new double[state.m];
			for (int j = 0; j < x.Length; j++)
			{
				double[] xs = (double[])x.Clone();
				xs[j] = x[j] + state.diffstep;
				fvec(xs, up, o);
				xs[j] = x[j] - state.diffstep;
				fvec(xs, down, o);
				for (int i = 0; i < state.m; i++)
					jac[i, j] = (up[i] - down[i]) / (2 * state.diffstep);
			}
		}, rep, obj);
	}

	// Minimises the sum of fi^2. MathNet fits model values to observed ones: with every observed
	// value 0 and fi as the model, its residuals are -fi. The point kept is the best one evaluated,
	// as MathNet ends on its last trial point.
	public static void minlmoptimize(minlmstate state, fvec_callback fvec, jac_callback jac, rep_callback rep, object obj)
	{
		double best = double.PositiveInfinity;
		Func<Vector<double>, Vector<double>, Vector<double>> values = (p, unused) =>
		{
			double[] fi = new double[state.m];
			fvec(p.ToArray(), fi, obj);
			double sum = fi.Sum(f => f * f);
			if (sum < best)
			{
				best = sum;
				state.x = p.ToArray();
			}
			return Vector<double>.Build.DenseOfArray(fi);
		};
		Func<Vector<double>, Vector<double>, Matrix<double>> jacobian = (p, unused) =>
		{
			double[,] j = new double[state.m, p.Count];
			jac(p.ToArray(), new double[state.m], j, obj);
			return Matrix<double>.Build.DenseOfArray(j);
		};
		Vector<double> zeros = Vector<double>.Build.Dense(state.m);
		// A rule given as 0 is not used; MathNet takes -1 iterations as its own cap.
		LevenbergMarquardtMinimizer lm = new LevenbergMarquardtMinimizer(0.001, state.epsg, state.epsx,
			state.epsf > 0 ? state.epsf : -1, state.maxits > 0 ? state.maxits : -1);
		try
		{
			switch (lm.FindMinimum(ObjectiveFunction.NonlinearModel(values, jacobian, zeros, zeros), state.x).ReasonForExit)
			{
				case ExitCondition.RelativeGradient: state.terminationtype = 4; break;
				case ExitCondition.Converged: state.terminationtype = 1; break;
				case ExitCondition.RelativePoints: state.terminationtype = state.epsx > 0 ? 2 : 7; break;
				case ExitCondition.ExceedIterations: state.terminationtype = 5; break;
				default: state.terminationtype = 7; break;
			}
		}
		catch (ArgumentException)
		{
			// MathNet refuses a trial point that is not finite: no further progress was possible.
			state.terminationtype = 7;
		}
	}

	public static void minlmresults(minlmstate state, out double[] x, out minlmreport rep)
	{
		x = (double[])state.x.Clone();
		rep = new minlmreport { terminationtype = state.terminationtype };
	}

	public static double pearsoncorrelation(double[] x, double[] y, int n)
	{
		return Correlation.Pearson(x.Take(n), y.Take(n));
	}
}
