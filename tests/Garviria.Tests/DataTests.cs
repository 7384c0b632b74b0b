/*
 * The rules of Garviria.Data that the add-in's queries and property updates rest on: the where
 * dialect (parse, evaluate, print back), combining queries, a row's two value sets and temp-file
 * blobs.
 */
using System;
using System.IO;
using Garviria.Data;
using Garviria.Mapi;
using Xunit;

namespace Garviria.Tests
{
    /// <summary>
    /// Checks the SqlWhere dialect of Garviria.Data against Rows built in memory. Clauses are
    /// parsed from text that names fields and {n} slots, evaluated against a row with the slot
    /// values, and printed back by ToString to text that parses again. SqlQueryWithParameters joins
    /// two queries so that the second one's slots follow the first one's, with Parameters
    /// concatenated in the same order. A Row keeps a loaded value next to an assigned one per
    /// field. A TempBlob owns a temporary file that Dispose deletes unless Detach has handed it
    /// over first.
    /// </summary>
    public class DataTests
    {
        /// <summary>
        /// Sets all four task fields as Original values, the way a row loaded from a store carries
        /// them, through a ColumnMap built with true.
        /// </summary>
        static Row Task(DateTime? start, DateTime? due, bool complete, DateTime? completed)
        {
            Row row = new Row(new ColumnMap(true, MapiFields.Field_Task_DateStart, MapiFields.Field_Task_DateDue,
                MapiFields.Field_Task_Completed, MapiFields.Field_Task_DateTimeCompleted));
            row[MapiFields.Field_Task_DateStart, ValueInstance.Original] = start;
            row[MapiFields.Field_Task_DateDue, ValueInstance.Original] = due;
            row[MapiFields.Field_Task_Completed, ValueInstance.Original] = complete;
            row[MapiFields.Field_Task_DateTimeCompleted, ValueInstance.Original] = completed;
            return row;
        }

        [Fact]
        public void TodaysTaskListClauseSelectsOpenTasksDueAndTasksCompletedToday()
        {
            // The today form of the add-in's daily task list, built the way its query helper builds it.
            SqlWhere where = SqlWhere.Parse(string.Format(
                "(({0} < {5} OR ({0} = null AND {1} < {5})) AND {2} = AsType(System.Boolean, 'false')"
                + " AND (NOT {1} = null)) OR ({2} = AsType(System.Boolean, 'true') AND {3} >= {6} AND {3} < {7})",
                MapiFields.Field_Task_DateStart, MapiFields.Field_Task_DateDue, MapiFields.Field_Task_Completed,
                MapiFields.Field_Task_DateTimeCompleted, "LocalTodayWithUTCKind()",
                "(LocalTodayWithUTCKind() + AsType(System.TimeSpan, '1'))", "LocalTodayInUTC()",
                "(LocalTodayInUTC() + AsType(System.TimeSpan, '1'))"));
            // today is local midnight labelled UTC, the same form the clause's
            // LocalTodayWithUTCKind() uses. nowUtc is local noon converted to UTC, a moment inside
            // today for any offset of the machine's time zone from UTC.
            DateTime today = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc);
            DateTime nowUtc = DateTime.Today.AddHours(12).ToUniversalTime();

            // {5} is tomorrow, since TimeSpan '1' parses as one day. Start yesterday is before
            // tomorrow, the task is open and it has a due date, so it holds. With no start, due
            // three days ago also passes. A start of tomorrow fails the '<'. A null due fails NOT
            // {1} = null. Completed now falls in today's UTC window, and completed yesterday does
            // not.
            Assert.True(where.Evaluate(Task(today.AddDays(-1), today, false, null)));
            Assert.True(where.Evaluate(Task(null, today.AddDays(-3), false, null)));
            Assert.False(where.Evaluate(Task(today.AddDays(1), today.AddDays(2), false, null)));
            Assert.False(where.Evaluate(Task(today.AddDays(-1), null, false, null)));
            Assert.True(where.Evaluate(Task(null, null, true, nowUtc)));
            Assert.False(where.Evaluate(Task(null, null, true, nowUtc.AddDays(-1))));
            // The clause prints back to text that parses to the same meaning.
            SqlWhere reparsed = SqlWhere.Parse(where.ToString());
            Assert.True(reparsed.Evaluate(Task(today.AddDays(-1), today, false, null)));
            Assert.False(reparsed.Evaluate(Task(today.AddDays(1), today.AddDays(2), false, null)));
        }

