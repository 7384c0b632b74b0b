/*
 * Reads a print spool stream image by image and builds a Document with one Page per EMF image. As
 * it goes, it gathers the fonts those images use into one sorted list. When a binder store stream
 * is given, each EMF is appended after a 64-byte zeroed header as a tagged, length-prefixed block,
 * and the page keeps only that block's offset and the image size. After the last page a tagged
 * font block is written and the header is patched to point at it. The file overloads do the same
 * into a newly created file and then save the Document after the fonts, so one file holds images,
 * fonts and document. Progress goes 25, then 25 to 100 by page, then 100, and the callback can
 * cancel at each step.
 */
using System;
using System.Collections;
using System.Drawing;

using System.IO;
using System.Text;
using Garviria.OnCourse;

namespace Garviria.OnCourse.Ink.Converters
{
    /// <summary>
    /// This class converts print jobs into document objects. It is designed
    /// to process
    /// the output of the spool component of the Scribble System.  Scribble prints
    /// documents as metafiles, we convert the metafiles to documents here.
    /// </summary>
    public sealed class PrintJob
    {
        /// <summary>
        /// Class is not designed to be initialized.
        /// </summary>
        private PrintJob()
        {
        }

        /// <summary>
        /// Converts a spool file into a document. Snapshot/Zip files should be unwrapped by client.
        /// The method is synchronous.
        /// </summary>
        /// <param name="stream">Input filestream containing document</param>
        /// <param name="progressCallback">Receives the progress in percent and may cancel; may be null.</param>
        /// <returns></returns>
        public static Document ImportScribble(Stream stream, ProgressCallback progressCallback)
        {
            // The print job name is read but dropped; callers who need it use the overload with
            // the out parameter.
            string printJobName;
            return ImportScribble(stream, progressCallback, out printJobName);
        }

        /// <summary>
        /// Converts a spool file into a document. Snapshot/Zip files should be unwrapped by client.
        /// The method is synchronous.
        /// </summary>
        /// <param name="stream">Input filestream containing document</param>
        /// <param name="progressCallback">Receives the progress in percent and may cancel; may be null.</param>
        /// <param name="printJobName">Title of print job</param>
        /// <returns></returns>
        public static Document ImportScribble(Stream stream, ProgressCallback progressCallback,
                                              out string printJobName)
        {
            // A null binder store makes every page keep its EmfImage in memory instead of an
            // offset into a stream.
            return ImportScribble(stream, null, progressCallback, out printJobName);
        }

