/*
 * Fits the curve y = Y0 + C*x + A/(1+e^(-B*(x-X0))) to points by least squares, using ALGLIB's
 * Levenberg–Marquardt optimizer. Calculate stores the points in Data, starts all five coefficients
 * at zero, and hands the optimizer function1_fvec, plus function1_jac for Method.VJ. Both
 * callbacks read Data. The fitted coefficients are then evaluated with F at each input X and
 * returned in a Result, together with the Pearson correlation to the measured Y values and
 * ALGLIB's termination code.
 */
using System;

namespace LMGui
{

	public class LMProcessor
	{
		public class FunctionCoeffs		// Функция!
		{
			private double x0;
			private double y0;
			private double a;
			private double b;
			private double c;

			public double X0
			{
				get { return x0; }
				set { x0 = value; }
			}
			public double Y0
			{
				get { return y0; }
				set { y0 = value; }
			}
			public double A
			{
				get { return a; }
				set { a = value; }
			}
			public double B
			{
				get { return b; }
				set { b = value; }
			}
			public double C
			{
				get { return c; }
				set { c = value; }
			}
		}

		public class Result
		{
			private int retCode;
			private FunctionCoeffs coeffs;
			private Pt[] calculatedData;
			private double r;

			public int RetCode
			{
				get { return retCode; }
				private set { retCode = value; }
			}
			public FunctionCoeffs Coeffs
			{
				get { return coeffs; }
				private set { coeffs = value; }
			}
			public Pt[] CalculatedData
			{
				get { return calculatedData; }
				private set { calculatedData = value; }
			}
			public double R
			{
				get { return r; }
				private set { r = value; }
			}

			public Result(int retCode, FunctionCoeffs coeffs, Pt[] calculatedData, double r)
			{
				RetCode = retCode;
				Coeffs = coeffs;
				CalculatedData = calculatedData;
				R = r;
			}
		}

		public enum Method
		{
			V,
			VJ
		}

		public struct Pt
		{
			public double X;
			public double Y;
		}

		//-----------------------------------------------------------------------
		private Pt[] Data;
		//-----------------------------------------------------------------------
		// Главная функция:
		public double F(FunctionCoeffs p, double x)
		{
			// For x equal to X0 the sigmoid term is A/2, and for large B*(x-X0) it approaches A;
			// it is taken as 1/(1+e^-t), which stays finite where e^t would overflow.
			return p.Y0 + p.C * x + p.A * (1 / (1 + Math.Exp(-p.B*(x-p.X0))));
		}
		//-----------------------------------------------------------------------
		// The error function (vector):
		public void function1_fvec(double[] w, double[] fi, object obj)
		{
			// The optimizer's vector order is Y0, C, A, B, X0. function1_jac and Calculate unpack
			// it the same way, so all three must change together.
			FunctionCoeffs p = new FunctionCoeffs();
			p.Y0 = w[0];
			p.C = w[1];
			p.A = w[2];
			p.B = w[3];
			p.X0 = w[4];

			// There is one residual per point, measured minus model, so fi holds Data.Length
			// entries, which is the count Calculate passes to the optimizer.
			for (int i=0; i<Data.Length; i++)
				fi[i] = Data[i].Y - F(p, Data[i].X);
		}
		//-----------------------------------------------------------------------
		// The error function and Jacobian (vector):
		public void function1_jac(double[] w, double[] fi, double[,] jac, object obj)
		{
			FunctionCoeffs p = new FunctionCoeffs();
			p.Y0 = w[0];
			p.C = w[1];
			p.A = w[2];
			p.B = w[3];
			p.X0 = w[4];

			// Each row holds the residual's partial derivatives, which are the model's derivatives
			// negated because the residual is Y minus the model. The X0 entry comes out positive
			// because raising X0 moves the sigmoid toward zero when A*B is positive.
			for (int i=0; i<Data.Length; i++)
			{
				fi[i] = Data[i].Y - F(p, Data[i].X);

				// derivative of f from y0
				jac[i, 0] = -1;
				// derivative of f from c
				jac[i, 1] = -Data[i].X;
				// derivative of f from a
				jac[i, 2] = -(1 / (1 + Math.Exp(-p.B*(Data[i].X-p.X0))));
				// e^t/(1+e^t)^2 is even in t, so the next two take it at -|t|, where e^ cannot overflow.
				// derivative of f from b
				jac[i, 3] = -p.A * (((Data[i].X - p.X0)*Math.Exp(-Math.Abs(p.B*(Data[i].X-p.X0))))/
				                    (Math.Pow((1 + Math.Exp(-Math.Abs(p.B*(Data[i].X-p.X0)))),2)));
				// derivative of f from x0
				jac[i, 4] = p.A * ((p.B*Math.Exp(-Math.Abs(p.B*(Data[i].X-p.X0))))/
				                   (Math.Pow((1 + Math.Exp(-Math.Abs(p.B*(Data[i].X-p.X0)))),2)));
			}
		}
		//-----------------------------------------------------------------------
		public Result Calculate(Pt[] data, Method method)
		{
			if (data==null) throw new ArgumentNullException("data");
			// The callbacks read the points from this field, so it must be set before the
			// optimizer runs.
			Data = data;
			double[] x = new double[] { 0, 0, 0, 0, 0 };
			FunctionCoeffs p;
			// Stops once the scaled gradient norm drops below e^-10. A zero epsf and epsx leave
			// those tests off, and a zero maxits sets no iteration limit.
			double epsg = Math.Exp(-10);
			double epsf = 0;
			double epsx = 0;
			int maxits = 0;
			alglib.minlmstate state;
			alglib.minlmreport rep;
			//-----------------------------------------------------------------------
			if (method == Method.V)
			{
				// Without a Jacobian, ALGLIB estimates the derivatives by finite differences with
				// a step of 0.0001.
				alglib.minlmcreatev(Data.Length, x, 0.0001, out state);
				alglib.minlmsetcond(state, epsg, epsf, epsx, maxits);
				alglib.minlmoptimize(state, function1_fvec, null, null);
				alglib.minlmresults(state, out x, out rep);
			}
			else
			{
				alglib.minlmcreatevj(Data.Length, x, out state);
				alglib.minlmsetcond(state, epsg, epsf, epsx, maxits);
				alglib.minlmoptimize(state, function1_fvec, function1_jac, null, null);
				alglib.minlmresults(state, out x, out rep);
			}

			p = new FunctionCoeffs();
			p.Y0 = x[0];
			p.C = x[1];
			p.A = x[2];
			p.B = x[3];
			p.X0 = x[4];

			double[]
				measured = new double[Data.Length],
				fitted = new double[Data.Length];
			
			Pt[] points = new Pt[Data.Length];

			for(int i = 0; i < Data.Length; i++)
			{
				measured[i] = Data[i].Y;
				fitted[i] = F(p, Data[i].X);
				
				points[i].X = Data[i].X;
				points[i].Y = fitted[i];
			}

			// r is 1 when the fitted values rise exactly linearly with the measured ones, so it
			// reflects shape and not an offset or scale.
			double r = alglib.pearsoncorrelation(measured, fitted, Data.Length);

			// terminationtype is passed on unchanged from ALGLIB, and positive values mean it
			// converged.
			return new Result(rep.terminationtype, p, points, r);
		}
	}

}
