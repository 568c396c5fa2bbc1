// Stand-in for the B83 ExpressionParser plug-in: a small recursive-descent parser for arithmetic expressions.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace B83.ExpressionParser
{
	public delegate double ExpressionDelegate(params double[] p);

	public class ExpressionParser
	{
		string src;
		int pos;
		List<string> names;

		// Parses the text; unknown names are parameters, bound by ToDelegate.
		public Expression EvaluateExpression(string expression)
		{
			src = expression ?? "";
			pos = 0;
			names = new List<string>();
			Func<double[], double> root = ParseSum();
			SkipSpaces();
			if (pos < src.Length)
				throw new FormatException("Unexpected '" + src[pos] + "' at " + pos + " in \"" + src + "\"");
			return new Expression(root, names);
		}

		Func<double[], double> ParseSum()
		{
			Func<double[], double> left = ParseProduct();
			while (true)
			{
				if (Accept('+'))
				{
					Func<double[], double> a = left, b = ParseProduct();
					left = p => a(p) + b(p);
				}
				else if (Accept('-'))
				{
					Func<double[], double> a = left, b = ParseProduct();
					left = p => a(p) - b(p);
				}
				else
					return left;
			}
		}

		Func<double[], double> ParseProduct()
		{
			Func<double[], double> left = ParseUnary();
			while (true)
			{
				if (Accept('*'))
				{
					Func<double[], double> a = left, b = ParseUnary();
					left = p => a(p) * b(p);
				}
				else if (Accept('/'))
				{
					Func<double[], double> a = left, b = ParseUnary();
					left = p => a(p) / b(p);
				}
				else if (Accept('%'))
				{
					Func<double[], double> a = left, b = ParseUnary();
					left = p => a(p) % b(p);
				}
				else
					return left;
			}
		}

		Func<double[], double> ParseUnary()
		{
			if (Accept('-'))
			{
				Func<double[], double> a = ParseUnary();
				return p => -a(p);
			}
			if (Accept('+'))
				return ParseUnary();
			return ParsePower();
		}

		Func<double[], double> ParsePower()
		{
			Func<double[], double> a = ParsePrimary();
			if (Accept('^'))
			{
				Func<double[], double> b = ParseUnary();
				return p => Math.Pow(a(p), b(p));
			}
			return a;
		}

		Func<double[], double> ParsePrimary()
		{
			SkipSpaces();
			if (pos >= src.Length)
				throw new FormatException("Unexpected end of \"" + src + "\"");
			char c = src[pos];
			if (c == '(')
			{
				pos++;
				Func<double[], double> inner = ParseSum();
				Expect(')');
				return inner;
			}
			if (char.IsDigit(c) || c == '.')
				return ParseNumber();
			if (char.IsLetter(c) || c == '_')
			{
				int start = pos;
				while (pos < src.Length && (char.IsLetterOrDigit(src[pos]) || src[pos] == '_'))
					pos++;
				string name = src.Substring(start, pos - start);
				if (Accept('('))
					return ParseCall(name);
				switch (name.ToLowerInvariant())
				{
					case "pi":
						return p => Math.PI;
					case "e":
						return p => Math.E;
				}
				int index = names.IndexOf(name);
				if (index < 0)
				{
					index = names.Count;
					names.Add(name);
				}
				return p => p[index];
			}
			throw new FormatException("Unexpected '" + c + "' at " + pos + " in \"" + src + "\"");
		}

		Func<double[], double> ParseNumber()
		{
			int start = pos;
			while (pos < src.Length && (char.IsDigit(src[pos]) || src[pos] == '.'))
				pos++;
			if (pos < src.Length && (src[pos] == 'e' || src[pos] == 'E'))
			{
				int mark = pos;
				pos++;
				if (pos < src.Length && (src[pos] == '+' || src[pos] == '-'))
					pos++;
				if (pos < src.Length && char.IsDigit(src[pos]))
				{
					while (pos < src.Length && char.IsDigit(src[pos]))
						pos++;
				}
				else
					pos = mark;
			}
			double value = double.Parse(src.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
			return p => value;
		}

		Func<double[], double> ParseCall(string name)
		{
			List<Func<double[], double>> args = new List<Func<double[], double>>();
			if (!Accept(')'))
			{
				do
				{
					args.Add(ParseSum());
				}
				while (Accept(','));
				Expect(')');
			}
			Func<double[], double>[] a = args.ToArray();
			string fn = name.ToLowerInvariant();
			switch (fn)
			{
				case "min":
				case "max":
					if (a.Length < 1)
						break;
					bool isMin = fn == "min";
					return p =>
					{
						double r = a[0](p);
						for (int i = 1; i < a.Length; i++)
							r = isMin ? Math.Min(r, a[i](p)) : Math.Max(r, a[i](p));
						return r;
					};
				case "pow":
					if (a.Length == 2)
						return p => Math.Pow(a[0](p), a[1](p));
					break;
				case "log":
					if (a.Length == 1)
						return p => Math.Log(a[0](p));
					if (a.Length == 2)
						return p => Math.Log(a[0](p), a[1](p));
					break;
				case "clamp":
					if (a.Length == 3)
						return p => Math.Clamp(a[0](p), a[1](p), a[2](p));
					break;
				default:
					Func<double, double> f = OneArg(fn);
					if (f != null && a.Length == 1)
						return p => f(a[0](p));
					break;
			}
			throw new FormatException("Unknown function " + name + " with " + a.Length + " argument(s) in \"" + src + "\"");
		}

		static Func<double, double> OneArg(string fn)
		{
			switch (fn)
			{
				case "abs": return Math.Abs;
				case "sqrt": return Math.Sqrt;
				case "floor": return Math.Floor;
				case "ceil": return Math.Ceiling;
				case "round": return v => Math.Round(v, MidpointRounding.AwayFromZero);
				case "sign": return v => Math.Sign(v);
				case "ln": return v => Math.Log(v);
				case "log10": return Math.Log10;
				case "exp": return Math.Exp;
				case "sin": return Math.Sin;
				case "cos": return Math.Cos;
				case "tan": return Math.Tan;
				case "asin": return Math.Asin;
				case "acos": return Math.Acos;
				case "atan": return Math.Atan;
				default: return null;
			}
		}

		void SkipSpaces()
		{
			while (pos < src.Length && char.IsWhiteSpace(src[pos]))
				pos++;
		}

		bool Accept(char c)
		{
			SkipSpaces();
			if (pos < src.Length && src[pos] == c)
			{
				pos++;
				return true;
			}
			return false;
		}

		void Expect(char c)
		{
			if (!Accept(c))
				throw new FormatException("Expected '" + c + "' at " + pos + " in \"" + src + "\"");
		}
	}

	public class Expression
	{
		readonly Func<double[], double> root;
		readonly List<string> names;

		internal Expression(Func<double[], double> root, List<string> names)
		{
			this.root = root;
			this.names = names;
		}

		// The delegate takes its arguments in the order of paramNames.
		public ExpressionDelegate ToDelegate(params string[] paramNames)
		{
			int[] map = new int[names.Count];
			for (int i = 0; i < names.Count; i++)
			{
				map[i] = Array.IndexOf(paramNames, names[i]);
				if (map[i] < 0)
					throw new ArgumentException("Expression parameter '" + names[i] + "' is not among the given names");
			}
			return args =>
			{
				double[] values = new double[map.Length];
				for (int i = 0; i < map.Length; i++)
					values[i] = map[i] < args.Length ? args[map[i]] : 0.0;
				return root(values);
			};
		}
	}
}
