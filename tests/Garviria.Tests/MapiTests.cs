/*
 * Garviria.Mapi over the stand-in message store, the way the add-in and the wizard data layer use
 * it: log on, find folders, write messages through Rows (named and user properties, blobs,
 * deletions) and query them back through tables; tasks the object model saves are found by their
 * user properties, and what MAPI writes the object model reads.
 */
using System;
using System.IO;
using Garviria.Data;
using Garviria.Mapi;
using MapiStore;
using Outlook = Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Garviria.Tests
{
    /// <summary>
    /// Runs Garviria.Mapi against a message store kept in a temp directory per test instance. The
    /// constructor points the default profile at that directory, and Dispose closes the
    /// MapiStore.Store on it before deleting it, so each xUnit test, run on its own instance,
    /// starts empty. Each test logs on through MapiSession, opens the default store and a folder by
    /// an "@" name, and writes through Rows given to UpdateProps. Values are read back through
    /// GetProps with a ColumnMap, or through contents, hierarchy, attachment and status tables
    /// queried with the SqlWhere dialect. Two tests also reach the same directory through
    /// MapiStore.Store or the Microsoft.Office.Interop.Outlook object model to check that both
    /// sides see the same properties.
    /// </summary>
    public class MapiTests : IDisposable
    {
        /// <summary>
        /// Format "N" gives the GUID as 32 hex digits with no hyphens, so each instance gets its
        /// own directory name.
        /// </summary>
        readonly string m_directory = Path.Combine(Path.GetTempPath(), "mapistore-" + Guid.NewGuid().ToString("N"));

        public MapiTests()
        {
            Profiles.SetStorePath(Profiles.DefaultProfile, m_directory);
        }

        public void Dispose()
        {
            MapiStore.Store.Close(m_directory);
            Directory.Delete(m_directory, true);
        }

        /// <summary>
        /// Wraps the where text in a SqlQuery with the given select and a null third argument, and
        /// passes values to fill its {n} slots.
        /// </summary>
        static RowCollection Query(MapiTable table, SqlSelect select, string where, params object[] values)
        {
            return table.Query(new SqlQuery(select, SqlWhere.Parse(where), null), values);
        }

        [Fact]
        public void MessagesWrittenThroughRowsAreQueriedBackThroughTables()
        {
            using (MapiSession session = MapiSession.MapiLogonEx("@SHARED", null, LogonFlags.None))
            using (MsgStore store = session.OpenDefaultMsgStore(OpenMsgStoreFlags.BestAccess))
            using (MapiFolder tasks = (MapiFolder)store.OpenEntry(store.GetFolderId("@TASKS"), AccessFlags.BestAccess))
            {
                byte[] entryId;
                using (Garviria.Mapi.Message message = tasks.CreateMessage())
                {
                    // The map lists only subject and class. The row still takes the task, named
                    // and blob fields below, because a ColumnMap(true) row adds a column on
                    // assignment.
                    Row row = new Row(new ColumnMap(true, MapiFields.Field_PR_SUBJECT, MapiFields.Field_PR_MESSAGE_CLASS));
                    row[MapiFields.Field_PR_SUBJECT] = "Plan the week";
                    row[MapiFields.Field_PR_MESSAGE_CLASS] = "IPM.Task";
                    row[MapiFields.Field_Task_DateDue] = new DateTime(2026, 12, 18);
                    row[MapiFields.Field_Task_Completed] = false;
                    row[MapiFields.Field_QuadeLin_A1] = "A1";
                    // Written through one Order constant and read back later through
                    // Field_QuadeLin_Order, so both constants name the same property.
                    row[MapiFields.Field_FranklinCovey_Order] = 3d;
                    row[MapiFields.Field_Categories] = new object[] { "Work" };
                    TempBlob rtf = new TempBlob();
                    // The TempBlob's file is filled directly by name. UpdateProps stores its
                    // content as the RTF body.
                    File.WriteAllText(rtf.GetFileName(), "{\\rtf1 plan}");
                    row[MapiFields.FieldBody_Rtf] = rtf;
                    message.UpdateProps(row, SaveChangesFlags.ForceSave);
                    // The entry id is read after the ForceSave and kept so the message can be
                    // reopened, compared and deleted later.
                    entryId = (byte[])message.GetProps(new ColumnMap(true, MapiFields.Field_PR_ENTRYID))[MapiFields.Field_PR_ENTRYID];
                }
                using (Garviria.Mapi.Message other = tasks.CreateMessage())
                {
                    Row row = new Row();
                    row[MapiFields.Field_PR_SUBJECT] = "Other";
                    row[MapiFields.Field_QuadeLin_A1] = "B2";
                    row[MapiFields.Field_PR_BODY] = "Call {Ann}\r\nat 5";
                    other.UpdateProps(row, MapiFields.Flags_Save);
                    // A plain-text body reads as an RTF body of that text.
                    Blob rtf = (Blob)other.GetProps(new ColumnMap(true, MapiFields.FieldBody_Rtf))[MapiFields.FieldBody_Rtf];
                    using (StreamReader reader = new StreamReader(rtf.Open(BlobAccess.Read, FileShare.Read)))
                    {
                        // The plain text comes back in RTF form, with braces escaped as \{ \} and
                        // the CRLF turned into \par.
                        Assert.Contains("Call \\{Ann\\}\\par at 5}", reader.ReadToEnd());
                    }
                }

                using (MapiTable table = tasks.GetContentsTable())
                {
                    SqlSelect select = new SqlSelect(MapiFields.Field_PR_ENTRYID, MapiFields.Field_PR_SUBJECT,
                        MapiFields.Field_Task_DateDue, MapiFields.Field_QuadeLin_Order, MapiFields.Field_Categories);
                    // The conditions are the A1 value given in slot {0}, "Work" among the
                    // categories and Completed false through AsType. Only the first message
                    // matches, since the other holds "B2" and has no categories. The A1 constant
                    // here differs from the one written, yet both reach the same property.
                    RowCollection rows = Query(table, select, string.Format("{0} = {{0}} AND {1} = 'Work' AND {2} = AsType(System.Boolean, 'false')",
                        MapiFields.Field_FranklinCovey_A1, MapiFields.Field_Categories, MapiFields.Field_Task_Completed), "A1");
                    Assert.Equal(1, rows.Count);
                    Assert.Equal("Plan the week", rows[0][MapiFields.Field_PR_SUBJECT]);
                    // GetField takes an empty byte array as its default because the entry id is a
                    // byte array.
                    Assert.Equal(entryId, (byte[])rows[0].GetField(MapiFields.Field_PR_ENTRYID, new byte[0]));
                    Assert.Equal(new DateTime(2026, 12, 18), (DateTime)rows[0][MapiFields.Field_Task_DateDue]);
                    Assert.Equal(3d, rows[0][MapiFields.Field_QuadeLin_Order]);
                    Assert.Equal(new object[] { "Work" }, (object[])rows[0][MapiFields.Field_Categories]);
                    // "<> null" counts every message with any A1 value, so both messages count.
                    Assert.Equal(2, Query(table, select, string.Format("{0} <> null", MapiFields.Field_QuadeLin_A1)).Count);
                }

                // What MAPI wrote, the store keeps under the named properties the object model reads.
                MapiStore.Store standIn = MapiStore.Store.Open(m_directory);
                // The id found for the name "A1" in PS_PUBLIC_STRINGS, paired with the Unicode
                // string type, makes the tag under which the store keeps the A1 value.
                ushort a1 = standIn.GetIdFromName(new NamedProperty(PropTag.PS_PUBLIC_STRINGS, "A1"), false);
                Assert.Equal("A1", standIn.OpenMessage(entryId).GetProp(PropTag.Make(a1, PropTag.PT_UNICODE)));

                using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)store.OpenEntry(entryId, AccessFlags.ReadWrite))
                {
                    Row read = message.GetProps(new ColumnMap(true, MapiFields.FieldBody_Rtf, MapiFields.Field_QuadeLin_A1, MapiFields.Field_PR_BODY));
                    // The plain-text body follows the RTF body written.
                    Assert.Equal("plan", read.GetField(MapiFields.Field_PR_BODY, ""));
                    using (StreamReader reader = new StreamReader(((Blob)read[MapiFields.FieldBody_Rtf]).Open(BlobAccess.Read, FileShare.Read)))
                    {
                        Assert.Equal("{\\rtf1 plan}", reader.ReadToEnd());
                    }
                    // Assigning DBNull.Value removes the property, so it then reads null, while
                    // the RTF body that went back in the same row is still there.
                    read[MapiFields.Field_QuadeLin_A1] = DBNull.Value;
                    message.UpdateProps(read, SaveChangesFlags.ForceSave);
                    Assert.Null(message.GetProps(new ColumnMap(true, MapiFields.Field_QuadeLin_A1))[MapiFields.Field_QuadeLin_A1]);
                    Assert.NotNull(message.GetProps(new ColumnMap(true, MapiFields.FieldBody_Rtf))[MapiFields.FieldBody_Rtf]);
                }

                tasks.DeleteMessage(entryId);
                // Once the message is deleted, its entry id no longer opens and OpenEntry throws
                // MapiException.
                Assert.Throws<MapiException>(() => store.OpenEntry(entryId, AccessFlags.BestAccess));
            }
        }

        [Fact]
        public void TasksSavedThroughTheObjectModelAreQueriedByTheirUserProperties()
        {
            // The Application is given the same directory the profile points at, so the object
            // model and the MAPI session share one store.
            Outlook.NameSpace outlook = new Outlook.Application(m_directory).GetNamespace("MAPI");
            Outlook.MAPIFolder tasks = outlook.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderTasks);
            Outlook.TaskItem task = (Outlook.TaskItem)tasks.Items.Add(Outlook.OlItemType.olTaskItem);
            task.Subject = "Draft the plan";
            task.DueDate = DateTime.Today;
            task.Categories = "Work, Home";
            // The user property takes its name from the MapiNamedPropertyAttribute on the
            // PROJECTID field, which lets a MAPI query on that field find it.
            task.UserProperties.Add(((MapiNamedPropertyAttribute)MapiFields.Field_QuadeLin_PROJECTID.Attributes[typeof(MapiNamedPropertyAttribute)]).Name,
                Outlook.OlUserPropertyType.olText, true, 1).Value = "P1";
            task.Save();

            using (MapiSession session = MapiSession.MapiLogonEx("@SHARED", null, LogonFlags.None))
            using (MsgStore store = session.OpenDefaultMsgStore(OpenMsgStoreFlags.BestAccess))
            using (MapiFolder folder = (MapiFolder)store.OpenEntry(store.GetFolderId("@TASKS"), AccessFlags.BestAccess))
            using (MapiTable table = folder.GetContentsTable())
            {
                // The categories string "Work, Home" is matched as a multi-valued field containing
                // "Home". The due date of DateTime.Today matches LocalTodayWithUTCKind().
                RowCollection rows = Query(table, new SqlSelect(MapiFields.Field_PR_ENTRYID, MapiFields.Field_PR_SUBJECT),
                    string.Format("{0} = {{0}} AND {1} = 'Home' AND {2} = LocalTodayWithUTCKind()",
                        MapiFields.Field_FranklinCovey_PROJECTID, MapiFields.Field_Categories, MapiFields.Field_Task_DateDue), "P1");
                Assert.Equal("Draft the plan", rows[0][MapiFields.Field_PR_SUBJECT]);

                using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)store.OpenEntry((byte[])rows[0][MapiFields.Field_PR_ENTRYID], AccessFlags.Modify))
                {
                    Row row = new Row();
                    row[MapiFields.Field_QuadeLin_A1] = "B3";
                    // Writes A1 through MAPI. The object model then reads the change by the name
                    // "A1" after fetching the item again with GetItemFromID.
                    message.UpdateProps(row);
                }
                Outlook.TaskItem read = (Outlook.TaskItem)outlook.GetItemFromID(task.EntryID, tasks.StoreID);
                Assert.Equal("B3", read.UserProperties["A1"].Value);
            }
        }

        [Fact]
        public void FoldersAttachmentsAndTheStatusTableAreFoundByQuery()
        {
            using (MapiSession session = MapiSession.MapiLogonEx("@SHARED", null, LogonFlags.None))
            using (MsgStore store = session.OpenDefaultMsgStore(OpenMsgStoreFlags.BestAccess))
            {
                // The folder is created through MapiStore.Store itself under the IPM subtree, with
                // class IPF.Task, and the MAPI session then finds it by query.
                MapiStore.Store.Open(m_directory).GetDefaultFolder(DefaultFolder.IpmSubtree).CreateFolder("QuadeLin", "IPF.Task", false);
                byte[] quadeLinId;
                using (MapiFolder subtree = (MapiFolder)store.OpenEntry(store.GetFolderId("@IPM_SUBTREE"), AccessFlags.BestAccess))
                using (MapiTable folders = subtree.GetHierarchyTable(false))
                {
                    RowCollection rows = Query(folders, new SqlSelect(MapiFields.Field_PR_ENTRYID),
                        string.Format("{0}='QuadeLin'", MapiFields.Field_PR_DISPLAY_NAME));
                    Assert.Equal(1, rows.Count);
                    quadeLinId = (byte[])rows[0][MapiFields.Field_PR_ENTRYID];
                }
                // Looking up a child by name under the subtree's id finds the same folder from the
                // lower-case "quadelin", so that lookup ignores case.
                Assert.Equal(quadeLinId, store.GetFolderId(store.GetFolderId("@IPM_SUBTREE"), "quadelin"));

                using (MapiFolder folder = (MapiFolder)store.OpenEntry(quadeLinId, AccessFlags.BestAccess))
                using (Garviria.Mapi.Message message = folder.CreateMessage())
                {
                    using (Garviria.Mapi.Attachment attachment = message.CreateAttachment())
                    {
                        Row row = new Row();
                        row[MapiFields.Field_PR_DISPLAY_NAME] = "page1.png";
                        // An empty TempBlob becomes the attachment data and reads back below with
                        // Length 0.
                        row[MapiFields.Field_PR_ATTACH_DATA_BIN] = new TempBlob();
                        attachment.UpdateProps(row, SaveChangesFlags.ForceSave);
                    }
                    // The message is saved after the attachment's own save and before its
                    // attachment table is queried.
                    message.SaveChanges(SaveChangesFlags.ForceSave);
                    using (MapiTable attachments = message.GetAttachmentTable())
                    {
                        RowCollection rows = Query(attachments, new SqlSelect(MapiFields.Field_PR_ATTACH_NUM),
                            string.Format("{0} = '{1}'", MapiFields.Field_PR_DISPLAY_NAME, "page1.png"));
                        // The PR_ATTACH_NUM read from the table is the number that OpenAttachment
                        // takes.
                        using (Garviria.Mapi.Attachment attachment = message.OpenAttachment((int)rows[0][MapiFields.Field_PR_ATTACH_NUM], AccessFlags.BestAccess))
                        {
                            Blob data = (Blob)attachment.GetProps(new ColumnMap(true, MapiFields.Field_PR_ATTACH_DATA_BIN))[MapiFields.Field_PR_ATTACH_DATA_BIN];
                            Assert.Equal(0L, data.Length);
                        }
                    }
                }

                using (MapiTable status = session.GetStatusTable())
                {
                    // The first status row with resource type 39 carries the default profile's
                    // name as its display name.
                    RowCollection rows = Query(status, new SqlSelect(MapiFields.Field_PR_DISPLAY_NAME),
                        string.Format("{0}='39'", MapiFields.Field_PR_RESOURCE_TYPE));
                    Assert.Equal(Profiles.DefaultProfile, rows[0][MapiFields.Field_PR_DISPLAY_NAME]);
                }
            }
        }
    }
}