        /// <summary>
        /// Converts a spool file into a document. Snapshot/Zip files should be unwrapped by client.
        /// The method is synchronous.
        /// </summary>
        /// <param name="stream">Input filestream containing document</param>
        /// <param name="binderStoreWriter">Where to store EMF Images instead of keeping them in memory.</param>
        /// <param name="progressCallback">Receives the progress in percent and may cancel; may be null.</param>
        /// <param name="printJobName">Title of print job</param>
        /// <returns></returns>
        public static Document ImportScribble(Stream stream, Stream binderStoreWriter,
                                              ProgressCallback progressCallback, out string printJobName)
        {
            Document document = new Document();
            // The job name is taken from the reader before any return, so the out parameter is set
            // even when the import is canceled.
            SpoolFileReader reader = new SpoolFileReader(stream); // This is the source of EMF data
            printJobName = reader.PrintJobName;

            // Update progress if requested, this lets the client show some progress
            // dialog.
            if (null != progressCallback)
            {
                // A true result from the callback means cancel; returning here leaves the binder
                // store untouched, since nothing has been written to it yet.
                if (progressCallback(25))
                {
                    // Canceled at 25%
                    return null;
                }
            }

            BinaryWriter su = null; // This is the writer.
            if (null != binderStoreWriter)
            {
                // Strings written through this writer, such as font names, are UTF-8 with a length
                // prefix.
                su = new BinaryWriter(binderStoreWriter, Encoding.UTF8);
                // We are going to write a header at the beginning, we will promise to always
                // output 64 bytes, we will use some of the bytes later
                for (int index = 0; 16 > index; index++)
                {
                    // Sixteen Int32 zeros make the 64-byte header; the final patch rewrites only
                    // 12 of those bytes (tag, version, font offset), so the rest stay zero, and
                    // when the store starts at position 0 the first image block starts at offset
                    // 64.
                    su.Write(0);
                }
                su.Flush();
            }

            // Font data referenced by the EMF images.
            SortedList imageData = new SortedList();

            // Read each Image in the spool file.
            byte[] data;
            // ReadEmf returns null when the spool has no more images, which ends the loop; a spool
            // with no images gives a document with no pages.
            while ((data = reader.ReadEmf()) != null)
            {
                // Collect the fonts specified in the EMF files, so that we might output as data if necessary.
                using (FontCollector collector = new FontCollector(data, imageData))
                {
                    // Collect adds the fonts used by this image into imageData, the list shared
                    // across the whole loop.
                    collector.Collect();
                }

                // Convert the EMF image into our format.
                EmfImage emfImage = new EmfImage(data, imageData);
                Page page = new Page(document, new Stationery());
                // Each image block is the tag, the byte count and the raw EMF bytes, so 8 bytes
                // plus the image; the offset is taken before the tag, so BinderId points at the
                // tag itself.
                if (null != binderStoreWriter)
                {
                    // Now I am going to cache the EMF files into the binder store
                    int position = (int) binderStoreWriter.Position;
                    su.Write((uint) 0xB9DA0211);
                    su.Write(data.Length);
                    su.Write(data, 0, data.Length);
                    su.Flush();

                    // Here is where I record the EMF file position in the binder store.
                    page.BinderId = position;
                    // Width and height are copied from the parsed image because in this mode the
                    // page does not keep the EmfImage.
                    page.Width = emfImage.Width;
                    page.Height = emfImage.Height;
                }
                else
                {
                    // Without a store the page holds the EmfImage itself, and imageData is emptied
                    // so the next image's fonts go into an empty list; in store mode the list
                    // instead grows over the whole job and is written once at the end.
                    page.IBinder = emfImage;
                    imageData.Clear();
                }

                document.Pages.Add(page);
                if (null != progressCallback)
                {
                    // 75 is multiplied by the page count before dividing, so integer division does
                    // not drop to zero; with 4 images, page 2 reports 25 + 150/4 = 62 and page 4
                    // reports 100.
                    if (progressCallback(25 + 75*(document.Pages.Count)/reader.ImageCount))
                    {
                        // Canceled
                        return null;
                    }
                }
            }

            // The font block is the tag and the font count, then for each entry, in the
            // SortedList's key order, the name string, the byte length and the font bytes.
            if (null != binderStoreWriter)
            {
                // . Store the fonts
                uint fontsPos = (uint) binderStoreWriter.Position;

                // tag block for the fonts collected
                su.Write((uint) 0xB9DA0212);
                // Count of fonts
                su.Write(imageData.Count);

                foreach (DictionaryEntry entry in imageData)
                {
                    su.Write((string) entry.Key);
                    su.Write(((byte[]) entry.Value).Length);
                    su.Write((byte[]) entry.Value);
                }
                su.Flush();

                // Now write at the start of the stream the location of the fonts
                binderStoreWriter.Position = 0;
                // Seeking back to 0 overwrites only the first 12 header bytes, and the store is
                // left positioned just after them, not at its end.
                su.Write((uint) 0xB9DA0210); // tag block for main object
                su.Write(1); // version
                su.Write(fontsPos); // Record where our parsed font information is.
                su.Flush();
           }

            if (null != progressCallback)
            {
                // Cancel at 100 still returns null, although the store has already been fully
                // written.
                if (progressCallback(100))
                {
                    // Canceled at 100%
                    return null;
                }
            }
            return document;
        }


        /// <summary>
        /// Converts a spool file into a snapshot/.zip. Snapshot/.Zip files can be unwrapped by the client.
        /// The method is synchronous.
        /// </summary>
        /// <param name="filename">Filename where the new snapshot is to be created.</param>
        /// <param name="stream">Input filestream containing document</param>
        /// <param name="progressCallback">Receives the progress in percent and may cancel; may be null.</param>
        /// <param name="printJobName">Title of print job</param>
        /// <returns></returns>
        public static bool ImportScribble(string filename, Stream stream, ProgressCallback progressCallback,
                                          out string printJobName)
        {
            // An empty string is stored as the document's Source.
            return ImportScribble(filename, stream, String.Empty, progressCallback, out printJobName);
        }



