/*
 * Records TCP traffic as byte blocks tagged with a direction, caps how much is buffered, writes it
 * to rotating binary dump files and reads it back from them or from text logs. Add fills the list
 * under a lock on the instance. A 30-second timer started by AutosaveInit flushes the list into
 * one file held by this instance, writing the header once and then count-prefixed batches, and
 * clears the list; AutosaveClose does a last flush and frees the name. Save instead writes the
 * whole list to the next name in a shared 0..9 rotation, held in a static object guarded by a lock
 * on it. LoadFromFile reads the header, then batches until the stream ends, while LoadDumpDividers
 * walks a file only to find the offsets of embedded headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace FBScannerPublic
{
    public class TCPDump
    {
        /// <summary>
        /// Written first in a version 2 header; the item iType field and the longer header are used
        /// when the version is at least 2.
        /// </summary>
        public const int VERSION = 2; // binary - fbs_dmp2

        /// <summary>
        /// Set from the file name before a load and then replaced by the value stored in the
        /// header; it decides both the header layout and whether each item carries iType.
        /// </summary>
        public int iVer = VERSION;    // file version

        /// <summary>
        /// Header text: Save stores its argument here before writing, and loads overwrite it from
        /// the file.
        /// </summary>
        public string sError = "no error";

        public string m_sConfig = "";

        /// <summary>
        /// Stored as an Int64 in the version 2 header and restored on load.
        /// </summary>
        public long lStyle;

        public int iPlaybackIndex;

        #region CItem

        /// <summary>
        /// One captured block: a direction flag (LoadFromLog sets true for the input log), a type
        /// written only from version 2, and the bytes.
        /// </summary>
        public class Item
        {
            /// <summary>
            /// Scratch item for reading; iType stays -1 unless a version 2 record supplies it.
            /// </summary>
            public Item()
            {
                iType = -1;
                bIn = true;
                abData = null;
            }

            /// <summary>
            /// Deep copy, so LoadFromFile can reuse one scratch item while each stored item keeps
            /// its own array.
            /// </summary>
            public Item(Item o_)
            {
                iType = o_.iType;
                bIn = o_.bIn;
                if (o_.abData == null)
                {
                    abData = null;
                }
                else
                {
                    abData = new byte[o_.abData.Length];
                    Array.Copy(o_.abData, abData, o_.abData.Length);
                }
            }

            /// <summary>
            /// Capture constructor: copies the whole array and sets iType to 0.
            /// </summary>
            public Item(bool b_In, byte[] ab_)
            {
                iType = 0;
                bIn = b_In;
                abData = new byte[ab_.Length];
                System.Array.Copy(ab_, abData, ab_.Length);
            }

            /// <summary>
            /// Copies only the first i_Length bytes, so a buffer larger than the payload can be
            /// passed; an i_Length beyond ab_.Length makes Array.Copy throw.
            /// </summary>
            public Item(bool b_In, byte[] ab_, int i_Length)
            {
                iType = 0;
                bIn = b_In;
                abData = new byte[i_Length];
                System.Array.Copy(ab_, abData, i_Length);
            }

            /// <summary>
            /// Record layout: Int32 iType when i_Ver is at least 2, then a one-byte Boolean, an
            /// Int32 length and the raw bytes; a 3-byte item in version 2 takes 4 + 1 + 4 + 3 = 12
            /// bytes.
            /// </summary>
            public void Write(BinaryWriter bin_Writer, int i_Ver)
            {
                int i_Length = abData.Length;

                if (i_Ver >= 2)
                {
                    bin_Writer.Write(iType);
                }

                bin_Writer.Write(bIn);

                bin_Writer.Write(i_Length);
                bin_Writer.Write(abData);
            }

            /// <summary>
            /// Mirror of Write; i_Ver must match the version the file was written with, or every
            /// later field is read at the wrong offset.
            /// </summary>
            public void Read(BinaryReader bin_Reader, int i_Ver)
            {
                if (i_Ver >= 2)
                {
                    iType = bin_Reader.ReadInt32();
                }

                bIn = bin_Reader.ReadBoolean();

                int i_Length = bin_Reader.ReadInt32();

                abData = bin_Reader.ReadBytes(i_Length);
            }

            public int iType;
            public bool bIn;
            public byte[] abData;
        }

        #endregion

        /// <summary>
        /// Buffered items in arrival order; Add and AppendToFile change it under lock(this), and
        /// AppendToFile empties it after each flush.
        /// </summary>
        List<Item> m_lo = new List<Item>();
        /// <summary>
        /// Once false it stays false here: Add stops buffering and Save returns false.
        /// </summary>
        private bool m_bEnabled = true;  // enable to save current dump in all case

        /// <summary>
        /// Returns the live list, not a copy; Add on overflow and SplitByBufferSize later replace
        /// it with a new list, and AppendToFile clears it.
        /// </summary>
        public List<TCPDump.Item> loItems
        {
            get
            {
                return m_lo;
            }
        }

        /// <summary>
        /// Limit for m_iSize; zero turns buffering off on the first Add.
        /// </summary>
        public int iMaxSize = 200000;

        public void Add(bool b_In, byte[] ab_)
        {
            Add(b_In, ab_, ab_.Length);
        }

        /// <summary>
        /// Sum of 1 + length over buffered items, reset to zero when AppendToFile writes the buffer
        /// out.
        /// </summary>
        private int m_iSize = 0;  // сколько даных в буфере

        /// <summary>
        /// Stores a copy of the first i_Length bytes as a new item, unless buffering is off or the
        /// limit would be passed.
        /// </summary>
        public void Add(bool b_In, byte[] ab_, int i_Length)
        {
            if (!m_bEnabled)
            {
                return; // do not save Dump.
            }

            if (iMaxSize == 0)
            {
                // disable capability to save dump
                m_bEnabled = false;
                return; // do not save Dump.
            }

            // Each item counts one unit besides its bytes. With iMaxSize 200000 and m_iSize
            // 199990, adding 10 bytes gives 199990 + 11 = 200001, so everything buffered is
            // dropped and buffering stops.
            if (m_iSize + (1 + i_Length) > iMaxSize)
            {
                // disable capability to save dump
                m_bEnabled = false;
                m_lo = new List<Item>();
                return; // do not save Dump.
            }

            // The count and the list are changed together under the lock AppendToFile also takes,
            // so a flush cannot run between the two steps.
            try
            {
                // elementar operation !!!
                lock (this)
                {
                    m_iSize += 1 + i_Length;
                    m_lo.Add(new Item(b_In, ab_, i_Length));
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog(e.ToString());
            }
        }

        /// <summary>
        /// Returns the stored arrays themselves, not copies, for one direction, in list order.
        /// </summary>
        public List<byte[]> GetBytes(bool b_In)
        {
            List<byte[]> li = new List<byte[]>();
            foreach (Item o in m_lo)
            {
                if (o.bIn == b_In)
                {
                    li.Add(o.abData);
                }
            }

            return li;
        }

        /// <summary>
        /// Reads a whole text log and turns each non-empty line into bytes through LoadLog_Line; a
        /// missing file gives an empty list, and other errors are logged and return the lines
        /// parsed before the error.
        /// </summary>
        private List<byte[]> LoadLog(string s_FileName)
        {
            Console.Write("Loading from " + s_FileName + " ... ");

            List<byte[]> li = new List<byte[]>();

            FileStream fs = null;   // LogIn

            StreamReader r_in = null;

            try
            {
                // FileShare.ReadWrite lets the log be opened while another process still has it
                // open for writing.
                fs = new FileStream(s_FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                r_in = new StreamReader(fs);

                string s_Log = r_in.ReadToEnd();

                r_in.Close();

                fs.Close();

                // Only "\r\n" separates lines, and empty lines are skipped. A null from a bad line
                // is not added to the list.
                string[] as_Lines = s_Log.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                foreach (string s_Line in as_Lines)
                {
                    if (s_Line.Length > 0)
                    {
                        byte[] ab_ = LoadLog_Line(s_Line);
                        if (ab_ != null)
                        {
                            li.Add(ab_);
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine(s_FileName + " not found");
                return li; // no file
            }
            catch (IOException e)
            {
                Console.WriteLine("Error reading " + s_FileName);
                MyError.ErrorLog("IOException: " + e);
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
            finally
            {
                // Closes the reader when an exception skipped the Close calls above.
                if (r_in != null)
                {
                    r_in.Close();
                }
            }

            Console.WriteLine(" " + li.Count);

            return li;
        }

        /// <summary>
        /// The setter removes every line containing PASSWORD (case-sensitive) and ends each kept
        /// line with CRLF; for example A, PASSWORD=x, B joined by CRLF becomes A CRLF B CRLF.
        /// ReadMembers also assigns through it, so loaded text is filtered again.
        /// </summary>
        public string sConfig
        {
            get
            {
                return m_sConfig;
            }

            set
            {
                string[] as_ = value.Split(new string[] { "\r\n" }
                    , StringSplitOptions.None);
                string s_ = "";
                foreach (string s_Line in as_)
                {
                    if (s_Line.IndexOf("PASSWORD") < 0)
                    {
                        s_ += s_Line + "\r\n";
                    }
                }

                m_sConfig = s_;
            }
        }

        /// <summary>
        /// Parses a line of the form prefix[count]|b b b, where each token is a decimal byte or a
        /// dot for zero; any mismatch prints a message and returns null. Example: IN[3]|1 . 255
        /// splits into IN, 3 and |1 . 255, and the tokens 1, ., 255 give {1, 0, 255}.
        /// </summary>
        private byte[] LoadLog_Line(string s_Line)
        {
            byte[] ab_ = null;

            string[] as_Parts = s_Line.Split(new string[] { "[", "]" }
                , StringSplitOptions.RemoveEmptyEntries);
            // Exactly three parts are needed, so a line with a second bracket pair, or with
            // nothing before the first bracket, is rejected.
            if (as_Parts.Length != 3)
            {
                Console.WriteLine("No [count] in line: " + s_Line);
                return null;
            }

            int i_Count = 0;
            try
            {
                i_Count = Convert.ToInt32(as_Parts[1]);
            }
            catch
            {
                Console.WriteLine("Error [count] in line: [" + as_Parts[1] + "]  " + s_Line);
                return null;
            }

            ab_ = new byte[i_Count];

            // Tokens are taken from the first | onward, independent of the bracket parts.
            string s_Data = s_Line.Substring(s_Line.IndexOf("|"));

            string[] asLines = s_Data.Split(new string[] { "|", " ", "\r", "\n" }
               , StringSplitOptions.RemoveEmptyEntries);

            // The token count must equal the bracketed count, so a short or padded line is dropped
            // whole.
            if (asLines.Length != i_Count)
            {
                Console.WriteLine(
                    "Error [" + i_Count + "] <> asData.Length" + asLines.Length + "  " + s_Line);
                return null;
            }

            for (int i = 0; i < i_Count; i++)
            {
                try
                {
                    // A dot is the log's spelling of a zero byte; other tokens must be decimal
                    // 0..255 or the line is rejected.
                    if (asLines[i] == ".")
                    {
                        ab_[i] = 0;
                    }
                    else
                    {
                        ab_[i] = Convert.ToByte(asLines[i]);
                    }
                }
                catch
                {
                    Console.WriteLine(
                        "Error data [" + i + "]=" + asLines[i] + "  " + s_Line);
                    return null;
                }
            }

            return ab_;
        }

        /// <summary>
        /// Replaces the buffer with all items from the input log marked as in, followed by all
        /// items from the output log marked as out; the order between the two directions is not
        /// kept.
        /// </summary>
        public void LoadFromLog(string s_FileName_LogIn, string s_FileName_LogOut)
        {
            List<byte[]> lo_in = LoadLog(s_FileName_LogIn);
            List<byte[]> lo_out = LoadLog(s_FileName_LogOut);

            m_lo.Clear();
            foreach (byte[] ab_ in lo_in)
            {
                m_lo.Add(new Item(true, ab_));
            }
            foreach (byte[] ab_ in lo_out)
            {
                m_lo.Add(new Item(false, ab_));
            }
        }

        /// <summary>
        /// use multiple files to not crash when the same file read and write in the same time
        /// </summary>
        public static FileNameParts m_oFileName = new FileNameParts();

        /// <summary>
        /// Rotation state: iNumber is the last number handed out (-1 until initialised) and
        /// lsFilesUsed holds names currently reserved by autosaving instances.
        /// </summary>
        public class FileNameParts
        {
            public int iNumber = -1;
            public string sName = "FBScannerSVC";
            public string sExt = ".fbs_dmp2";
            public List<string> lsFilesUsed = new List<string>();
        }

        /// <summary>
        /// Seeds iNumber from the most recently written dump file so numbering continues after it;
        /// it acts only while iNumber is negative and is called under the lock on m_oFileName.
        /// </summary>
        private void FileName_InitFileNumber()
        {
            if (m_oFileName.iNumber >= 0)
            {
                return;
            }
            // Use for FindFiles
            string sFolder = MyHelper.sCurrentPath;

            // If the folder is missing, iNumber stays -1 and the search runs again on the next
            // call.
            DirectoryInfo di = new DirectoryInfo(sFolder);

            if (!di.Exists) // Write Test - never happen
            {
                return;
            }


            // The pattern is the base name, one ? wildcard and the extension, aimed at names with
            // a one-digit suffix such as FBScannerSVC7.fbs_dmp2.
            FileSystemInfo[] afs = di.GetFileSystemInfos(
                           m_oFileName.sName + "?" + m_oFileName.sExt);

            if (afs != null)
            {
                DateTime dt = DateTime.MinValue;
                FileInfo fi = null;

                // find last file write
                foreach (FileSystemInfo fs in afs)
                {
                    if (!(fs is FileInfo))
                    {
                        continue; // folder
                    }

                    // Keeps the newest file by LastWriteTime; the first file found sets the
                    // baseline.
                    if (fi == null || dt < fs.LastWriteTime)
                    {
                        dt = fs.LastWriteTime;
                        fi = (FileInfo)fs;
                    }
                }

                // No dump files: start at 0, so the first name handed out ends in 1.
                if (fi == null)
                {
                    m_oFileName.iNumber = 0;
                    return;
                }

                string sNumber;
                int i_Number;

                // Strips base name and extension to get the suffix: FBScannerSVC7.fbs_dmp2 gives
                // 7, so the next name handed out is FBScannerSVC8.fbs_dmp2. A suffix that is not a
                // number resets to 0.
                sNumber = fi.Name.Replace(m_oFileName.sName, "").Replace(m_oFileName.sExt, "");

                try
                {
                    i_Number = Convert.ToInt32(sNumber);
                    m_oFileName.iNumber = i_Number;
                }
                catch
                {
                    m_oFileName.iNumber = 0;
                }
            }
            else
            {
                m_oFileName.iNumber = 0;
            }
        }

        /// <summary>
        /// Releases this instance's autosave name so another instance can reserve it; does nothing
        /// when no name was taken.
        /// </summary>
        private void UnlockFileName()
        {
            lock (m_oFileName)
            {
                if (m_sFileName == null)
                {
                    return;
                }

                Console.WriteLine("Unlocked  " + m_sFileName);
                m_oFileName.lsFilesUsed.Remove(m_sFileName);
            }
        }

        /// <summary>
        /// Returns the next dump name in the 0..9 rotation; with b_WithLockName true the name is
        /// also reserved in lsFilesUsed until UnlockFileName.
        /// </summary>
        private string GetFileName(bool b_WithLockName)
        {
            try
            {
                lock (m_oFileName)
                {
                    string s;

                    if (m_oFileName.iNumber < 0)
                    {
                        // Initialize Number by any checked up file
                        FileName_InitFileNumber();
                    }

                    if (!b_WithLockName)
                    {
                        // name for full dump saving
                        // provide rotation between 0..9
                        m_oFileName.iNumber = (m_oFileName.iNumber + 1) % 10;
                        // Example: iNumber 9 gives (9 + 1) % 10 = 0, so FBScannerSVC0 follows
                        // FBScannerSVC9.
                        s = m_oFileName.sName + m_oFileName.iNumber.ToString() + m_oFileName.sExt;
                        return s;
                    }

                    // find the free file to save from it continiously
                    for (int q = 0; q < 10; q++)
                    {
                        // Each try advances the shared counter, so ten tries visit every name
                        // once; IndexOf on the list uses exact, case-sensitive string equality.
                        m_oFileName.iNumber = (m_oFileName.iNumber + 1) % 10;
                        s = m_oFileName.sName + m_oFileName.iNumber.ToString() + m_oFileName.sExt;

                        // use strict compare to avoid case compare
                        if (m_oFileName.lsFilesUsed.IndexOf(s) < 0)
                        {
                            Console.WriteLine("Lock      " + s);
                            m_oFileName.lsFilesUsed.Add(s);
                            return s;
                        }
                    }

                    // All ten names are reserved: Append sees null and skips writing until a later
                    // tick.
                    return null; // to avoid continiously saving do not start a new one
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog(e.ToString());
                // On an exception an empty name is returned rather than null, so Append keeps it
                // as its file name and does not ask again.
                return "";
            }
        }

        /// <summary>
        /// Writes a full snapshot of the buffer with a fresh header to the next rotating file; the
        /// buffer is not cleared, and true only means buffering was still enabled.
        /// </summary>
        public bool Save(string s_AddInfo)
        {
            if (!m_bEnabled)
            {
                return false;
            }

            // The caller's text becomes the header's error field.
            sError = s_AddInfo;

            // save in bin format
            SaveToFile(GetFileName(false));

            return true;
        }

        /// <summary>
        /// Header: version 2 writes an Int32 version, two length-prefixed strings and an Int64;
        /// version 1 writes only the error string.
        /// </summary>
        private void WriteMembers(BinaryWriter oBinWriter)
        {
            if (iVer >= 2)
            {
                oBinWriter.Write(iVer);
                oBinWriter.Write(sError);
                oBinWriter.Write(sConfig);
                oBinWriter.Write(lStyle);
            }
            else
            {
                oBinWriter.Write(sError);
            }
        }
        /// <summary>
        /// The layout is chosen by iVer as already set from the file name, and then the stored
        /// version replaces it.
        /// </summary>
        private void ReadMembers(BinaryReader oBinReader)
        {
            if (iVer >= 2)
            {
                iVer = oBinReader.ReadInt32();
                sError = oBinReader.ReadString();
                sConfig = oBinReader.ReadString();
                lStyle = oBinReader.ReadInt64();
            }
            else
            {
                sError = oBinReader.ReadString();
            }
        }

        private void SaveToFile(string s_FileName)
        {
            Console.WriteLine("Writing to " + s_FileName);

            // FileMode.Create truncates any earlier file of that name, and the lock keeps Add and
            // AppendToFile from changing the list during the write.
            lock (this)
            using (BinaryWriter oBinWriter = new BinaryWriter(File.Open(s_FileName, FileMode.Create)))
            {
                int i_ItemCount = m_lo.Count;

                // save version in two procedures
                {
                    WriteMembers(oBinWriter);
                }
                // A single batch holds every item, which LoadFromFile reads as one count-prefixed
                // block.
                oBinWriter.Write(i_ItemCount);

                // save one item
                foreach (Item o_Item in m_lo)
                {
                    // save item
                    o_Item.Write(oBinWriter, iVer);
                }
            }
        }

        /// <summary>
        /// Starts the flush timer once; its first tick comes 30 seconds after the call, and
        /// repeated calls do nothing while a timer exists.
        /// </summary>
        public void AutosaveInit()
        {
            if (m_timer != null)
            {
                return;
            }

            m_timer = new System.Threading.Timer(new TimerCallback(OnTimer), this, 30 * 1000, 30 * 1000);
        }

        /// <summary>
        /// Stops the timer, flushes what is left, then releases the name; clearing m_sFileName and
        /// m_bFileCreated makes the next AutosaveInit reserve a new name and write a new header.
        /// </summary>
        public void AutosaveClose()
        {
            if (m_timer == null)
            {
                return;
            }
            m_timer.Dispose();
            m_timer = null;
            // The final flush runs on the calling thread and writes items gathered since the last
            // tick.
            OnTimer(this); // append from disconnect

            // The name is released only after the final flush has written to it.
            UnlockFileName();

            m_sFileName = null;
            m_bFileCreated = false;
        }

        System.Threading.Timer m_timer;

        /// <summary>
        /// Autosave file name, reserved on the first flush and kept until AutosaveClose.
        /// </summary>
        string m_sFileName;
        /// <summary>
        /// False until the first successful flush, which creates the file with a header; later
        /// flushes append count-prefixed batches.
        /// </summary>
        bool m_bFileCreated;

        private void OnTimer(Object state)
        {
            Append();
        }

        /// <summary>
        /// Reserves a name on first use; while all names are held it stays null, so each tick tries
        /// again.
        /// </summary>
        private void Append()
        {
            if (m_sFileName == null)
            {
                m_sFileName = GetFileName(true);
            }

            if (m_sFileName == null)
            {
                Console.WriteLine("All dump files used");
                return; // do not save .
            }
            AppendToFile(m_sFileName);
        }

        /// <summary>
        /// Writes the buffer as one batch and empties it under the same lock as Add. An empty
        /// buffer writes nothing and does not create the file. On IOException the buffer and
        /// m_bFileCreated are left as they were, so the next tick retries with the same items.
        /// </summary>
        private void AppendToFile(string s_FileName)
        {
            lock (this)
            {
                if (m_lo.Count == 0)
                {
                    return; // nothing to save
                }

                try
                {
                    if (m_bFileCreated)
                    {
                        Console.WriteLine("Append to " + s_FileName);
                    }
                    else
                    {
                        Console.WriteLine("Recreate  " + s_FileName);
                    }

                    using (BinaryWriter oBinWriter
                        = new BinaryWriter(File.Open(s_FileName, m_bFileCreated
                              ? FileMode.Append
                              : FileMode.Create)))
                    {
                        int i_ItemCount = m_lo.Count;

                        // save version in two procedures
                        if (!m_bFileCreated)
                        {
                            WriteMembers(oBinWriter);
                        }
                        oBinWriter.Write(i_ItemCount);

                        // save one item
                        foreach (Item o_Item in m_lo)
                        {
                            // save item
                            o_Item.Write(oBinWriter, iVer);
                        }

                        // Clearing resets the size count too, so iMaxSize limits only data waiting
                        // for the next flush.
                        m_bFileCreated = true;
                        m_lo.Clear();
                        m_iSize = 0;
                    }
                }
                catch (IOException e)
                {
                    MyError.ErrorLog(e.ToString());
                    // do not save more
                }
            }
        }


        /// <summary>
        /// Reads the header, then count-prefixed batches until the stream ends where a count should
        /// start, adding every item to the cleared buffer; returns true once at least one batch was
        /// read. An end of stream inside a batch is logged and keeps the items already read.
        /// </summary>
        public bool LoadFromFile(string s_FileName)
        {
            bool b_Loaded = false;
            bool b_Complete = false;

            {
                // dmp2 is tested first because a .fbs_dmp2 name also contains .fbs_dmp.
                if (s_FileName.IndexOf(".fbs_dmp2") >= 0)
                {
                    iVer = 2;
                }
                else if (s_FileName.IndexOf(".fbs_dmp") >= 0)
                {
                    iVer = 1;
                }
                else
                {
                    iVer = 2; // unknown names
                }
            }

            if (File.Exists(s_FileName))
            {
                // A missing file returns false and leaves the buffer as it was.
                using (BinaryReader oBinReader = new BinaryReader(File.Open(s_FileName, FileMode.Open)))
                {
                    try
                    {
                        ReadMembers(oBinReader);

                        m_lo.Clear();

                        int iCount = 0;
                        while (!b_Complete)
                        {
                            int i_ItemCount = 0;

                            try
                            {
                                i_ItemCount = oBinReader.ReadInt32();
                            }
                            catch (EndOfStreamException)
                            {
                                break;
                            }

                            // One scratch item is read into repeatedly and copied for each stored
                            // item.
                            Item o_Item = new Item();
                            for (int i = 0; i < i_ItemCount; i++)
                            {
                                o_Item.Read(oBinReader, iVer);
                                m_lo.Add(new Item(o_Item));
                            }

                            b_Loaded = true;
                            iCount++;
                        }
                    }
                    catch (EndOfStreamException e)
                    {
                        MyError.ErrorLog(e.ToString());
                    }
                    finally
                    {
                        oBinReader.Close();
                    }
                }
            }

            return b_Loaded;
        }

        /// <summary>
        /// Preload dump to load only portions requered
        /// </summary>
        public bool LoadDumpDividers(string s_FileName, ref List<long> li_)
        {
            // Walks a version 2 file without keeping items, adding to li_ the offset of each
            // embedded header and, if any was found, the offset where the file ends as a closing
            // bound.
            bool b_Loaded = false;

            // Only .fbs_dmp2 names are walked; others return false with li_ untouched.
            if (s_FileName.IndexOf(".fbs_dmp2") >= 0)
            {
                iVer = 2;
            }
            else
            {
                return false;
            }

            if (File.Exists(s_FileName))
            {
                FileStream oStream = File.Open(s_FileName, FileMode.Open);
                using (BinaryReader oBinReader = new BinaryReader(oStream))
                {
                    try
                    {
                        // Read dump version
                        iVer = oBinReader.ReadInt32();
                        sError = oBinReader.ReadString();
                        sConfig = oBinReader.ReadString();
                        lStyle = oBinReader.ReadInt64();

                        int iCount = 0;
                        while (true)
                        {
                            long i_Position = oStream.Position;

                            int u_ItemCount = 0;

                            try
                            {
                                u_ItemCount = oBinReader.ReadInt32();
                            }
                            catch (EndOfStreamException)
                            {
                                // At end of file the offset reached is added as the last bound,
                                // but only when at least one header offset was recorded.
                                if (li_.Count > 0)
                                {
                                    li_.Add(i_Position);
                                }
                                break;
                            }

                            // A count equal to 2, the version value WriteMembers writes first, is
                            // taken as the start of another header; the recorded offset is the
                            // position minus the 4 bytes of that Int32, then its strings and Int64
                            // are read and the real count follows.
                            if (u_ItemCount == 2)
                            {
                                // Save position
                                li_.Add(oStream.Position - 4);

                                sError = oBinReader.ReadString();
                                sConfig = oBinReader.ReadString();
                                lStyle = oBinReader.ReadInt64();

                                u_ItemCount = oBinReader.ReadInt32();
                            }

                            // Read content

                            Item o_Item = new Item();
                            // Items are read only to move past them; nothing is kept.
                            for (int i = 0; i < u_ItemCount; i++)
                            {
                                o_Item.Read(oBinReader, iVer);
                            }

                            b_Loaded = true;
                            iCount++;
                        }
                    }
                    catch (EndOfStreamException e)
                    {
                        MyError.ErrorLog(e.ToString());
                    }
                    finally
                    {
                        oBinReader.Close();
                    }
                }
            }

            return b_Loaded;
        }

        /// <summary>
        /// Splits every item into portions of at most i_Size bytes.
        /// Works only after load from file, but not for realtime dump lists.
        /// </summary>
        public void SplitByBufferSize(int i_Size)
        {
            // Chunks follow in source order and keep bIn and iType; for 10 bytes and i_Size 4 they
            // are 4, 4 and 2. An item with no bytes yields no chunk and disappears. The lock is on
            // the list object, not on this, and the new list replaces m_lo at the end.
            lock (m_lo)
            {
                List<Item> lo = new List<Item>();
                for (int i_DmpItem = 0; i_DmpItem < m_lo.Count; i_DmpItem++)
                {
                    Item oIn = m_lo[i_DmpItem];

                    int i_DataPos = 0;
                    while (i_DataPos < oIn.abData.Length)
                    {
                        int i_DataSize = i_Size;
                        if (i_DataSize > oIn.abData.Length - i_DataPos)
                        {
                            i_DataSize = oIn.abData.Length - i_DataPos;
                        }

                        Item oOut = new Item();

                        oOut.bIn = oIn.bIn;
                        oOut.iType = oIn.iType;
                        oOut.abData = new byte[i_DataSize];
                        System.Array.Copy(oIn.abData, i_DataPos, oOut.abData, 0, i_DataSize);

                        i_DataPos += i_DataSize;

                        lo.Add(oOut);
                    }
                }

                m_lo = lo;
            }
        }
    }
}
