/*
 * Saves and removes data files in a way that survives interruption. NewFile writes to name.new,
 * and its Commit calls Update: under a per-session named mutex, Update creates a name.swap marker,
 * deletes the old file, moves the new one in with retries, and then deletes the marker.
 * OpenForRead, holding the same mutex, completes such an interrupted swap before opening. Deletes
 * go through the shell; a failed one is recorded in a write-through list file that a background
 * thread retries every second. Initialize must run before any failed Remove, and PendingDeleteList
 * feeds its own list into Remove.
 */
using System;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using System.Collections;
using System.Threading;

namespace Garviria.OnCourse
{
    /// <summary>
    /// Represents a new file we're about to commit
    /// </summary>
    public class NewFile : FileStream
    {
        /// <summary>
        /// Final name of the data; the stream itself writes to fNewFilename, which is the same name
        /// plus .new.
        /// </summary>
        string fBaseFilename;
        string fNewFilename;
        /// <summary>
        /// Set after the first successful swap, so later Commit calls only close the stream.
        /// </summary>
        bool fDone;

        /// <summary>
        /// Create a new file that will be committed later.
        /// </summary>
        internal NewFile(string filename)
            : base(filename + ".new", FileMode.Create, FileAccess.Write, FileShare.None)
        {
            // FileShare.None keeps other openers out of the .new file until Commit closes it, and
            // FileMode.Create truncates a stale .new left by an earlier run.
            this.fNewFilename = filename + ".new";
            this.fBaseFilename = filename;
        }

        /// <summary>
        /// Commit the file to be saved.
        /// </summary>
        public void Commit()
        {
            // Closing first flushes the data and releases the .new file so File.Move can take it.
            this.Close();
            if (!fDone)
            {
                // Carries the current file's attributes over to the replacement; a first save gets
                // Normal.
                FileAttributes attributes = File.Exists(fBaseFilename) ? new FileInfo(fBaseFilename).Attributes : FileAttributes.Normal;
                // If Update throws, fDone stays false and a later Commit tries the swap again.
                DataFile.Update(fBaseFilename, fNewFilename, attributes);
                fDone = true;
            }
        }
    }

    /// <summary>
    /// IO support for Garviria store files
    /// </summary>
    public static class DataFile
    {
        /// <summary>
        /// Extension used to signal that it's okay to remove a file.
        /// </summary>
        public const string SendOKExtension = ".send";

        /// <summary>
        /// Extension used to signal that a file has been swapped
        /// </summary>
        private const string SwapOKExtension = ".swap";

        /// <summary>
        /// The size of buffer to use when copying data.
        /// </summary>
        internal const int BufferBytes = 4096;

        /// <summary>
        /// Name of the file holding the list of orphaned files.
        /// </summary>
        private const string OrphanedFileListFile = "PendingDeletes.csv";

        #region Shell file operation codes

        /// <summary>
        /// Operation codes and flag bits for the shell's SHFileOperation; flags are OR-ed into a
        /// 16-bit field, which is why the results are cast back to ushort.
        /// </summary>
        private const uint FO_MOVE = 1;
        private const uint FO_COPY = 2;
        private const uint FO_DELETE = 3;

        private const ushort FOF_SILENT = 0x0004;
        private const ushort FOF_RENAMEONCOLLISION = 0x0008;
        private const ushort FOF_NOCONFIRMATION = 0x0010;
        private const ushort FOF_ALLOWUNDO = 0x0040;
        private const ushort FOF_NOCONFIRMMKDIR = 0x0200;
        private const ushort FOF_NOERRORUI = 0x0400;

        #endregion

        /// <summary>
        /// Get the file locking mutex.
        /// </summary>
        private static Mutex FileAccessMutex(string filename)
        {
            //  Normalize path-esque things to not have slashes which are not valid 
            //  in the name.
            filename = filename.Replace(':', '_');
            // Colons and both separator characters become underscores, so the whole path is one
            // object name: C:\Data\a.csv becomes C__Data_a.csv. Every caller using that path in
            // the same session opens the same mutex. It is created unowned, so callers must
            // WaitOne and later ReleaseMutex.
            filename = filename.Replace(Path.DirectorySeparatorChar, '_');
            filename = filename.Replace(Path.AltDirectorySeparatorChar, '_');

            //  By using "Local\" we get a per-session mutex; we're not looking to 
            //  synchronize between users on the system - we have a mutex only 
            //  those instances of OnCourse that have the same user have.
            string mutexName = "Local\\FileSwapMutex+" + Path.GetDirectoryName(filename) + Path.GetFileName(filename);

            //  Cannot be longer than "260".
            if (!(mutexName.Length < 260))
            {
                // Names of 260 characters or more are cut to exactly 260.
                mutexName = mutexName.Substring(0, 260);
            }

            //  Lock!
            return new Mutex(false, mutexName);
        }

