using System;
using System.Globalization;
using System.IO;
using System.Linq;
using LMGui;

// Usage: dotnet run --project example -- FILE METHOD
// FILE holds one point a line as "x y" (invariant culture); METHOD is V or VJ.
CultureInfo inv = CultureInfo.InvariantCulture;
LMProcessor.Pt[] points = File.ReadLines(args[0])
	.Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
	.Where(parts => parts.Length > 0)
	.Select(parts => new LMProcessor.Pt { X = double.Parse(parts[0], inv), Y = double.Parse(parts[1], inv) })
	.ToArray();
LMProcessor lm = new LMProcessor();
LMProcessor.Result result = lm.Calculate(points, Enum.Parse<LMProcessor.Method>(args[1]));
LMProcessor.FunctionCoeffs c = result.Coeffs;
Console.WriteLine(string.Format(inv, "RetCode {0}", result.RetCode));
Console.WriteLine(string.Format(inv, "Y0 {0}\nC {1}\nA {2}\nB {3}\nX0 {4}", c.Y0, c.C, c.A, c.B, c.X0));
Console.WriteLine(string.Format(inv, "R {0}", result.R));
foreach (LMProcessor.Pt p in result.CalculatedData)
	Console.WriteLine(string.Format(inv, "{0} {1}", p.X, p.Y));
