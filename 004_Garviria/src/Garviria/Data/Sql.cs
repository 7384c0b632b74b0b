/*
 * Queries of the data layer: a select list of fields, an optional where clause and an optional
 * order, with values bound to the clause's {n} slots. The where dialect: an optional leading
 * 'where'; field names as FieldId.ToString writes them; {n} slots; 'text' literals (a doubled quote
 * inside), numbers and null; = <> < <= > >=; AND, OR, NOT and parentheses; '+' (a date plus a time
 * span, numbers, text); AsType(System.X, 'text') for a typed constant (System.TimeSpan '1' is one
 * day); and the functions Today() (local midnight), LocalTodayWithUTCKind() (local midnight marked
 * as UTC) and LocalTodayInUTC() (local midnight converted to UTC), read when the query runs.
 * Comparisons follow SQL: an ordering against a missing value is false; '=' with null tests for a
 * missing value; '=' on a multi-valued field means "contains"; text compares without case.
 * A slot with no bound value reads as null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Garviria.Data
{
    /// <summary>
    /// Parses a where-clause text into an immutable tree of nodes, evaluates that tree against one
    /// row's values and a set of bound values, and joins two parameterized queries into one. Parse
    /// runs the nested Parser once, and its single cursor moves through the text from the loosest
    /// operator (OR) down to single values. Evaluate can then run any number of times: a fresh
    /// Context carrying the field lookup and the bound values is passed down the tree, and every
    /// node returns a value, null for missing, or a bool. To combine two queries,
    /// SqlQueryWithParameters reads the first clause's MaxSlot, renumbers the second clause past
    /// it, and joins both roots under one AND or OR node.
    /// </summary>
    public sealed class SqlSelect
    {
        private readonly FieldId[] m_fields;

        public SqlSelect(params FieldId[] fieldIds)
        {
            // The array is cloned, so later changes to the caller's array do not alter this
            // select. A null array gives an empty field list.
            m_fields = (FieldId[])(fieldIds ?? new FieldId[0]).Clone();
        }

        public FieldId[] Fields
        {
            // Returns a copy, so callers cannot change the stored list.
            get { return (FieldId[])m_fields.Clone(); }
        }

        public override string ToString()
        {
            // Writes the fields in their given order, for example "select A, B". With no fields
            // the result is "select " with a trailing space.
            return "select " + string.Join(", ", Array.ConvertAll(m_fields, delegate(FieldId f) { return f.ToString(); }));
        }
    }

    public sealed class SqlWhere
    {
        /// <summary>
        /// The nodes hold only readonly fields. Renumber and Combine therefore build new trees that
        /// can share unchanged subtrees with this one, and no clause can change another.
        /// </summary>
        private readonly Node m_root;

        private SqlWhere(Node root)
        {
            m_root = root;
        }

        public static SqlWhere Parse(string text)
        {
            // A null text throws ArgumentNullException. Empty or malformed text throws
            // FormatException, because ParsePrimary reports "Unexpected end" when the text runs
            // out.
            Parser parser = new Parser(text);
            Node root = parser.ParseWhere();
            return new SqlWhere(root);
        }

        /// <summary>
        /// Whether the row meets the clause with these values bound to its slots.
        /// </summary>
        public bool Evaluate(Row row, params object[] parameters)
        {
            // Each field is looked up in the row only when the tree reaches it, so fields behind a
            // short-circuited AND or OR are not read.
            return Evaluate(delegate(FieldId fieldId) { return row[fieldId]; }, parameters);
        }

        internal bool Evaluate(Func<FieldId, object> getValue, object[] parameters)
        {
            // A null array is replaced by an empty one, so every slot then reads as null. A root
            // that is not a comparison, such as a bare field, counts as met only when it yields
            // the bool true.
            return IsTrue(m_root.Evaluate(new Context(getValue, parameters ?? new object[0])));
        }

        /// <summary>
        /// The fields the clause reads.
        /// </summary>
        internal FieldId[] GetFields()
        {
            List<FieldId> fields = new List<FieldId>();
            // Fields are collected left to right and listed in the order they first appear.
            m_root.CollectFields(fields);
            return fields.ToArray();
        }

        /// <summary>
        /// The highest slot number used, or -1.
        /// </summary>
        internal int MaxSlot
        {
            // -1 means the clause has no slots. Combine adds one to this value to find the first
            // free slot number.
            get { return m_root.MaxSlot(); }
        }

        internal SqlWhere Renumber(int offset)
        {
            // Every slot number is shifted by the offset. For example, with offset 2, {0} becomes
            // {2} and {1} becomes {3}. The original clause is not changed.
            return new SqlWhere(m_root.Renumber(offset));
        }

        internal static SqlWhere Combine(SqlWhere left, SqlWhere right, bool and)
        {
            // Slots are joined as they stand and are not renumbered. The caller must renumber one
            // side first, as SqlQueryWithParameters.Combine does, or the two clauses would read
            // the same values.
            return new SqlWhere(new LogicNode(and, left.m_root, right.m_root));
        }

        public override string ToString()
        {
            // The text has no leading 'where'. Every AND, OR and NOT operand and every '+' is
            // written inside parentheses, so the tree's grouping shows in the text.
            return m_root.ToString();
        }

        #region Evaluation
        /// <summary>
        /// Built once for each Evaluate call and passed down the tree unchanged.
        /// </summary>
        private sealed class Context
        {
            public readonly Func<FieldId, object> GetValue;
            public readonly object[] Parameters;

            public Context(Func<FieldId, object> getValue, object[] parameters)
            {
                GetValue = getValue;
                Parameters = parameters;
            }
        }

        private static bool IsTrue(object value)
        {
            // A null value or any value that is not a bool counts as false. This is why NOT
            // applied to a missing value yields true.
            return value is bool && (bool)value;
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is short || value is double || value is float
                || value is decimal || value is byte || value is uint || value is ulong || value is ushort || value is Enum;
        }

        /// <summary>
        /// Brings b into a's kind where a literal stands for another type (text for a date,
        /// number or yes/no).
        /// </summary>
        private static object Align(object a, object b)
        {
            // Only text is ever converted. Any value of another kind is returned as it is.
            string text = b as string;
            if (text == null)
            {
                return b;
            }
            try
            {
                if (a is bool)
                {
                    // For example, a = true and b = "True" gives true. bool.Parse ignores case but
                    // accepts only the words true and false.
                    return bool.Parse(text);
                }
                if (a is DateTime)
                {
                    return DateTime.Parse(text, CultureInfo.InvariantCulture);
                }
                if (IsNumber(a))
                {
                    // For example, a = 5 and b = "7.5" gives 7.5 as a double, so the two sides can
                    // be compared as numbers.
                    return double.Parse(text, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
            }
            // Text that fails to parse is kept as text. The comparison then either fails to order
            // or compares the two sides as text.
            return b;
        }

        /// <summary>
        /// Orders two present values; null when they cannot be ordered.
        /// </summary>
        private static int? Compare(object a, object b)
        {
            // The second side is converted toward the first, then the first toward the possibly
            // converted second, so a literal on either side is converted. Two strings stay strings
            // in both steps.
            b = Align(a, b);
            a = Align(b, a);
            if (IsNumber(a) && IsNumber(b))
            {
                // All number kinds are compared as doubles. For example, int 3 and decimal 3.0 are
                // equal.
                return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            }
            if (a is DateTime && b is DateTime)
            {
                // Only the clock values count; the kind is the writer's convention.
                return ((DateTime)a).Ticks.CompareTo(((DateTime)b).Ticks);
            }
            if (a is string && b is string)
            {
                // The comparison is ordinal and ignores case, so 'abc' equals 'ABC'.
                return string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase);
            }
            if (a is bool && b is bool)
            {
                return ((bool)a).CompareTo((bool)b);
            }
            if (a is TimeSpan && b is TimeSpan)
            {
                return ((TimeSpan)a).CompareTo((TimeSpan)b);
            }
            if (a is byte[] && b is byte[])
            {
                byte[] x = (byte[])a;
                byte[] y = (byte[])b;
                // Compared byte by byte. When one array is a prefix of the other, the shorter
                // comes first, so {1,2} comes before {1,2,0}.
                for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
                {
                    if (x[i] != y[i])
                    {
                        return x[i].CompareTo(y[i]);
                    }
                }
                return x.Length.CompareTo(y.Length);
            }
            if (a is Guid && b is Guid)
            {
                return ((Guid)a).CompareTo((Guid)b);
            }
            // Kinds that do not match, such as a Guid and a number, cannot be ordered. Orderings
            // on them are false, and '=' on them is false.
            return null;
        }

        private static bool AreEqual(object a, object b)
        {
            if (a == null || b == null)
            {
                // Two missing values are equal and one missing value is not. So "X = null" tests
                // for a missing value and "X <> null" tests for a present one.
                return a == null && b == null;
            }
            int? order = Compare(a, b);
            return order.HasValue && order.Value == 0;
        }

        private static bool IsMultiValued(object value)
        {
            // Strings and byte arrays are enumerable but count as single values. Other
            // enumerables, such as lists and arrays, count as multi-valued.
            return value is IEnumerable && !(value is string) && !(value is byte[]);
        }

        private static bool Contains(object values, object value)
        {
            // An item matches by the same rules as '=' between two single values, so text items
            // match without regard to case.
            foreach (object item in (IEnumerable)values)
            {
                if (AreEqual(item, value))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Tree
        /// <summary>
        /// The base class for every tree element. Its defaults fit leaves that read no field and no
        /// slot.
        /// </summary>
        private abstract class Node
        {
            public abstract object Evaluate(Context context);

            public virtual void CollectFields(List<FieldId> fields)
            {
            }

            public virtual int MaxSlot()
            {
                return -1;
            }

            public virtual Node Renumber(int offset)
            {
                // Leaves without slots are returned as they are and shared between the old and the
                // renumbered tree.
                return this;
            }
        }

        private sealed class FieldNode : Node
        {
            private readonly FieldId m_fieldId;

            public FieldNode(FieldId fieldId)
            {
                m_fieldId = fieldId;
            }

            public override object Evaluate(Context context)
            {
                object value = context.GetValue(m_fieldId);
                // DBNull is turned into null, so stored missing values follow the same null rules
                // as absent ones.
                return value is DBNull ? null : value;
            }

            public override void CollectFields(List<FieldId> fields)
            {
                // A field read twice is listed once, as FieldId's equality judges it.
                if (!fields.Contains(m_fieldId))
                {
                    fields.Add(m_fieldId);
                }
            }

            public override string ToString()
            {
                return m_fieldId.ToString();
            }
        }

        private sealed class SlotNode : Node
        {
            private readonly int m_slot;

            public SlotNode(int slot)
            {
                m_slot = slot;
            }

            public override object Evaluate(Context context)
            {
                // A slot past the end of the bound values reads as null. For example, {3} with two
                // values bound gives null.
                object value = m_slot < context.Parameters.Length ? context.Parameters[m_slot] : null;
                return value is DBNull ? null : value;
            }

            public override int MaxSlot()
            {
                return m_slot;
            }

            public override Node Renumber(int offset)
            {
                // Builds a new node, so the tree being renumbered keeps its old numbers.
                return new SlotNode(m_slot + offset);
            }

            public override string ToString()
            {
                return "{" + m_slot.ToString(CultureInfo.InvariantCulture) + "}";
            }
        }

        private sealed class ConstantNode : Node
        {
            private readonly object m_value;
            /// <summary>
            /// Holds the literal as it was written, so ToString gives it back unchanged. For
            /// example, the number text "1.50" stays "1.50" even though the value is the double
            /// 1.5.
            /// </summary>
            private readonly string m_text;

            public ConstantNode(object value, string text)
            {
                m_value = value;
                m_text = text;
            }

            public override object Evaluate(Context context)
            {
                return m_value;
            }

            public override string ToString()
            {
                return m_text;
            }
        }

        private sealed class FunctionNode : Node
        {
            private readonly string m_name;

            public FunctionNode(string name)
            {
                m_name = name;
            }

            public static bool IsFunction(string name)
            {
                // Function names are matched with case, unlike the keywords and null. A word such
                // as "today" is therefore not a function and is looked up as a field name instead.
                return name == "Today" || name == "LocalTodayWithUTCKind" || name == "LocalTodayInUTC";
            }

            public override object Evaluate(Context context)
            {
                // The date is read each time the clause is evaluated, so the same clause can give
                // different dates before and after midnight.
                DateTime today = DateTime.Today;
                switch (m_name)
                {
                    case "LocalTodayWithUTCKind":
                        // Only the kind changes. The clock value stays at local midnight.
                        return DateTime.SpecifyKind(today, DateTimeKind.Utc);
                    case "LocalTodayInUTC":
                        // Shifts the value by the local offset. For example, at UTC+2, local
                        // midnight becomes 22:00 UTC on the previous day.
                        return today.ToUniversalTime();
                    default:
                        return today;
                }
            }

            public override string ToString()
            {
                return m_name + "()";
            }
        }

        private sealed class AddNode : Node
        {
            private readonly Node m_left;
            private readonly Node m_right;

            public AddNode(Node left, Node right)
            {
                m_left = left;
                m_right = right;
            }

            public override object Evaluate(Context context)
            {
                object a = m_left.Evaluate(context);
                object b = m_right.Evaluate(context);
                // If either side is missing, the sum is missing too, and any comparison with it
                // then follows the null rules.
                if (a == null || b == null)
                {
                    return null;
                }
                if (a is DateTime && b is TimeSpan)
                {
                    return (DateTime)a + (TimeSpan)b;
                }
                if (a is TimeSpan && b is DateTime)
                {
                    return (DateTime)b + (TimeSpan)a;
                }
                if (a is TimeSpan && b is TimeSpan)
                {
                    return (TimeSpan)a + (TimeSpan)b;
                }
                if (IsNumber(a) && IsNumber(b))
                {
                    // A numeric sum is always a double. For example, 1 + 2 gives 3.0, which still
                    // equals the int 3 under Compare.
                    return Convert.ToDouble(a, CultureInfo.InvariantCulture) + Convert.ToDouble(b, CultureInfo.InvariantCulture);
                }
                // Numbers are checked first, so text is joined only when at least one side is
                // text. For example, 'A' + 1 gives "A1", and '1' + 2 gives "12".
                if (a is string || b is string)
                {
                    return Convert.ToString(a, CultureInfo.InvariantCulture) + Convert.ToString(b, CultureInfo.InvariantCulture);
                }
                // Other pairs, such as a date plus a date, fail here during evaluation, not during
                // Parse.
                throw new InvalidOperationException("Cannot add " + a.GetType() + " and " + b.GetType() + ".");
            }

            public override void CollectFields(List<FieldId> fields)
            {
                m_left.CollectFields(fields);
                m_right.CollectFields(fields);
            }

            public override int MaxSlot()
            {
                return Math.Max(m_left.MaxSlot(), m_right.MaxSlot());
            }

            public override Node Renumber(int offset)
            {
                return new AddNode(m_left.Renumber(offset), m_right.Renumber(offset));
            }

            public override string ToString()
            {
                return "(" + m_left + " + " + m_right + ")";
            }
        }

        private sealed class CompareNode : Node
        {
            private readonly string m_operator;
            private readonly Node m_left;
            private readonly Node m_right;

            public CompareNode(string op, Node left, Node right)
            {
                // '!=' is stored as '<>', so ToString always writes '<>'.
                m_operator = op == "!=" ? "<>" : op;
                m_left = left;
                m_right = right;
            }

            public override object Evaluate(Context context)
            {
                object a = m_left.Evaluate(context);
                object b = m_right.Evaluate(context);
                if (m_operator == "=" || m_operator == "<>")
                {
                    bool equal;
                    // For example, a multi-valued field holding "a" and "b" compared with 'A' is
                    // true. A null on either side, or multi-valued values on both sides, go to
                    // AreEqual instead. So an empty list is not equal to null, and two lists never
                    // compare as equal.
                    if (IsMultiValued(a) && b != null && !IsMultiValued(b))
                    {
                        equal = Contains(a, b);
                    }
                    else if (IsMultiValued(b) && a != null && !IsMultiValued(a))
                    {
                        equal = Contains(b, a);
                    }
                    else
                    {
                        equal = AreEqual(a, b);
                    }
                    // '<>' is the exact negation of '=', so "X <> 5" is true when X is missing.
                    return m_operator == "=" ? equal : !equal;
                }
                // An ordering with a missing side is false, and so is one whose sides cannot be
                // ordered. Under NOT, both cases become true.
                if (a == null || b == null)
                {
                    return false;
                }
                int? order = Compare(a, b);
                if (!order.HasValue)
                {
                    return false;
                }
                switch (m_operator)
                {
                    case "<": return order.Value < 0;
                    case "<=": return order.Value <= 0;
                    case ">": return order.Value > 0;
                    // After the equality branch, only '<', '<=', '>' and '>=' remain, so the
                    // default case is '>='.
                    default: return order.Value >= 0;
                }
            }

            public override void CollectFields(List<FieldId> fields)
            {
                m_left.CollectFields(fields);
                m_right.CollectFields(fields);
            }

            public override int MaxSlot()
            {
                return Math.Max(m_left.MaxSlot(), m_right.MaxSlot());
            }

            public override Node Renumber(int offset)
            {
                return new CompareNode(m_operator, m_left.Renumber(offset), m_right.Renumber(offset));
            }

            public override string ToString()
            {
                return m_left + " " + m_operator + " " + m_right;
            }
        }

        private sealed class LogicNode : Node
        {
            private readonly bool m_and;
            private readonly Node m_left;
            private readonly Node m_right;

            public LogicNode(bool and, Node left, Node right)
            {
                m_and = and;
                m_left = left;
                m_right = right;
            }

            public override object Evaluate(Context context)
            {
                bool left = IsTrue(m_left.Evaluate(context));
                // AND stops on a false left side, and OR stops on a true left side. The right side
                // is then not evaluated, so an error in the right side, such as an invalid '+', is
                // not reached.
                if (m_and ? !left : left)
                {
                    return left;
                }
                return IsTrue(m_right.Evaluate(context));
            }

            public override void CollectFields(List<FieldId> fields)
            {
                m_left.CollectFields(fields);
                m_right.CollectFields(fields);
            }

            public override int MaxSlot()
            {
                return Math.Max(m_left.MaxSlot(), m_right.MaxSlot());
            }

            public override Node Renumber(int offset)
            {
                return new LogicNode(m_and, m_left.Renumber(offset), m_right.Renumber(offset));
            }

            public override string ToString()
            {
                // Both operands are always placed in parentheses, so the grouping survives when
                // the text is parsed again.
                return "(" + m_left + ") " + (m_and ? "AND" : "OR") + " (" + m_right + ")";
            }
        }

        private sealed class NotNode : Node
        {
            private readonly Node m_operand;

            public NotNode(Node operand)
            {
                m_operand = operand;
            }

            public override object Evaluate(Context context)
            {
                // Anything other than the bool true counts as false, so NOT turns null, and any
                // other non-bool value, into true.
                return !IsTrue(m_operand.Evaluate(context));
            }

            public override void CollectFields(List<FieldId> fields)
            {
                m_operand.CollectFields(fields);
            }

            public override int MaxSlot()
            {
                return m_operand.MaxSlot();
            }

            public override Node Renumber(int offset)
            {
                return new NotNode(m_operand.Renumber(offset));
            }

            public override string ToString()
            {
                return "NOT (" + m_operand + ")";
            }
        }
        #endregion

        #region Parser
        private sealed class Parser
        {
            private readonly string m_text;
            /// <summary>
            /// The single cursor shared by every parse method. Each method consumes text from it,
            /// and TryKeyword and ParseWhere move it back when a word turns out not to match.
            /// </summary>
            private int m_position;

            public Parser(string text)
            {
                if (text == null)
                {
                    throw new ArgumentNullException("text");
                }
                m_text = text;
            }

            public Node ParseWhere()
            {
                int start = m_position;
                // A leading 'where' is optional and matched without case. Any other first word
                // makes the cursor move back, so "where A = 1" and "A = 1" parse the same.
                if (!string.Equals(ReadWord(), "where", StringComparison.OrdinalIgnoreCase))
                {
                    m_position = start;
                }
                Node root = ParseOr();
                SkipSpace();
                // Text left over after a complete clause is rejected. For example, "A = 1 B" fails
                // here.
                if (m_position < m_text.Length)
                {
                    throw Error("Unexpected text");
                }
                return root;
            }

            private Node ParseOr()
            {
                Node left = ParseAnd();
                // OR binds loosest, then AND, then NOT, then a comparison, then '+'. Chains group
                // to the left, so "A OR B OR C" becomes ((A OR B) OR C). A whole word is read, so
                // a word such as "ORDER" does not match "OR".
                while (TryKeyword("OR"))
                {
                    left = new LogicNode(false, left, ParseAnd());
                }
                return left;
            }

            private Node ParseAnd()
            {
                Node left = ParseNot();
                while (TryKeyword("AND"))
                {
                    left = new LogicNode(true, left, ParseNot());
                }
                return left;
            }

            private Node ParseNot()
            {
                if (TryKeyword("NOT"))
                {
                    // NOT calls itself, so "NOT NOT A" is accepted.
                    return new NotNode(ParseNot());
                }
                return ParseComparison();
            }

            private Node ParseComparison()
            {
                Node left = ParseAdditive();
                SkipSpace();
                string op = null;
                // Two-character operators are tried before '=', '<' and '>', so "<=" is not read
                // as '<' followed by '='.
                foreach (string candidate in new string[] { "<>", "!=", "<=", ">=", "=", "<", ">" })
                {
                    if (string.CompareOrdinal(m_text, m_position, candidate, 0, candidate.Length) == 0)
                    {
                        op = candidate;
                        break;
                    }
                }
                // Without an operator, the expression stands alone, and IsTrue decides whether it
                // is met. Only one comparison is read at each level, so "A = B = C" fails with
                // "Unexpected text" unless parentheses are added.
                if (op == null)
                {
                    return left;
                }
                m_position += op.Length;
                return new CompareNode(op, left, ParseAdditive());
            }

            private Node ParseAdditive()
            {
                Node left = ParsePrimary();
                // For example, 1 + 2 + 'x' groups as (1 + 2) + 'x', which gives the double 3 and
                // then the text "3x".
                while (TryChar('+'))
                {
                    left = new AddNode(left, ParsePrimary());
                }
                return left;
            }

            private Node ParsePrimary()
            {
                SkipSpace();
                if (m_position >= m_text.Length)
                {
                    throw Error("Unexpected end");
                }
                char c = m_text[m_position];
                if (c == '(')
                {
                    m_position++;
                    // Parentheses start again at the OR level, so any full clause can be nested.
                    Node inner = ParseOr();
                    Expect(')');
                    return inner;
                }
                if (c == '{')
                {
                    m_position++;
                    int start = m_position;
                    // No space is allowed inside the braces. "{ 1}" and "{}" both throw "Slot
                    // number expected".
                    while (m_position < m_text.Length && char.IsDigit(m_text[m_position]))
                    {
                        m_position++;
                    }
                    if (start == m_position)
                    {
                        throw Error("Slot number expected");
                    }
                    int slot = int.Parse(m_text.Substring(start, m_position - start), CultureInfo.InvariantCulture);
                    Expect('}');
                    return new SlotNode(slot);
                }
                if (c == '\'')
                {
                    string value = ReadString();
                    return new ConstantNode(value, Quote(value));
                }
                // A leading '-' starts a number, since the dialect has no subtraction. For
                // example, "A + -1" adds a negative number.
                if (char.IsDigit(c) || c == '-')
                {
                    int start = m_position++;
                    // Only digits and dots are read, so a number cannot have an exponent. Text
                    // such as "-" or "1.2.3" makes double.Parse throw FormatException.
                    while (m_position < m_text.Length && (char.IsDigit(m_text[m_position]) || m_text[m_position] == '.'))
                    {
                        m_position++;
                    }
                    string number = m_text.Substring(start, m_position - start);
                    int whole;
                    // Whole numbers that fit in an int become an int, for example "42". Others
                    // become a double, for example "2.5" or "3000000000".
                    object value = int.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole)
                        ? (object)whole : double.Parse(number, CultureInfo.InvariantCulture);
                    return new ConstantNode(value, number);
                }
                // A word can hold letters, digits, '_' and '.', so "System.TimeSpan" and dotted
                // field names are read as one word.
                string word = ReadWord();
                if (word.Length == 0)
                {
                    throw Error("Unexpected character '" + c + "'");
                }
                if (string.Equals(word, "null", StringComparison.OrdinalIgnoreCase))
                {
                    return new ConstantNode(null, "null");
                }
                if (word == "AsType")
                {
                    Expect('(');
                    SkipSpace();
                    string typeName = ReadWord();
                    Expect(',');
                    SkipSpace();
                    string text = ReadString();
                    Expect(')');
                    // The literal is converted during Parse, so a bad AsType value fails when the
                    // clause is parsed, not when it is evaluated.
                    return new ConstantNode(ConvertTo(typeName, text), "AsType(" + typeName + ", " + Quote(text) + ")");
                }
                if (FunctionNode.IsFunction(word))
                {
                    // These functions take no arguments. "Today( )" is accepted because Expect
                    // skips white space.
                    Expect('(');
                    Expect(')');
                    return new FunctionNode(word);
                }
                FieldId fieldId = FieldId.FromName(word);
                // A word that is not a keyword, null, AsType or a function has to be a field name
                // that FieldId.FromName resolves.
                if (fieldId == null)
                {
                    throw Error("Unknown field '" + word + "'");
                }
                return new FieldNode(fieldId);
            }

            private static object ConvertTo(string typeName, string text)
            {
                // The false argument makes Type.GetType return null instead of throwing. The name
                // needs its namespace, for example "System.Int32".
                Type type = Type.GetType(typeName, false);
                if (type == null)
                {
                    throw new FormatException("Unknown type '" + typeName + "' in AsType.");
                }
                if (type == typeof(TimeSpan))
                {
                    // The text is parsed with the invariant culture. For example, '1:30' gives one
                    // hour and thirty minutes.
                    return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                }
                if (type == typeof(bool))
                {
                    return bool.Parse(text);
                }
                // Covers other convertible types through the invariant culture. For example,
                // System.Int32 with '5' gives 5. A type with no conversion from text throws.
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }

            private static string Quote(string value)
            {
                // The reverse of ReadString. For example, O'Brien is written as 'O''Brien'.
                return "'" + value.Replace("'", "''") + "'";
            }

            private string ReadString()
            {
                // The cursor has to sit on the opening quote. Callers skip white space before they
                // call this method.
                if (m_position >= m_text.Length || m_text[m_position] != '\'')
                {
                    throw Error("Quoted text expected");
                }
                StringBuilder sb = new StringBuilder();
                m_position++;
                for (;;)
                {
                    if (m_position >= m_text.Length)
                    {
                        throw Error("Unterminated text");
                    }
                    char c = m_text[m_position++];
                    if (c == '\'')
                    {
                        // A doubled quote stands for one quote character and does not end the
                        // text.
                        if (m_position < m_text.Length && m_text[m_position] == '\'')
                        {
                            sb.Append('\'');
                            m_position++;
                            continue;
                        }
                        return sb.ToString();
                    }
                    sb.Append(c);
                }
            }

            /// <summary>
            /// Skips white space first. If no word character follows, it returns an empty string
            /// and the cursor moves only past that white space.
            /// </summary>
            private string ReadWord()
            {
                SkipSpace();
                int start = m_position;
                while (m_position < m_text.Length
                    && (char.IsLetterOrDigit(m_text[m_position]) || m_text[m_position] == '_' || m_text[m_position] == '.'))
                {
                    m_position++;
                }
                return m_text.Substring(start, m_position - start);
            }

            private bool TryKeyword(string keyword)
            {
                int start = m_position;
                if (string.Equals(ReadWord(), keyword, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                // Moving back also undoes the white space that ReadWord skipped.
                m_position = start;
                return false;
            }

            private bool TryChar(char c)
            {
                SkipSpace();
                if (m_position < m_text.Length && m_text[m_position] == c)
                {
                    m_position++;
                    return true;
                }
                return false;
            }

            private void Expect(char c)
            {
                if (!TryChar(c))
                {
                    throw Error("'" + c + "' expected");
                }
            }

            private void SkipSpace()
            {
                while (m_position < m_text.Length && char.IsWhiteSpace(m_text[m_position]))
                {
                    m_position++;
                }
            }

            private FormatException Error(string message)
            {
                // The message gives the cursor position and the full text, so the failing spot can
                // be found.
                return new FormatException(message + " at position " + m_position + " of \"" + m_text + "\".");
            }
        }
        #endregion
    }

    public sealed class SqlQuery
    {
        private readonly SqlSelect m_select;
        private readonly SqlWhere m_where;
        /// <summary>
        /// Never null. When no order is given, this is an empty array.
        /// </summary>
        private readonly FieldId[] m_orderBy;

        public SqlQuery(SqlSelect select)
            : this(select, null, null)
        {
        }

        public SqlQuery(SqlSelect select, SqlWhere where)
            : this(select, where, null)
        {
        }

        /// <summary>
        /// orderBy lists the fields the rows are sorted by, ascending; null keeps the store's order.
        /// </summary>
        public SqlQuery(SqlSelect select, SqlWhere where, FieldId[] orderBy)
        {
            m_select = select;
            m_where = where;
            m_orderBy = orderBy ?? new FieldId[0];
        }

        public SqlSelect Select
        {
            get { return m_select; }
        }

        public SqlWhere Where
        {
            get { return m_where; }
        }

        public FieldId[] OrderBy
        {
            // Returns a copy, so callers cannot change the stored order.
            get { return (FieldId[])m_orderBy.Clone(); }
        }

        public override string ToString()
        {
            string text = m_select.ToString();
            if (m_where != null)
            {
                // The " where " prefix is added here because SqlWhere.ToString writes none.
                text += " where " + m_where;
            }
            if (m_orderBy.Length > 0)
            {
                text += " order by " + string.Join(", ", Array.ConvertAll(m_orderBy, delegate(FieldId f) { return f.ToString(); }));
            }
            return text;
        }
    }

    /// <summary>
    /// Pairs a query with the values for its slots. Slot {n} reads the value at index n.
    /// </summary>
    public class SqlQueryWithParameters
    {
        private SqlQuery m_query;
        private object[] m_parameters;

        public SqlQueryWithParameters()
        {
            // Query stays null here. Combine treats such an object as an absent side.
            m_parameters = new object[0];
        }

        /// <summary>
        /// A null array binds no values; every slot then reads as null.
        /// </summary>
        public SqlQueryWithParameters(SqlQuery query, params object[] parameters)
        {
            m_query = query;
            m_parameters = parameters ?? new object[0];
        }

        public SqlQuery Query
        {
            get { return m_query; }
        }

        public object[] Parameters
        {
            // Returns the stored array itself, not a copy.
            get { return m_parameters; }
        }

        public static SqlQueryWithParameters CombineQueriesWithAnd(SqlQueryWithParameters first, SqlQueryWithParameters second)
        {
            return Combine(first, second, true);
        }

        public static SqlQueryWithParameters CombineQueriesWithOr(SqlQueryWithParameters first, SqlQueryWithParameters second)
        {
            return Combine(first, second, false);
        }

        /// <summary>
        /// Joins the two where clauses under the first query's select. The second query's slots
        /// move past the first's, and its values follow the first's; unbound slots of the first
        /// are padded with null so they keep reading as null.
        /// </summary>
        private static SqlQueryWithParameters Combine(SqlQueryWithParameters first, SqlQueryWithParameters second, bool and)
        {
            // When one side is absent, the other object is returned as it is. If both are absent,
            // second is returned, and it may be null.
            if (first == null || first.Query == null)
            {
                return second;
            }
            if (second == null || second.Query == null)
            {
                return first;
            }
            SqlWhere firstWhere = first.Query.Where;
            // For example, first has one value and its clause uses {0} and {2}, so MaxSlot is 2
            // and the offset is max(1, 3) = 3. Second's {0} then becomes {3}. If first has more
            // values than slots, its extra values keep their places.
            int offset = Math.Max(first.Parameters.Length, firstWhere == null ? 0 : firstWhere.MaxSlot + 1);
            // Indexes from first's value count up to the offset are left at their default of null.
            object[] parameters = new object[offset + second.Parameters.Length];
            Array.Copy(first.Parameters, parameters, first.Parameters.Length);
            Array.Copy(second.Parameters, 0, parameters, offset, second.Parameters.Length);

            SqlWhere secondWhere = second.Query.Where == null ? null : second.Query.Where.Renumber(offset);
            SqlWhere where;
            if (firstWhere == null || secondWhere == null)
            {
                // No clause means every row: AND keeps the other clause, OR keeps every row.
                where = and ? (firstWhere ?? secondWhere) : null;
            }
            else
            {
                where = SqlWhere.Combine(firstWhere, secondWhere, and);
            }
            // The select and order come only from the first query. The second query's select and
            // order are dropped.
            return new SqlQueryWithParameters(new SqlQuery(first.Query.Select, where, first.Query.OrderBy), parameters);
        }

        public override string ToString()
        {
            // With no query, the text is empty.
            return m_query == null ? "" : m_query.ToString();
        }
    }
}