        [Fact]
        public void ComparisonsFollowTheDialectsRulesForNullSlotsTextAndMultipleValues()
        {
            Row row = new Row();
            row[MapiFields.Field_PR_MESSAGE_CLASS] = "IPM.Task.Goals";
            row[MapiFields.Field_Categories] = new object[] { "Work", "Home" };
            row[MapiFields.Field_PR_IMPORTANCE] = 2;

            // Text comparison ignores case, so 'IPM.Task.Goals' equals 'ipm.task.goals', and a
            // leading "where" keyword is accepted.
            Assert.True(SqlWhere.Parse(string.Format("where {0} = 'ipm.task.goals'", MapiFields.Field_PR_MESSAGE_CLASS)).Evaluate(row));
            // On a multi-valued field '=' holds when any element equals the value: Home matches,
            // Play does not.
            Assert.True(SqlWhere.Parse(string.Format("{0} = {{0}}", MapiFields.Field_Categories)).Evaluate(row, "Home"));
            Assert.False(SqlWhere.Parse(string.Format("{0} = {{0}}", MapiFields.Field_Categories)).Evaluate(row, "Play"));
            // The integer 2 compares equal to the literal '2'.
            Assert.True(SqlWhere.Parse(string.Format("{0} = '2'", MapiFields.Field_PR_IMPORTANCE)).Evaluate(row));
            // A missing value: '= null' holds, orderings and '= text' do not, '<>' does.
            SqlWhere missing = SqlWhere.Parse(string.Format("{0} = null AND NOT {0} < {{0}} AND NOT {0} = '' AND {0} <> 'x'",
                MapiFields.Field_QuadeLin_PROJECTID));
            // The row has no PROJECTID at all, and slot {0} supplies 'zzz' for the ordering test.
            Assert.True(missing.Evaluate(row, "zzz"));
            // A slot with no value reads as null.
            Assert.True(SqlWhere.Parse(string.Format("{0} = {{3}}", MapiFields.Field_QuadeLin_PROJECTID)).Evaluate(row));
            // An unknown field name and an unclosed parenthesis are both rejected by Parse with
            // FormatException, before any evaluation.
            Assert.Throws<FormatException>(() => SqlWhere.Parse("NoSuchField = 1"));
            Assert.Throws<FormatException>(() => SqlWhere.Parse(string.Format("({0} = 'a'", MapiFields.Field_PR_SUBJECT)));
        }

        [Fact]
        public void CombiningQueriesMovesTheSecondQuerysSlotsPastTheFirsts()
        {
            SqlSelect select = new SqlSelect(MapiFields.Field_PR_SUBJECT);
            SqlQueryWithParameters byClass = new SqlQueryWithParameters(new SqlQuery(select,
                SqlWhere.Parse(string.Format("{0} = {{0}}", MapiFields.Field_PR_MESSAGE_CLASS))), "IPM.Task");
            SqlQueryWithParameters byProject = new SqlQueryWithParameters(new SqlQuery(select,
                SqlWhere.Parse(string.Format("{0} = {{0}}", MapiFields.Field_QuadeLin_PROJECTID))), "P1");
            Row row = new Row();
            row[MapiFields.Field_PR_MESSAGE_CLASS] = "IPM.Task";
            row[MapiFields.Field_QuadeLin_PROJECTID] = "P2";

            // In the combined clause byProject's {0} becomes {1} and reads "P1". The row holds
            // "P2", so AND fails on the project while OR holds through the class.
            SqlQueryWithParameters and = SqlQueryWithParameters.CombineQueriesWithAnd(byClass, byProject);
            SqlQueryWithParameters or = SqlQueryWithParameters.CombineQueriesWithOr(byClass, byProject);
            Assert.Equal(new object[] { "IPM.Task", "P1" }, and.Parameters);
            Assert.False(and.Query.Where.Evaluate(row, and.Parameters));
            Assert.True(or.Query.Where.Evaluate(row, or.Parameters));
            // Both combined queries keep the select object of the first query itself.
            Assert.Same(select, and.Query.Select);

            // A query built with a null value array keeps its slot reading null after combining.
            SqlQueryWithParameters noProject = new SqlQueryWithParameters(new SqlQuery(select,
                SqlWhere.Parse(string.Format("{0} = {{0}}", MapiFields.Field_QuadeLin_PROJECTID))), null);
            // A null value array gives an empty Parameters array. Combining pads the slot with
            // null, which shifts byClass's slot to {1}.
            Assert.Empty(noProject.Parameters);
            SqlQueryWithParameters combined = SqlQueryWithParameters.CombineQueriesWithAnd(noProject, byClass);
            // A DBNull.Value in the row compares equal to the null slot, so both halves of the AND
            // hold.
            row[MapiFields.Field_QuadeLin_PROJECTID] = DBNull.Value;
            Assert.True(combined.Query.Where.Evaluate(row, combined.Parameters));
            Assert.Equal(new object[] { null, "IPM.Task" }, combined.Parameters);
        }

