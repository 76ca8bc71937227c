/*
 * A bindable list of restriction entries, kept in FBScanner_Restrictions.xml in the realtime
 * config directory. Load deserializes the file into a temporary list, copies its entries into this
 * one, and gives each entry a fresh in-memory ID. Save writes the whole list back.
 * AutoLoadRegister watches the file and reloads it a second after each change.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace FBScannerPublic
{
    /// <summary>
    /// The serializer writes the list's items under a Restrictions root element.
    /// </summary>
    [XmlRoot("Restrictions")]
    public class YaClientData_RestrictionList : BindingList<YaClientData_Restriction>
    {

        #region Fields

        /// <summary>
        /// Static, so every instance uses the same file, which MyHelper resolves against the config
        /// directory.
        /// </summary>
        private static string m_sFileName = "FBScanner_Restrictions.xml";
        private FileSystemWatcher m_oWatcher = null;

        #endregion

        #region functions

        /// <summary>
        /// Clears this list, then adds a copy of each source entry, so the two lists share no entry
        /// objects. The BindingList raises ListChanged for the clear and for every add.
        /// </summary>
        public void CopyFrom(YaClientData_RestrictionList lo_)
        {
            this.Clear();

            foreach (YaClientData_Restriction o_ in lo_)
            {
                this.Add(new YaClientData_Restriction(o_));
            }
        }

        public void Save() { Save(true); }

        /// <summary>
        /// Pass false only when the caller already holds lock(this).
        /// </summary>
        public void Save(Boolean b_Mutex)
        {
            if (b_Mutex)
            {
                lock (this) { try { Save(MyHelper.RealtimeConfigPathCheck(m_sFileName)); } catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); } }
            }
            else
            {
                try { Save(MyHelper.RealtimeConfigPathCheck(m_sFileName)); } catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); }
            }
        }

        public void Save(String s_FimeName)
        {
            try
            {
                XmlSerializer xml_ser = new XmlSerializer(typeof(YaClientData_RestrictionList));
                using (TextWriter txt_wri = new StreamWriter(s_FimeName))
                {
                    xml_ser.Serialize(txt_wri, this);
                    txt_wri.Close();
                }
            }
            catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); }
        }

        public bool Load()
        {
            Boolean bRC = false;
            try { lock (this) { bRC = Load(MyHelper.RealtimeConfigPathGet(m_sFileName)); } } catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); }

            return bRC;
        }

        /// <summary>
        /// Reads straight from the stream with no extra reader settings. It returns false without
        /// logging when the file or directory is missing, and returns false after logging on any
        /// other error.
        /// </summary>
        public bool Load(String s_FimeName)
        {
            try
            {
                XmlSerializer xml_ser = new XmlSerializer(typeof(YaClientData_RestrictionList));
                using (FileStream fs_file = new FileStream(s_FimeName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    this.CopyFrom((YaClientData_RestrictionList)xml_ser.Deserialize(fs_file));
                    fs_file.Close();
                }

                // IDs are never read from the file, so IDs from an earlier load are no longer
                // valid after a reload.
                foreach (YaClientData_Restriction ibv in this)
                {
                    ibv.iID = FBScannerLogServer.GEN_ID__Mem();
                }
            }
            catch (FileNotFoundException) { return false; }
            catch (DirectoryNotFoundException) { return false; }
            catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); return false; }

            return true;
        }

        #endregion functions

        #region AutoLoadRegister
        /// <summary>
        /// Replaces any earlier watcher, watches only this file name, and returns false if setup
        /// fails.
        /// </summary>
        public Boolean AutoLoadRegister()
        {
            String s_DirectoryInfo = MyHelper.RealtimeConfigDirectoryGet();

            if (m_oWatcher != null) { m_oWatcher.Dispose(); }

            try
            {
                m_oWatcher = new FileSystemWatcher(s_DirectoryInfo, m_sFileName);
                m_oWatcher.NotifyFilter = NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite;
                m_oWatcher.IncludeSubdirectories = false;
                m_oWatcher.Changed += new FileSystemEventHandler(AutoLoad_OnChanged);
                m_oWatcher.EnableRaisingEvents = true;
            }
            catch (ArgumentException)
            {
                if (m_oWatcher != null) { m_oWatcher.Dispose(); m_oWatcher = null; }
                return false;
            }
            catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); if (m_oWatcher != null) { m_oWatcher.Dispose(); m_oWatcher = null; } return false; }

            return true;
        }
        #endregion AutoLoadRegister

        private void AutoLoad_OnChanged(Object source, FileSystemEventArgs e)
        {
            // Waits a second before reloading on the watcher thread. Several Changed events for
            // one write each cause their own reload.
            Thread.Sleep(1000);

            this.Load();
        }

        #region contructors
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build the list during Load.
        /// </summary>
        public YaClientData_RestrictionList()
        {
        }
        #endregion

    }
}