        #region Swap on disk

        /// <summary>
        /// Check the filename to see if it's one of our special filenames that we use internally.
        /// </summary>
        static void ValidateFilename(string filename)
        {
            // Rejects names ending in .swap or .send, the suffixes this class appends to build its
            // own marker and send names.
            if (filename.EndsWith(SwapOKExtension) || filename.EndsWith(SendOKExtension))
            {
                throw new ArgumentException(String.Format(CultureInfo.CurrentCulture,
                    "The specified filename ({0}) is not valid for Garviria data files.  " +
                    "The filename cannot end in .swap, or .send.  These extensions are " +
                    "reserved for internal use.", filename), "filename");
            }
        }
        #endregion

        #region File operations

        /// <summary>
        /// Move a file to the recycle bin
        /// </summary>
        public static bool RecycleFileOrFolder(string path)
        {
            // Defaults to showing the shell's error dialogs.
            return RecycleFileOrFolder(path, true);
        }

        /// <summary>
        /// Move a file to the recycle bin, with a dialog on failure.
        /// </summary>
        public static bool RecycleFileOrFolder(string path, bool showErrorUI)
        {
            Win32.SHFILEOPSTRUCT op = new Win32.SHFILEOPSTRUCT();
            op.wFunc = FO_DELETE;
            // pFrom is a double-null-terminated list, so the appended '\0' supplies the second
            // terminator after the string's own.
            op.pFrom = path + '\0';
            // FOF_ALLOWUNDO sends the item to the Recycle Bin; FOF_NOCONFIRMATION skips the
            // shell's confirmation prompt.
            op.fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION;
            if (!showErrorUI)
            {
                op.fFlags = (ushort)(op.fFlags | FOF_NOERRORUI);
            }

            // Zero means success; any other return code becomes false with no further detail.
            return Win32.SHFileOperation(ref op) == 0;
        }

        /// <summary>
        /// Delete a file or folder, with error reporting UI
        /// </summary>
        public static bool PurgeFileOrFolder(string path)
        {
            // Defaults to showing error dialogs, and the three-argument overload then defaults to
            // showing progress.
            return PurgeFileOrFolder(path, true);
        }

        /// <summary>
        /// Provide an error UI for removing a file or folder.
        /// </summary>
        public static bool PurgeFileOrFolder(string path, bool showErrorUI)
        {
            return PurgeFileOrFolder(path, showErrorUI, false);
        }

        /// <summary>
        /// Provide an error UI for removing a file or folder.
        /// </summary>
        public static bool PurgeFileOrFolder(string path, bool showErrorUI, bool silent)
        {
            Win32.SHFILEOPSTRUCT op = new Win32.SHFILEOPSTRUCT();
            op.wFunc = FO_DELETE;
            op.pFrom = path + '\0';
            // Unlike RecycleFileOrFolder there is no FOF_ALLOWUNDO, so the item is deleted
            // outright.
            op.fFlags = FOF_NOCONFIRMATION;
            if (!showErrorUI)
            {
                op.fFlags = (ushort)(op.fFlags | FOF_NOERRORUI);
            }
            if (silent)
            {
                // FOF_SILENT hides the progress dialog and FOF_NOERRORUI hides error dialogs; each
                // can be chosen on its own.
                op.fFlags = (ushort)(op.fFlags | FOF_SILENT);
            }

            return Win32.SHFileOperation(ref op) == 0;
        }

        /// <summary>
        /// Copy a file or folder on disk.
        /// </summary>
        public static bool CopyFileOrFolder(string path, string newPath)
        {
            // Defaults to renaming on collision and showing confirmation prompts.
            return CopyFileOrFolder(path, newPath, true);
        }

        /// <summary>
        /// Copy a file or folder from one location to another, with optional error
        /// renaming.
        /// </summary>
        public static bool CopyFileOrFolder(string path, string newPath, bool renameOnCollision)
        {
            return CopyFileOrFolder(path, newPath, renameOnCollision, true);
        }