        [Fact]
        public void RowKeepsTheLoadedAndTheAssignedValueApart()
        {
            Row row = new Row(new ColumnMap(true, MapiFields.Field_PR_SUBJECT));
            row[MapiFields.Field_PR_SUBJECT, ValueInstance.Original] = "loaded";
            Assert.Equal("loaded", row[MapiFields.Field_PR_SUBJECT]);
            Assert.False(row.IsChanged(MapiFields.Field_PR_SUBJECT));

            // Writing into Instance1, here the value read from Instance0, sets IsChanged even
            // though the value is unchanged. A loaded Original alone did not.
            row[MapiFields.Field_PR_SUBJECT, ValueInstance.Instance1] = row[MapiFields.Field_PR_SUBJECT, ValueInstance.Instance0];
            Assert.True(row.IsChanged(MapiFields.Field_PR_SUBJECT));
            // The plain indexer reads and writes the assigned value, while ValueInstance.Original
            // still returns the loaded one.
            row[MapiFields.Field_PR_SUBJECT] = "assigned";
            Assert.Equal("assigned", row[MapiFields.Field_PR_SUBJECT]);
            Assert.Equal("loaded", row[MapiFields.Field_PR_SUBJECT, ValueInstance.Original]);

            // Fields outside the map: absent reads null and the default; assigning adds the column.
            Assert.Null(row[MapiFields.Field_Task_Status]);
            // GetField returns the given default when the field has no column.
            Assert.Equal(7, row.GetField(MapiFields.Field_Task_Status, 7));
            row[MapiFields.Field_Task_Status] = DBNull.Value;
            // A DBNull.Value stored in the field also yields the default.
            Assert.Equal("none", row.GetField<object>(MapiFields.Field_Task_Status, "none"));
            // A Row on ColumnMap(false) rejects assignment to an unlisted field with
            // ArgumentException. The ColumnMap(true) row above took Field_Task_Status as a new
            // column instead.
            Assert.Throws<ArgumentException>(() => new Row(new ColumnMap(false))[MapiFields.Field_PR_BODY] = "x");
        }

        [Fact]
        public void TempBlobKeepsItsBytesInAFileUntilDisposedOrDetached()
        {
            TempBlob blob = new TempBlob();
            // The using block closes the write stream before CopyTo reads the file.
            using (StreamWriter writer = new StreamWriter(blob.Open(BlobAccess.Write, FileShare.None)))
            {
                writer.Write("{\\rtf1 text}");
            }
            TempBlob copy = new TempBlob();
            blob.CopyTo(copy);
            // Twelve bytes for twelve ASCII characters, because StreamWriter's default UTF-8
            // writes no byte-order mark.
            Assert.Equal(12L, copy.Length);
            Assert.Equal("{\\rtf1 text}", File.ReadAllText(copy.GetFileName()));

            // Detach returns the file name and releases the file, so the later Dispose leaves it
            // in place and the test deletes it itself.
            string kept = copy.Detach();
            copy.Dispose();
            Assert.True(File.Exists(kept));
            File.Delete(kept);
            // The name is read before Dispose, which deletes the file of a blob that still owns
            // it.
            string dropped = blob.GetFileName();
            blob.Dispose();
            Assert.False(File.Exists(dropped));
        }
    }
}