        /// <summary>
        /// Converts a spool file into a snapshot/.zip. Snapshot/.Zip files can be unwrapped by the client.
        /// The method is synchronous.
        /// </summary>
        /// <param name="filename">Filename where the new snapshot is to be created.</param>
        /// <param name="stream">Input filestream containing document</param>
        /// <param name="source">Who transmitted the Print job to us</param>
        /// <param name="progressCallback">Receives the progress in percent and may cancel; may be null.</param>
        /// <param name="printJobName">Title of print job</param>
        /// <returns></returns>
        public static bool ImportScribble(string filename, Stream stream, string source,
                                          ProgressCallback progressCallback, out string printJobName)
        {
            SpoolFileReader reader = new SpoolFileReader(stream); // This is the source of EMF data
            printJobName = reader.PrintJobName;

            // Update progress if requested, this lets the client show some progress
            // dialog.
            if (null != progressCallback)
            {
                // Canceling here returns false before the target file is opened, so an existing
                // file of that name is not touched.
                if (progressCallback(25))
                {
                    return false;
                }
            }

            // FileMode.Create truncates any existing file, and FileShare.None keeps other openers
            // out until the using block disposes the stream, which also happens on every early
            // return below.
            using (Stream backingStore = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite,
                                                        FileShare.None))
            {
                Document document = new Document();
                document.Source = source;
                BinaryWriter su = new BinaryWriter(backingStore, Encoding.UTF8);
                // We are going to write a header at the beginning, we will promise to always
                // output 64 bytes, we will use some of the bytes later
                for (int index = 0; 16 > index; index++)
                {
                    su.Write(0);
                }
                su.Flush();


                // Font data referenced by the EMF images.
                SortedList imageData = new SortedList();

                // Read each Image in the spool file.
                byte[] data;
                while ((data = reader.ReadEmf()) != null)
                {
                    // Collect the fonts specified in the EMF files, so that we might output as data if necessary.
                    using (FontCollector collector = new FontCollector(data, imageData))
                    {
                        collector.Collect();
                    }

                    // Convert the EMF image into our format.
                    EmfImage emfImage = new EmfImage(data, imageData);
                    Page page = new Page(document, new Stationery());
                    if (backingStore != null)
                    {

                        // Now I am going to cache the EMF files into the backing store
                        int position = (int) backingStore.Position;
                        su.Write((uint) 0xB9DA0211);
                        su.Write(data.Length);
                        su.Write(data, 0, data.Length);
                        su.Flush();

                        // Here is where I record the EMF file position in the backing store.
                        page.BinderId = position;
                        page.Width = emfImage.Width;
                        page.Height = emfImage.Height;
                    }
                    else
                    {
                        page.IBinder = emfImage;
                        imageData.Clear();
                    }

                    document.Pages.Add(page);
                    if (null != progressCallback)
                    {
                        // Returning false from inside the using block closes the file with the
                        // blocks written so far and a header that is still all zero.
                        if (progressCallback(25 + 75*(document.Pages.Count)/reader.ImageCount))
                        {
                            // Canceled at 25 + 75%
                            return false;
                        }
                    }
                }

                // . Store the fonts
                uint fontsPos = (uint) backingStore.Position;
                // tag block for the fonts collected
                su.Write((uint) 0xB9DA0212);
                // Count of fonts
                su.Write(imageData.Count);

                foreach (DictionaryEntry entry in imageData)
                {
                    su.Write((string) entry.Key);
                    su.Write(((byte[]) entry.Value).Length);
                    su.Write((byte[]) entry.Value);
                }
                su.Flush();

                // Store the document object itself
                uint documentPos = (uint) backingStore.Position;
                // The document is written after the font block, and its start offset is kept for
                // the header.
                document.Save(backingStore);

                // Now write at the start of the stream the locations of the fonts and the document
                backingStore.Position = 0;
                // This header uses a different tag from the stream overload and is 16 bytes long:
                // tag, version, font offset and document offset.
                su.Write((uint) 0xB9DA0213); // tag block for main object
                su.Write(1); // version
                su.Write(fontsPos); // Record where our parsed font information is.
                su.Write(documentPos); // Record where document is.
                su.Flush();

                if (null != progressCallback)
                {
                    // Cancel at 100 returns false even though the file is already complete.
                    if (progressCallback(100))
                    {
                        // Canceled at 100%
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
