// Stand-in for WMI (System.Management): parses and evaluates the WQL the callers write:
// SELECT * | prop[, prop...] FROM Class [WITHIN n] [WHERE condition] [GROUP WITHIN n [BY ...] [HAVING ...]],
// conditions with =, <>, !=, <, >, <=, >=, [NOT] LIKE (% _ [set]), IS [NOT] NULL, ISA, AND, OR, NOT, parentheses,
// string literals ('..' or ".." with backslash escapes), numbers, TRUE, FALSE, NULL and dotted property paths
// (TargetInstance.Name). Strings compare without regard to case.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    internal sealed class WqlQuery
    {
        public List<string> Properties;
        public string ClassName;
        public WqlCondition Where;

        private readonly List<Token> tokens = new List<Token>();
        private int position;

        private enum Kind { Word, Text, Number, Symbol, End }

        private sealed class Token
        {
            public Kind Kind;
            public string Text;
            public object Value;
        }

        public static WqlQuery Parse(string text)
        {
            var query = new WqlQuery();
            query.Tokenize(text ?? string.Empty);
            query.ParseSelect();
            return query;
        }

        private static ManagementException Invalid(string detail) =>
            new ManagementException(ManagementStatus.InvalidQuery, "Invalid query: " + detail);

        private void Tokenize(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.'))
                        i++;
                    tokens.Add(new Token { Kind = Kind.Word, Text = text.Substring(start, i - start) });
                }
                else if (char.IsDigit(c))
                {
                    int start = i;
                    if (c == '0' && i + 1 < text.Length && (text[i + 1] == 'x' || text[i + 1] == 'X'))
                    {
                        i += 2;
                        while (i < text.Length && Uri.IsHexDigit(text[i]))
                            i++;
                        tokens.Add(new Token { Kind = Kind.Number, Value = (decimal)long.Parse(text.Substring(start + 2, i - start - 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) });
                        continue;
                    }
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                        i++;
                    tokens.Add(new Token { Kind = Kind.Number, Value = decimal.Parse(text.Substring(start, i - start), CultureInfo.InvariantCulture) });
                }
                else if (c == '\'' || c == '"')
                {
                    var value = new StringBuilder();
                    i++;
                    while (i < text.Length && text[i] != c)
                    {
                        if (text[i] == '\\' && i + 1 < text.Length)
                            i++;
                        value.Append(text[i++]);
                    }
                    if (i >= text.Length)
                        throw Invalid("unterminated string");
                    i++;
                    tokens.Add(new Token { Kind = Kind.Text, Value = value.ToString() });
                }
                else
                {
                    string two = i + 1 < text.Length ? text.Substring(i, 2) : string.Empty;
                    string symbol = two == "<=" || two == ">=" || two == "<>" || two == "!=" ? two : c.ToString();
                    if ("<= >= <> != = < > ( ) , * -".Split(' ').All(s => s != symbol))
                        throw Invalid("unexpected '" + symbol + "'");
                    tokens.Add(new Token { Kind = Kind.Symbol, Text = symbol });
                    i += symbol.Length;
                }
            }
            tokens.Add(new Token { Kind = Kind.End, Text = "end" });
        }

        private Token Peek => tokens[position];

        private bool IsWord(string word) => Peek.Kind == Kind.Word && string.Equals(Peek.Text, word, StringComparison.OrdinalIgnoreCase);

        private bool IsSymbol(string symbol) => Peek.Kind == Kind.Symbol && Peek.Text == symbol;

        private bool TakeWord(string word)
        {
            if (!IsWord(word))
                return false;
            position++;
            return true;
        }

        private bool TakeSymbol(string symbol)
        {
            if (!IsSymbol(symbol))
                return false;
            position++;
            return true;
        }

        private string Name()
        {
            if (Peek.Kind != Kind.Word)
                throw Invalid("name expected near '" + (Peek.Text ?? Peek.Value) + "'");
            return tokens[position++].Text;
        }

        private void ParseSelect()
        {
            if (!TakeWord("SELECT"))
                throw Invalid("SELECT expected");
            if (!TakeSymbol("*"))
            {
                Properties = new List<string> { Name() };
                while (TakeSymbol(","))
                    Properties.Add(Name());
            }
            if (!TakeWord("FROM"))
                throw Invalid("FROM expected");
            ClassName = Name();
            // The WITHIN interval is parsed and then dropped, whereas WMI uses it as the polling
            // interval of an event query.
            if (TakeWord("WITHIN"))
                Operand();
            if (TakeWord("WHERE"))
                Where = Or();
            // GROUP WITHIN, BY and HAVING are parsed and then discarded, so matching events come
            // back one by one; WMI instead delivers one __AggregateEvent for each group and
            // interval, filtered by HAVING.
            if (TakeWord("GROUP"))
            {
                if (!TakeWord("WITHIN"))
                    throw Invalid("WITHIN expected");
                Operand();
                if (TakeWord("BY"))
                {
                    Name();
                    while (TakeSymbol(","))
                        Name();
                }
                if (TakeWord("HAVING"))
                    Or();
            }
            if (Peek.Kind != Kind.End)
                throw Invalid("unexpected '" + (Peek.Text ?? Peek.Value) + "'");
        }

        private WqlCondition Or()
        {
            WqlCondition left = And();
            while (TakeWord("OR"))
            {
                WqlCondition a = left, b = And();
                left = new WqlCondition((o, c) => a.Test(o, c) || b.Test(o, c));
            }
            return left;
        }

        private WqlCondition And()
        {
            WqlCondition left = Not();
            while (TakeWord("AND"))
            {
                WqlCondition a = left, b = Not();
                left = new WqlCondition((o, c) => a.Test(o, c) && b.Test(o, c));
            }
            return left;
        }

        private WqlCondition Not()
        {
            if (TakeWord("NOT"))
            {
                WqlCondition inner = Not();
                return new WqlCondition((o, c) => !inner.Test(o, c));
            }
            return Primary();
        }

        private WqlCondition Primary()
        {
            if (TakeSymbol("("))
            {
                WqlCondition inner = Or();
                if (!TakeSymbol(")"))
                    throw Invalid("')' expected");
                return inner;
            }
            Func<ManagementBaseObject, WqlContext, object> left = Operand();
            if (TakeWord("IS"))
            {
                bool negate = TakeWord("NOT");
                if (!TakeWord("NULL"))
                    throw Invalid("NULL expected");
                return new WqlCondition((o, c) => (left(o, c) == null) != negate);
            }
            if (TakeWord("ISA"))
            {
                Func<ManagementBaseObject, WqlContext, object> right = Operand();
                return new WqlCondition((o, c) => left(o, c) is ManagementBaseObject value && right(o, c) is string name
                    && c.Repository.IsA(c.Namespace, value.ClassNameValue, name));
            }
            string op = TakeWord("NOT") ? "NOT LIKE" : null;
            if (op != null && !TakeWord("LIKE"))
                throw Invalid("LIKE expected");
            if (op == null)
                op = TakeWord("LIKE") ? "LIKE" : Peek.Kind == Kind.Symbol && "= <> != < > <= >=".Split(' ').Contains(Peek.Text) ? tokens[position++].Text : null;
            if (op == null)
                throw Invalid("operator expected near '" + (Peek.Text ?? Peek.Value) + "'");
            Func<ManagementBaseObject, WqlContext, object> other = Operand();
            return new WqlCondition((o, c) => Compare(op, left(o, c), other(o, c)));
        }

        private Func<ManagementBaseObject, WqlContext, object> Operand()
        {
            Token token = Peek;
            position++;
            if (token.Kind == Kind.Text || token.Kind == Kind.Number)
                return (o, c) => token.Value;
            if (token.Kind == Kind.Symbol && token.Text == "-" && Peek.Kind == Kind.Number)
            {
                object negative = -(decimal)tokens[position++].Value;
                return (o, c) => negative;
            }
            if (token.Kind != Kind.Word)
                throw Invalid("value expected near '" + (token.Text ?? token.Value) + "'");
            if (string.Equals(token.Text, "TRUE", StringComparison.OrdinalIgnoreCase))
                return (o, c) => true;
            if (string.Equals(token.Text, "FALSE", StringComparison.OrdinalIgnoreCase))
                return (o, c) => false;
            if (string.Equals(token.Text, "NULL", StringComparison.OrdinalIgnoreCase))
                return (o, c) => null;
            string[] path = token.Text.Split('.');
            return (o, c) =>
            {
                // A property the class lacks makes the query invalid; inside an embedded object it reads as null.
                object value = o;
                for (int i = 0; i < path.Length; i++)
                {
                    PropertyData property = (value as ManagementBaseObject)?.PropertyList.FirstOrDefault(p => string.Equals(p.Name, path[i], StringComparison.OrdinalIgnoreCase));
                    if (property == null && i == 0)
                        throw Invalid("no property " + path[0] + " in " + o.ClassNameValue);
                    value = property?.Value;
                }
                return value;
            };
        }

        private static bool Compare(string op, object left, object right)
        {
            if (left == null || right == null || left is Array || right is Array || left is ManagementBaseObject || right is ManagementBaseObject)
                return false;
            if (op == "LIKE" || op == "NOT LIKE")
                return Like(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture)) == (op == "LIKE");
            int order;
            if (left is bool || right is bool)
            {
                bool? a = ToBool(left), b = ToBool(right);
                if (a == null || b == null)
                    return false;
                order = a.Value.CompareTo(b.Value);
            }
            else if ((IsNumber(left) || IsNumber(right)) && ToNumber(left) is decimal a && ToNumber(right) is decimal b)
            {
                order = a.CompareTo(b);
            }
            else
            {
                order = string.Compare(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }
            switch (op)
            {
                case "=": return order == 0;
                case "<>":
                case "!=": return order != 0;
                case "<": return order < 0;
                case ">": return order > 0;
                case "<=": return order <= 0;
                default: return order >= 0;
            }
        }

        private static bool IsNumber(object value) =>
            value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
            || value is long || value is ulong || value is float || value is double || value is decimal;

        private static decimal? ToNumber(object value)
        {
            try
            {
                if (IsNumber(value))
                    return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                return decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal parsed) ? parsed : (decimal?)null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        private static bool? ToBool(object value)
        {
            if (value is bool b)
                return b;
            if (IsNumber(value))
                return ToNumber(value) != 0;
            return bool.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out bool parsed) ? parsed : (bool?)null;
        }

        private static bool Like(string value, string pattern)
        {
            var regex = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                int close = c == '[' ? pattern.IndexOf(']', i + 1) : -1;
                if (c == '%')
                    regex.Append(".*");
                else if (c == '_')
                    regex.Append('.');
                else if (close > i + 1)
                {
                    string set = pattern.Substring(i + 1, close - i - 1);
                    bool negate = set.StartsWith("^");
                    regex.Append('[').Append(negate ? "^" : string.Empty)
                        .Append(Regex.Escape(negate ? set.Substring(1) : set)).Append(']');
                    i = close;
                }
                else
                    regex.Append(Regex.Escape(c.ToString()));
            }
            return Regex.IsMatch(value, regex.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }
    }

    internal sealed class WqlContext
    {
        public Repository Repository;
        public XElement Namespace;
    }

    internal sealed class WqlCondition
    {
        private readonly Func<ManagementBaseObject, WqlContext, bool> test;

        public WqlCondition(Func<ManagementBaseObject, WqlContext, bool> test)
        {
            this.test = test;
        }

        public bool Test(ManagementBaseObject target, WqlContext context) => test(target, context);

        public bool IsTrue(ManagementBaseObject target, Repository repository, XElement ns) =>
            test(target, new WqlContext { Repository = repository, Namespace = ns });
    }
}