        /// <summary>
        /// Copy a file or folder from one location to another, with optional error
        /// renaming.  The optional parameter allows for the confirmation UI to be hidden.  
        /// </summary>
        public static bool CopyFileOrFolder(string path, string newPath, bool renameOnCollision, bool showConfirmationUI)
        {
            Win32.SHFILEOPSTRUCT op = new Win32.SHFILEOPSTRUCT();
            op.wFunc = FO_COPY;
            op.pFrom = path + '\0';
            op.pTo = newPath + '\0';
            // FOF_NOCONFIRMMKDIR creates missing destination folders without asking;
            // FOF_RENAMEONCOLLISION makes the shell pick a new name instead of overwriting an
            // existing target.
            op.fFlags = FOF_NOCONFIRMMKDIR;
            if (renameOnCollision) op.fFlags = (ushort)(op.fFlags | FOF_RENAMEONCOLLISION);
            if (!showConfirmationUI) op.fFlags = (ushort)(op.fFlags | FOF_NOCONFIRMATION);

            return Win32.SHFileOperation(ref op) == 0;
        }

        /// <summary>
        /// Move a file or folder on disk.
        /// </summary>
        public static bool MoveFileOrFolder(string path, string newPath)
        {
            return MoveFileOrFolder(path, newPath, true);
        }

        /// <summary>
        /// Move a file or folder from one location to another, with optional error
        /// renaming.
        /// </summary>
        public static bool MoveFileOrFolder(string path, string newPath, bool renameOnCollision)
        {
            // Unlike the copy overloads, moves default to asking for confirmation, because
            // noConfirmation is false.
            return MoveFileOrFolder(path, newPath, renameOnCollision, false);
        }

        /// <summary>
        /// Move a file or folder from one location to another, with optional error
        /// renaming.
        /// </summary>
        public static bool MoveFileOrFolder(string path, string newPath, 
            bool renameOnCollision, bool noConfirmation)
        {
            Win32.SHFILEOPSTRUCT op = new Win32.SHFILEOPSTRUCT();
            op.wFunc = FO_MOVE;
            op.pFrom = path + '\0';
            op.pTo = newPath + '\0';
            // Destination folders are always created without asking; renaming on collision is
            // optional.
            if (renameOnCollision)
                op.fFlags = FOF_NOCONFIRMMKDIR | FOF_RENAMEONCOLLISION;
            else
                op.fFlags = FOF_NOCONFIRMMKDIR;
            if (noConfirmation)
                op.fFlags = (ushort)(op.fFlags | FOF_NOCONFIRMATION);

            return Win32.SHFileOperation(ref op) == 0;
        }

        #endregion

        #region Update

        /// <summary>
        /// Copy a file atomically, preserving the destination's attributes.
        /// </summary>
        public static void Update(string destination, string source)
        {
            //  Make sure the txt file name is valid for us to swap with
            ValidateFilename(destination);
            Debug.Assert(File.Exists(source));
            // Attributes come from the source file as it is now, or Normal when it is absent.
            FileAttributes attributes = File.Exists(source) ? new FileInfo(source).Attributes : FileAttributes.Normal;
            Update(destination, source, attributes);
        }

