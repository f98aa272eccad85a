// Stand-in for the mXparser library's Expression, Argument and PrimitiveElement
// (namespace org.mariuszgromada.math.mxparser), written from the calls in
// 002_UtilityDataSystem/src/EventActionSetting.cs. It evaluates decimal numbers, named arguments,
// + - * / ^ (right-associative), unary - + ~ !, parentheses, comparisons = == <> != ~= < <= > >=
// (1 or 0), logic & && | || (non-zero is true), the constants e and pi and the functions
// min max abs floor ceil round if mod. Precedence: unary > ^ > * / > + - > comparisons > & > |.
// A parse error, an unknown name or a wrong argument count gives NaN; NaN propagates.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace org.mariuszgromada.math.mxparser
{
    /// <summary>An element an Expression can name; Argument is the only kind.</summary>
    public abstract class PrimitiveElement
    {
    }

    /// <summary>A named value, compared by reference.</summary>
    public class Argument : PrimitiveElement
    {
        internal readonly string Name;
        internal double Value;

        public Argument(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public void setArgumentValue(double value)
        {
            Value = value;
        }
    }

    /// <summary>Parsed once; calculate() evaluates it with the arguments' current values.</summary>
    public class Expression
    {
        private readonly Func<double> _eval; // null when the text does not parse

        public Expression(string expr, params PrimitiveElement[] elements)
        {
            _eval = new Parser(expr ?? "", elements ?? new PrimitiveElement[0]).ParseAll();
        }

        public double calculate()
        {
            return _eval == null ? double.NaN : _eval();
        }

        /// <summary>Recursive descent that turns the text into a tree of delegates.</summary>
        private sealed class Parser
        {
            private sealed class ParseError : Exception
            {
            }

            private static readonly string[] CompareOps = { "==", "=", "<>", "!=", "~=", "<=", ">=", "<", ">" };

            private readonly string _s;
            private readonly PrimitiveElement[] _elements;
            private int _pos;

            public Parser(string s, PrimitiveElement[] elements)
            {
                _s = s;
                _elements = elements;
            }

            public Func<double> ParseAll()
            {
                try
                {
                    var f = Or();
                    SkipSpace();
                    return _pos == _s.Length ? f : null;
                }
                catch (ParseError)
                {
                    return null;
                }
            }

            private Func<double> Or()
            {
                var f = And();
                while (Match("||") || Match("|"))
                    f = Bin(f, And(), (a, b) => a != 0 || b != 0 ? 1 : 0);
                return f;
            }

            private Func<double> And()
            {
                var f = Compare();
                while (Match("&&") || Match("&"))
                    f = Bin(f, Compare(), (a, b) => a != 0 && b != 0 ? 1 : 0);
                return f;
            }

            private Func<double> Compare()
            {
                var f = Sum();
                while (true)
                {
                    string op = Array.Find(CompareOps, Match);
                    if (op == null)
                        return f;
                    var r = Sum();
                    switch (op)
                    {
                        case "==": case "=": f = Bin(f, r, (a, b) => a == b ? 1 : 0); break;
                        case "<=": f = Bin(f, r, (a, b) => a <= b ? 1 : 0); break;
                        case ">=": f = Bin(f, r, (a, b) => a >= b ? 1 : 0); break;
                        case "<": f = Bin(f, r, (a, b) => a < b ? 1 : 0); break;
                        case ">": f = Bin(f, r, (a, b) => a > b ? 1 : 0); break;
                        default: f = Bin(f, r, (a, b) => a != b ? 1 : 0); break; // <> != ~=
                    }
                }
            }

            private Func<double> Sum()
            {
                var f = Product();
                while (true)
                {
                    if (Match("+")) f = Bin(f, Product(), (a, b) => a + b);
                    else if (Match("-")) f = Bin(f, Product(), (a, b) => a - b);
                    else return f;
                }
            }

            private Func<double> Product()
            {
                var f = Power();
                while (true)
                {
                    if (Match("*")) f = Bin(f, Power(), (a, b) => a * b);
                    else if (Match("/")) f = Bin(f, Power(), (a, b) => a / b);
                    else return f;
                }
            }

            private Func<double> Power()
            {
                var f = Unary();
                return Match("^") ? Bin(f, Power(), Math.Pow) : f;
            }

            private Func<double> Unary()
            {
                if (Match("-")) return Un(Unary(), a => -a);
                if (Match("+")) return Unary();
                if (Match("~") || Match("!")) return Un(Unary(), a => a == 0 ? 1 : 0);
                return Primary();
            }

            private Func<double> Primary()
            {
                SkipSpace();
                if (Match("("))
                {
                    var f = Or();
                    Expect(")");
                    return f;
                }
                int start = _pos;
                char c = Peek();
                if (char.IsDigit(c) || c == '.')
                {
                    while (char.IsDigit(Peek())) _pos++;
                    if (Peek() == '.') _pos++;
                    while (char.IsDigit(Peek())) _pos++;
                    if (!double.TryParse(_s.Substring(start, _pos - start), NumberStyles.AllowDecimalPoint,
                            CultureInfo.InvariantCulture, out double number))
                        throw new ParseError();
                    return () => number;
                }
                if (!char.IsLetter(c) && c != '_')
                    throw new ParseError();
                while (char.IsLetterOrDigit(Peek()) || Peek() == '_') _pos++;
                string name = _s.Substring(start, _pos - start);
                if (Match("("))
                {
                    var args = new List<Func<double>> { Or() };
                    while (Match(",")) args.Add(Or());
                    Expect(")");
                    return Call(name, args);
                }
                foreach (var element in _elements)
                {
                    if (element is Argument argument && argument.Name == name)
                        return () => argument.Value;
                }
                if (name == "e") return () => Math.E;
                if (name == "pi") return () => Math.PI;
                throw new ParseError();
            }

            private static Func<double> Call(string name, List<Func<double>> a)
            {
                switch (name)
                {
                    case "min":
                    case "max":
                        bool min = name == "min";
                        return () =>
                        {
                            double r = a[0]();
                            for (int i = 1; i < a.Count; i++)
                                r = min ? Math.Min(r, a[i]()) : Math.Max(r, a[i]());
                            return r;
                        };
                    case "abs": Count(a, 1); return Un(a[0], Math.Abs);
                    case "floor": Count(a, 1); return Un(a[0], Math.Floor);
                    case "ceil": Count(a, 1); return Un(a[0], Math.Ceiling);
                    // Only one argument is accepted here, so round(x, 2) is a parse error and
                    // calculate() gives NaN. In mXparser, round takes a value and a number of
                    // decimal places.
                    case "round": Count(a, 1); return Un(a[0], x => Math.Round(x, MidpointRounding.AwayFromZero));
                    case "mod": Count(a, 2); return Bin(a[0], a[1], (x, y) => x % y);
                    case "if":
                        Count(a, 3);
                        return () =>
                        {
                            double c = a[0]();
                            return double.IsNaN(c) ? double.NaN : c != 0 ? a[1]() : a[2]();
                        };
                    default:
                        throw new ParseError();
                }
            }

            private static void Count(List<Func<double>> args, int count)
            {
                if (args.Count != count)
                    throw new ParseError();
            }

            private static Func<double> Un(Func<double> f, Func<double, double> op)
            {
                return () =>
                {
                    double a = f();
                    return double.IsNaN(a) ? double.NaN : op(a);
                };
            }

            private static Func<double> Bin(Func<double> l, Func<double> r, Func<double, double, double> op)
            {
                return () =>
                {
                    double a = l(), b = r();
                    return double.IsNaN(a) || double.IsNaN(b) ? double.NaN : op(a, b);
                };
            }

            private char Peek()
            {
                return _pos < _s.Length ? _s[_pos] : '\0';
            }

            private void SkipSpace()
            {
                while (char.IsWhiteSpace(Peek())) _pos++;
            }

            /// <summary>Skips spaces, then consumes token if it comes next.</summary>
            private bool Match(string token)
            {
                SkipSpace();
                if (string.CompareOrdinal(_s, _pos, token, 0, token.Length) != 0)
                    return false;
                _pos += token.Length;
                return true;
            }

            private void Expect(string token)
            {
                if (!Match(token))
                    throw new ParseError();
            }
        }
    }
}
