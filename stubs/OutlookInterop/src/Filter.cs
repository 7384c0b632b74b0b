/*
 * Stand-in for the Outlook object model, part of the Outlook host stand-in: the filter language of
 * Items.Restrict and Items.Find ("[Prop] op value" joined with AND, OR, NOT and parentheses; values
 * in single or double quotes with doubled quotes inside, null, true, false or numbers), evaluated
 * against an item's properties and user properties. "[Category] = 'x'" (or [Categories]) means the
 * item has the category x; "= null" matches an unset value (an unset date is 4501-01-01).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    internal abstract class Filter
    {
        public abstract bool Matches(OutlookItem item);

        public static Filter And(Filter left, Filter right)
        {
            if (left == null)
            {
                return right;
            }
            return right == null ? left : new Logical(left, right, true);
        }

        public static Filter Parse(string text)
        {
            if (text == null || text.Trim().Length == 0)
            {
                return null;
            }
            Parser parser = new Parser(text);
            Filter filter = parser.ParseOr();
            if (parser.Peek() != null)
            {
                throw new ArgumentException("Cannot parse the condition at \"" + parser.Peek() + "\".");
            }
            return filter;
        }

        /// <summary>The value of a property by object-model name, or of a user property of that name.</summary>
        public static object ValueOf(OutlookItem item, string name)
        {
            if (string.Equals(name, "Category", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Categories", StringComparison.OrdinalIgnoreCase))
            {
                return item.CategoryList();
            }
            PropertyInfo property = item.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                return property.GetValue(item, null);
            }
            UserProperty userProperty = item.UserProperties[name];
            return userProperty == null ? null : userProperty.Value;
        }

        private static bool IsNull(object value)
        {
            return value == null || (value is DateTime && ((DateTime)value).Year >= 4501) || (value is string && ((string)value).Length == 0);
        }

        private sealed class Logical : Filter
        {
            private readonly Filter m_left;
            private readonly Filter m_right;
            private readonly bool m_and;

            public Logical(Filter left, Filter right, bool and)
            {
                m_left = left;
                m_right = right;
                m_and = and;
            }

            public override bool Matches(OutlookItem item)
            {
                return m_and ? m_left.Matches(item) && m_right.Matches(item) : m_left.Matches(item) || m_right.Matches(item);
            }
        }

        private sealed class Not : Filter
        {
            private readonly Filter m_inner;

            public Not(Filter inner)
            {
                m_inner = inner;
            }

            public override bool Matches(OutlookItem item)
            {
                return !m_inner.Matches(item);
            }
        }

        private sealed class Comparison : Filter
        {
            private readonly string m_property;
            private readonly string m_op;
            private readonly object m_literal;

            public Comparison(string property, string op, object literal)
            {
                m_property = property;
                m_op = op;
                m_literal = literal;
            }

            public override bool Matches(OutlookItem item)
            {
                object value = ValueOf(item, m_property);
                if (m_literal == null)
                {
                    bool isNull = IsNull(value);
                    return m_op == "=" ? isNull : m_op == "<>" ? !isNull : false;
                }
                if (value is string[])
                {
                    bool contains = false;
                    foreach (string entry in (string[])value)
                    {
                        contains |= string.Equals(entry.Trim(), Convert.ToString(m_literal, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
                    }
                    return m_op == "<>" ? !contains : contains;
                }
                if (IsNull(value))
                {
                    return m_op == "<>";
                }
                int order;
                try
                {
                    order = Compare(value, m_literal);
                }
                catch (FormatException)
                {
                    return m_op == "<>";
                }
                switch (m_op)
                {
                    case "=": return order == 0;
                    case "<>": return order != 0;
                    case "<": return order < 0;
                    case "<=": return order <= 0;
                    case ">": return order > 0;
                    default: return order >= 0;
                }
            }

            private static int Compare(object value, object literal)
            {
                if (value is DateTime)
                {
                    DateTime when = literal is DateTime ? (DateTime)literal : DateTime.Parse(Convert.ToString(literal, CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
                    DateTime time = (DateTime)value;
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0).CompareTo(new DateTime(when.Year, when.Month, when.Day, when.Hour, when.Minute, 0));
                }
                if (value is bool)
                {
                    return ((bool)value).CompareTo(literal is bool ? (bool)literal : bool.Parse(Convert.ToString(literal, CultureInfo.InvariantCulture)));
                }
                if (value is Enum || value is int || value is double || value is long || value is float || value is short)
                {
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(literal, CultureInfo.InvariantCulture));
                }
                return string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), Convert.ToString(literal, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>Orders property values for Items.Sort; unset values come first.</summary>
        internal sealed class ValueComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                if (IsNull(x) || IsNull(y))
                {
                    return (IsNull(x) ? 0 : 1) - (IsNull(y) ? 0 : 1);
                }
                if (x is string || y is string || x.GetType() != y.GetType())
                {
                    return string.Compare(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
                }
                IComparable comparable = x as IComparable;
                return comparable == null ? 0 : comparable.CompareTo(y);
            }
        }

        private sealed class Parser
        {
            private readonly List<object> m_tokens = new List<object>();
            private int m_position;

            /// <summary>A quoted value, kept apart from the bare words.</summary>
            private sealed class Quoted
            {
                public string Text;
            }

            public Parser(string text)
            {
                int i = 0;
                while (i < text.Length)
                {
                    char c = text[i];
                    if (char.IsWhiteSpace(c))
                    {
                        i++;
                    }
                    else if (c == '[')
                    {
                        int end = text.IndexOf(']', i);
                        if (end < 0)
                        {
                            throw new ArgumentException("A property name lacks its closing bracket.");
                        }
                        m_tokens.Add("[" + text.Substring(i + 1, end - i - 1));
                        i = end + 1;
                    }
                    else if (c == '\'' || c == '"')
                    {
                        StringBuilder value = new StringBuilder();
                        i++;
                        while (true)
                        {
                            if (i >= text.Length)
                            {
                                throw new ArgumentException("A value lacks its closing quote.");
                            }
                            if (text[i] == c)
                            {
                                if (i + 1 < text.Length && text[i + 1] == c)
                                {
                                    value.Append(c);
                                    i += 2;
                                    continue;
                                }
                                i++;
                                break;
                            }
                            value.Append(text[i++]);
                        }
                        Quoted quoted = new Quoted();
                        quoted.Text = value.ToString();
                        m_tokens.Add(quoted);
                    }
                    else if (c == '(' || c == ')')
                    {
                        m_tokens.Add(c.ToString());
                        i++;
                    }
                    else if (c == '<' || c == '>' || c == '=')
                    {
                        int length = (i + 1 < text.Length && (text[i + 1] == '=' || (c == '<' && text[i + 1] == '>'))) ? 2 : 1;
                        m_tokens.Add(text.Substring(i, length));
                        i += length;
                    }
                    else
                    {
                        int start = i;
                        while (i < text.Length && !char.IsWhiteSpace(text[i]) && "()[]<>='\"".IndexOf(text[i]) < 0)
                        {
                            i++;
                        }
                        m_tokens.Add(text.Substring(start, i - start));
                    }
                }
            }

            public object Peek()
            {
                return m_position < m_tokens.Count ? m_tokens[m_position] : null;
            }

            private bool IsWord(string word)
            {
                string token = Peek() as string;
                return token != null && string.Equals(token, word, StringComparison.OrdinalIgnoreCase);
            }

            private object Next()
            {
                object token = Peek();
                if (token == null)
                {
                    throw new ArgumentException("The condition ends too early.");
                }
                m_position++;
                return token;
            }

            public Filter ParseOr()
            {
                Filter left = ParseAnd();
                while (IsWord("OR"))
                {
                    m_position++;
                    left = new Logical(left, ParseAnd(), false);
                }
                return left;
            }

            private Filter ParseAnd()
            {
                Filter left = ParseUnary();
                while (IsWord("AND"))
                {
                    m_position++;
                    left = new Logical(left, ParseUnary(), true);
                }
                return left;
            }

            private Filter ParseUnary()
            {
                if (IsWord("NOT"))
                {
                    m_position++;
                    return new Not(ParseUnary());
                }
                if (IsWord("("))
                {
                    m_position++;
                    Filter inner = ParseOr();
                    if (!IsWord(")"))
                    {
                        throw new ArgumentException("A parenthesis is not closed.");
                    }
                    m_position++;
                    return inner;
                }
                string property = Next() as string;
                if (property == null || !property.StartsWith("["))
                {
                    throw new ArgumentException("A condition must start with a [property].");
                }
                string op = Next() as string;
                if (op != "=" && op != "<>" && op != "<" && op != "<=" && op != ">" && op != ">=")
                {
                    throw new ArgumentException("Unknown comparison " + op + ".");
                }
                object value = Next();
                object literal;
                if (value is Quoted)
                {
                    literal = ((Quoted)value).Text;
                }
                else if (string.Equals((string)value, "null", StringComparison.OrdinalIgnoreCase))
                {
                    literal = null;
                }
                else if (string.Equals((string)value, "true", StringComparison.OrdinalIgnoreCase) || string.Equals((string)value, "false", StringComparison.OrdinalIgnoreCase))
                {
                    literal = bool.Parse((string)value);
                }
                else
                {
                    // Any bare word other than null, true or false must be a number. Otherwise
                    // double.Parse throws FormatException rather than the COMException Outlook
                    // gives for a bad condition.
                    literal = double.Parse((string)value, CultureInfo.InvariantCulture);
                }
                return new Comparison(property.Substring(1), op, literal);
            }
        }
    }
}