        /// <summary>
        /// Copy a file atomically, applying the specified attributes.
        /// </summary>
        public static void Update(string destination, string source,
            FileAttributes attributes)
        {
            //  Make sure the txt file name is valid for us to swap with
            ValidateFilename(destination);
            // Debug.Assert checks only in debug builds, so release builds continue with a missing
            // source.
            Debug.Assert(File.Exists(source));

            //  Guard deferrable access to the file.
            using (Mutex fileAccess = FileAccessMutex(destination))
            {
                //  Now I am not going to leave a potentially broken file on disk!
                fileAccess.WaitOne();

                // The .swap marker exists from before the old file is deleted until after the new
                // one is in place, so a reader that finds both .swap and .new knows a swap was
                // interrupted.
                try
                {
                    // swap files on disk
                    using (new FileStream(destination + SwapOKExtension, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // Repeats until the move succeeds, waiting 100 ms after each failed delete
                        // or move.
                        while (true)
                        {
                            try
                            {
                                // File.Delete does nothing when the destination is already gone,
                                // so after a failed move the next pass goes straight to moving
                                // again.
                                File.Delete(destination);
                            }
                            catch (IOException)
                            {
                                // An IOException means the old file is still open elsewhere. Any
                                // other exception leaves the loop and leaves the .swap marker on
                                // disk, and the finally block releases the mutex.
                                System.Threading.Thread.Sleep(100);
                                continue;
                            }

                            // move new file to original file
                            try
                            {
                                // File.Move fails when the destination exists, which is why each
                                // pass deletes it first.
                                File.Move(source, destination);
                                // Attribute failures are ignored because the data is already in
                                // place.
                                try
                                {
                                    //  Apply the requested attributes
                                    File.SetAttributes(destination, attributes);
                                }
                                catch
                                {
                                }
                                break;
                            }
                            catch (IOException error)
                            {
                                Debug.WriteLine(error);
                                Thread.Sleep(100);
                            }
                        }
                    }

                    // The marker is deleted only after the using block has closed the stream that
                    // held it.
                    File.Delete(destination + SwapOKExtension);
                }
                finally
                {
                    //  All done committing, you can access the file again.
                    fileAccess.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Perform some operation on every file in this folder.
        /// Subfolders are processed recursively.
        /// </summary>
        public static void ApplyOperation(string directory, FileDelegate operation)
        {
            // A missing folder is skipped without error. Each folder's files are handled before
            // its subfolders, depth first, and both listings are arrays taken up front, so an
            // operation that deletes files does not disturb the loops.
            if (Directory.Exists(directory))
            {
                string[] children = Directory.GetFiles(directory);
                foreach (string file in children)
                {
                    operation(file);
                }

                children = Directory.GetDirectories(directory);
                foreach (string subFolder in children)
                {
                    ApplyOperation(subFolder, operation);
                }
            }

            return;
        }

        /// <summary>
        /// A delgate to apply some operation to a file
        /// </summary>
        public delegate void FileDelegate(string file);
        #endregion

        #region Data file access

        /// <summary>
        /// Open a Garviria data file with retry to access the file through a
        /// network hiccup.
        /// 
        /// This wraps File.Open(...) below.
        /// 
        /// This also assumes that you can't possibly open a file for write when
        /// someone else has it open for read.
        /// </summary>
        public static Stream OpenWithRetry(string filename, FileMode mode, FileAccess access, FileShare share, int secondsToRetry)
        {
            //  Make sure the folder exists
            string folder = Path.GetDirectoryName(filename);
            if (!Directory.Exists(folder))
            {
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch
                {
                    //  Something happened, but now we're going to have an exception in the open below
                    //  with maybe a better message.
                }
            }

            //  Try for the given number of seconds to open the file
            int maxTries = secondsToRetry * 10;

            // Attempts run every 100 ms. secondsToRetry 5 gives maxTries 50, so up to 51 opens
            // over about five seconds; a value of 0 allows one attempt.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    return File.Open(filename, mode, access, share);
                }
                catch (Exception ex)
                {
                    // Every failure is traced, including the final one that is rethrown.
                    Trace.WriteLine(ex.ToString(), "OpenWithRetry");

                    //  Retry if we had an I/O error and haven't timed out
                    if (tries < maxTries && (ex is IOException || ex is UnauthorizedAccessException))
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    else
                    {
                        // Other exception types, or running out of attempts, rethrow the original
                        // exception with its stack trace.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Open a Garviria data file.
        /// </summary>
        public static Stream OpenForRead(string filename)
        {
            //  Make sure the txt file name is valid for us to swap with
            ValidateFilename(filename);

            //  Make sure something else is not changing the file
            //  that we're looking for while we're doing this.

            using (Mutex fileAccess = FileAccessMutex(filename))
            {
                // Takes the same per-file mutex as Update, so a read never opens the file in the
                // middle of a swap.
                fileAccess.WaitOne();
                try
                {
                    //  If we're within a transaction, swap files on
                    //  disk and handle that here.
                    if (File.Exists(filename + SwapOKExtension) && File.Exists(filename + ".new"))
                    {
                        // Completes an interrupted commit by moving .new into place. Update opens
                        // the same named mutex again; ownership belongs to the thread, so the
                        // nested WaitOne returns at once and its ReleaseMutex leaves this call's
                        // hold in place.
                        Update(filename, filename + ".new");
                    }

                    //  Nothing to open if the file isn't there.
                    if (File.Exists(filename) == false)
                    {
                        // A missing file gives null rather than an exception, so callers must
                        // check for it.
                        return null;
                    }

                    //  Open it with 5 seconds worth of retries.
                    for (int tries = 0; ; tries++)
                    {
                        try
                        {
                            // FileShare.Read admits other readers but keeps writers out while the
                            // stream is open.
                            return new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                        }
                        catch (IOException error)
                        {
                            //  Wait and retry - time out if we've retried 50 times.
                            Trace.WriteLine(error.ToString());
                            Thread.Sleep(100);

                            // The check follows the sleep, so 51 attempts and about 5.1 seconds
                            // pass before the error is rethrown, with the mutex held throughout.
                            if (tries >= 50)
                            {
                                throw;
                            }
                        }
                    }
                }
                finally
                {
                    //  Release our mutex so people are allowed access again.
                    fileAccess.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Open a file for atomic replacement
        /// </summary>
        public static NewFile OpenForUpdate(string filename)
        {
            //  Make sure the txt file name is valid for us to swap with
            ValidateFilename(filename);

            //  Handle even when folder is delted
            string folder = Path.GetDirectoryName(filename);
            if (!Directory.Exists(folder))
            {
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch
                {
                    //  Something happened, but now we're going to have an exception 
                    //  in the open below with maybe a better message.
                }
            }  

            // Creates or truncates name.new at once; the real file is untouched until
            // NewFile.Commit.
            return new NewFile(filename);            
        }

        /// <summary>
        /// Represents a file on a local disk that is to be sent to the
        /// web service.
        /// </summary>
        public class SendFile : FileStream
        {
            /// <summary>
            /// The .send name this stream reads, which Finished deletes.
            /// </summary>
            private string fFilename;
            private bool fDone;

            /// <summary>
            /// Create a new file on disk we're supposed to send to the web
            /// service later.
            /// </summary>
            internal SendFile(string filename)
                : base(filename, FileMode.Open, FileAccess.Read, FileShare.Read)
            {
                fFilename = filename;
            }

            /// <summary>
            /// Remove this file since it's already been sent to the web portal.
            /// </summary>
            public void Finished()
            {
                // Closing releases the read handle so the file can be deleted, and fDone prevents
                // a second delete.
                this.Close();
                if (!fDone)
                {
                    File.Delete(fFilename);
                    fDone = true;
                }
            }
        }

        /// <summary>
        /// Schedule a file on disk to be sent.
        /// </summary>
        public static SendFile OpenForSend(string filename)
        {
            //  Make sure the txt file name is valid for us to swap with
            ValidateFilename(filename);

            //  Move it to the new "send it to the web service" name
            //  so that we'll always see it for later.
            try
            {
                // Renaming to .send marks the file as queued. An IOException, for example when a
                // .send from an earlier call already exists, is ignored, and whatever .send file
                // exists is opened.
                File.Move(filename, filename + SendOKExtension);
            }
            catch(IOException)
            {
                //  Assume it's okay.
            }

            return new SendFile(filename + SendOKExtension);
        }

        /// <summary>
        /// Update a file atomically.  This could result in a recently
        /// saved file disappearing, so be careful.
        /// </summary>
        public static void Update(string filename, Stream newData)
        {
            ValidateFilename(filename);

            // If copying throws, Commit never runs and disposing the NewFile leaves only the .new
            // file behind; the real file is unchanged.
            using (NewFile file = OpenForUpdate(filename))
            {
                // Copies from the stream's current position to its end.
                DataFile.CopyStream(newData, file);

                file.Commit();
            }
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Copy data between streams until we hit the end of the source.
        /// </summary>
        internal static void CopyStream(Stream source, Stream destination)
        {
            // Int64.MaxValue means copy until Read returns 0.
            CopyStream(source, destination, Int64.MaxValue);
        }

        /// <summary>
        /// Copy a certain number of bytes between streams.
        /// </summary>
        internal static void CopyStream(Stream source, Stream destination, long bytes)
        {
            byte[] buffer = new byte[DataFile.BufferBytes];
            while (bytes > 0)
            {
                // Asks for at most 4096 bytes, or fewer when less remains: copying 5000 bytes asks
                // for 4096 and then 904.
                int readBytes = (int)Math.Min(bytes, DataFile.BufferBytes);

                int count = source.Read(buffer, 0, readBytes);
                // A zero-byte read means end of stream, so fewer than the requested bytes can be
                // copied without error.
                if (count == 0)
                {
                    break;
                }
                destination.Write(buffer, 0, count);

                bytes -= count;
            }
        }
        #endregion

        #region Locked File Support

        #region Fields

        /// <summary>
        /// Used to synchronize access to the orphaned file list.
        /// </summary>
        static object sRemovalMonitor = new object();

        /// <summary>
        /// Where we keep the list of orphaned files.
        /// </summary>
        static string OrphanedFileListFolder =
            Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Garviria\OnCourse");

        /// <summary>
        /// Keep track of our orphaned files - files that we tried to remove before, but couldn't.
        /// Ideally this starts out empty.
        /// </summary>
        static WriteThroughListFile sOrphanedFileList = null;

        /// <summary>
        /// The thread removing orphaned files, if one is running.
        /// </summary>
        static Thread sRemovalThread;
        #endregion

        #region Orphaned file delete list

        /// <summary>
        /// Open the list of files that we need to delete, but don't know for sure that
        /// we're actually allowed to.
        /// </summary>
        static WriteThroughListFile OpenOrphanedFileList()
        {
            // Path.Combine returns its second argument when that argument is rooted, so an
            // absolute folder set by Initialize is used as it is.
            string orphanFolder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), OrphanedFileListFolder);

            //  Make sure the folder exists
            if (Directory.Exists(orphanFolder) == false)
            {
                Directory.CreateDirectory(orphanFolder);
            }

            string orphanFile = Path.Combine(orphanFolder, OrphanedFileListFile);
            // Loading drops entries whose paths no longer exist.
            WriteThroughListFile file = new WriteThroughListFile(orphanFile);

            if (file.IsEmpty == false)
            {
                // Entries left from an earlier session start the removal thread at once.
                StartRemovalThread();
            }

            return file;
        }

        /// <summary>
        /// Remove files pending being removed in the removal thread
        /// </summary>
        static void RemovalThread()
        {
            string orphan;
            while (true)
            {
                // Holds the monitor for a whole pass, so AddRemoveEntry waits until the pass
                // finishes; the one-second sleep happens outside the lock.
                lock (sRemovalMonitor)
                {
                    // Successes are collected and removed after the loop, because changing the
                    // hashtable while enumerating it would invalidate the enumerator.
                    ArrayList removed = new ArrayList();

                    //  If there are any orphaned files, try to purge them.
                    foreach (DictionaryEntry entry in sOrphanedFileList)
                    {
                        //  Destroy since we can
                        try
                        {
                            orphan = (string)entry.Value;
                            // Runs silently with no error dialogs. _Remove throws IOException when
                            // the shell delete fails, and a path that is already gone counts as
                            // removed.
                            _Remove(orphan, false, true);
                            removed.Add(orphan);
                        }
                        catch (IOException)
                        {
                            //  It's still locked -- carry on.
                        }
                    }

                    //  Remove purged items from the list
                    if (removed.Count > 0)
                    {
                        sOrphanedFileList.Remove(removed);
                    }

                    //  Thread sticks around while it has work to do.
                    if (sOrphanedFileList.IsEmpty)
                    {
                        // Cleared inside the lock, so AddRemoveEntry either sees a running thread
                        // that will pick up its entry or sees null and starts a new one.
                        sRemovalThread = null;
                        break;
                    }
                }

                //  Do removals at most 1hz
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Initialize file deletion - done at startup time.
        /// </summary>
        public static void Initialize(string dataFolder)
        {
            // Must run before a failed Remove queues anything, because AddRemoveEntry adds
            // directly to sOrphanedFileList.
            OrphanedFileListFolder = dataFolder;
            // The list file is held with FileShare.None, so only one process at a time can open
            // the list in a given folder.
            // Holding the monitor keeps a removal thread started while opening from reading the
            // list before it is assigned.
            lock (sRemovalMonitor)
            {
                sOrphanedFileList = OpenOrphanedFileList();
            }
        }

        /// <summary>
        /// Startup the removal thread
        /// </summary>
        static void StartRemovalThread()
        {
            sRemovalThread = new Thread(new ThreadStart(RemovalThread));

            // A background thread never keeps the process alive; lowest priority suits work that
            // only retries deletes.
            sRemovalThread.IsBackground = true;
            sRemovalThread.Priority = ThreadPriority.Lowest;
            sRemovalThread.Name = "Locked File Remover";
            sRemovalThread.Start();
        }

        /// <summary>
        /// Schedule this file for deletion later.
        /// </summary>
        static void AddRemoveEntry(string entry)
        {
            //  Append to end of list to get it purged later
            lock (sRemovalMonitor)
            {
                // Add ignores duplicates, so a path that is already queued is not written twice.
                sOrphanedFileList.Add(entry);

                //  Make sure someone's removing those locked files for us.
                if (sRemovalThread == null)
                {
                    StartRemovalThread();
                }
            }
        }
        #endregion

        #region Locked file handling

        /// <summary>
        /// Internal helper to remove a file
        /// </summary>
        static void _Remove(string fileOrFolder, bool showErrorUI, bool silent)
        {
            bool result = true;
            // A path that is neither a file nor a folder counts as removed, so removing twice does
            // not throw.
            if (Directory.Exists(fileOrFolder) || File.Exists(fileOrFolder))
            {
                result = PurgeFileOrFolder(fileOrFolder, showErrorUI, silent);
            }

            if (!result)
            {
                // A bare IOException only signals failure; callers catch it to queue the entry or
                // keep it queued.
                throw new IOException();
            }
        }

        /// <summary>
        /// Remove a file or folder.
        /// </summary>
        public static void Remove(string fileOrFolder)
        {
            // Defaults to showing error dialogs, with progress shown.
            Remove(fileOrFolder, true);
        }

        /// <summary>
        /// Remove a file or folder, with error reporting UI.
        /// </summary>
        public static void Remove(string fileOrFolder, bool showErrorUI)
        {
            Remove(fileOrFolder, showErrorUI, false);
        }

        /// <summary>
        /// Remove a file or folder, with error reporting UI, or silently.
        /// </summary>
        public static void Remove(string fileOrFolder, bool showErrorUI, bool silent)
        {
            try
            {
                // Never passes an IOException on to the caller; a failed delete is queued for the
                // background thread instead.
                _Remove(fileOrFolder, showErrorUI, silent);
            }
            catch (IOException)
            {
                //  Cannot destroy right now, so schedule it.
                AddRemoveEntry(fileOrFolder);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// List of files and folders that must be deleted, but cannot right now (probably file locking).
        /// Write-through implementation: The file is always the truth.
        /// </summary>
        private class WriteThroughListFile : IEnumerable, IDisposable
        {
            #region Fields

            /// <summary>
            /// Held open with FileShare.None for the whole life of the list.
            /// </summary>
            FileStream fFile;

            /// <summary>
            /// Maps each path to itself. The keys give duplicate checks, and the values are what
            /// RemovalThread reads and Rewrite writes. Hashtable order is not insertion order, so a
            /// rewritten file may list entries in a different order.
            /// </summary>
            Hashtable fHash = new Hashtable();
            #endregion

            #region Interface

            public WriteThroughListFile(string listFile)
            {
                fFile = new FileStream(listFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

                // load the file
                StreamReader reader = new StreamReader(fFile);
                // The reader is never disposed, because disposing it would also close fFile.
                string currentLine = reader.ReadLine();
                while (currentLine != null)
                {
                    // Keeps only lines naming paths that still exist, once each.
                    if ((File.Exists(currentLine) || Directory.Exists(currentLine)) && !fHash.Contains(currentLine))
                    {
                        fHash.Add(currentLine, currentLine);
                    }
                    //  Carry on ...
                    currentLine = reader.ReadLine();
                }
            }

            /// <summary>
            /// Add a line to the end of the file.  Failing to delete a file
            /// is likely cause of failure
            /// </summary>
            public void Add(string entry)
            {
                // Entries already present change nothing. New ones go into the hash and are
                // appended and flushed at once, so a crash does not lose them.
                if (!fHash.Contains(entry))
                {
                    fHash.Add(entry, entry);

                    //  Move to end of file
                    fFile.Seek(0, SeekOrigin.End);

                    //  Append new entry
                    StreamWriter writer = new StreamWriter(fFile);
                    writer.WriteLine(entry);
                    writer.Flush();
                    fFile.Flush();
                }
            }

            /// <summary>
            /// Add a list of lines to the end of the file.
            /// </summary>
            public void Add(IEnumerable enumerable)
            {
                //  Move to end of file
                fFile.Seek(0, SeekOrigin.End);

                //  Append new entry
                StreamWriter writer = new StreamWriter(fFile);
                // Only new entries are written, followed by one flush for the whole batch.
                foreach (string entry in enumerable)
                {
                    if (!fHash.Contains(entry))
                    {
                        fHash.Add(entry, entry);
                        writer.WriteLine(entry);
                    }
                }

                writer.Flush();
                fFile.Flush();
            }

            /// <summary>
            /// Rewrite the on-disk list to the current contents of the hash.
            /// We know the current contents of the hash are the truth.
            /// </summary>
            void Rewrite()
            {
                //  Kill all file data
                fFile.SetLength(0);

                //  Move to file beginning
                fFile.Seek(0, SeekOrigin.Begin);

                //  Now write hash values.
                StreamWriter writer = new StreamWriter(fFile);
                // Truncates the file and then writes every hash value; the callers flush fFile
                // afterwards.
                foreach (DictionaryEntry entry in fHash)
                {
                    writer.WriteLine((string)entry.Value);
                }

                writer.Flush();
            }

            /// <summary>
            /// Remove a line
            /// </summary>
            public void Remove(string entryToRemove)
            {
                // Removing an absent entry changes nothing in the hash, but the file is rewritten
                // anyway.
                fHash.Remove(entryToRemove);

                //  Update our output file so we're correct all the time:
                //  the file is always the truth
                Rewrite();
                fFile.Flush();
            }

            /// <summary>
            /// Remove a list of lines
            /// </summary>
            public void Remove(IEnumerable enumerable)
            {
                foreach (string entry in enumerable)
                {
                    fHash.Remove(entry);
                }

                //  Update our output file so we're correct all the time:
                //  the file is always the truth
                Rewrite();
                fFile.Flush();
            }

            /// <summary>
            /// Determine if we have any entries in our list that
            /// we need to purge eventually.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return fHash.Count == 0;
                }
            }

            #endregion

            #region IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator()
            {
                // Yields DictionaryEntry items, which is why RemovalThread casts entry.Value.
                return fHash.GetEnumerator();
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                if (fFile != null)
                {
                    fFile.Dispose();
                }
            }

            #endregion
        }
    }

    /// <summary>
    /// Represents a queue of files to be deleted later.
    /// </summary>
    public class PendingDeleteList : IDisposable
    {
        #region Constructor

        /// <summary>
        /// Set up the list of files to remove when the process is killed.
        /// </summary>
        public PendingDeleteList(string listFilePath)
        {
            // The list file is opened exclusively and positioned at its end, so new marks follow
            // the entries from earlier runs.
            this.fListFilePath = listFilePath;
            this.fListFile = new FileStream(listFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

            //  Move to end of list to append to end of list later
            this.fListFile.Seek(0, SeekOrigin.End);
            this.fWriter = new StreamWriter(fListFile);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Put a file or folder on the list
        /// </summary>
        public void MarkForDelete(string fileOrFolder)
        {
            // Buffered by the writer; the entry reaches the file only after Flush.
            this.fWriter.WriteLine(fileOrFolder);
        }

        /// <summary>
        /// Flush it to disk
        /// </summary>
        public void Flush()
        {
            // Both steps are needed: the writer's buffer goes into the FileStream, then the
            // FileStream's buffer goes to the operating system.
            this.fWriter.Flush();
            this.fListFile.Flush();
        }

        /// <summary>
        /// Delete all our files/folders on startup
        /// </summary>
        public void BeginDeletion()
        {
            // Runs once; after that the stream is null, so later calls do nothing.
            if (this.fListFile != null)
            {
                // Reading from the start covers entries written by earlier runs as well as this
                // one.
                this.fWriter.Flush();
                this.fListFile.Seek(0, SeekOrigin.Begin);

                //  Delete entries indicated in the temp file
                StreamReader reader = new StreamReader(this.fListFile);
                while (!reader.EndOfStream)
                {
                    string toDelete = reader.ReadLine();
                    // Each entry goes through DataFile.Remove, so one that is still locked moves
                    // to the shared orphan list rather than being dropped.
                    DataFile.Remove(toDelete);
                }

                this.fListFile.Close();
                // Deleting the list file means the next run starts with an empty list.
                File.Delete(this.fListFilePath);

                //  Make sure we don't try to do anything more with fListFile, since
                //  we've already freed it and it's unusable.
                this.fWriter = null;
                this.fListFile = null;
            }
        }
        #endregion

        #region Fields

        string fListFilePath;
        FileStream fListFile;
        StreamWriter fWriter;
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes only the FileStream, so marks must be flushed first to reach the file.
            if (this.fListFile != null)
            {
                this.fListFile.Dispose();
                this.fListFile = null;
            }
        }
        #endregion
    }
}
