/*
 * Holds a registration record (user details, server ID bytes, product key and an optional licensed
 * date range), stores it as XML through XmlSerializer, and checks it against the running machine.
 * Save and Load write and read the file whose path is in FileName. Load deserializes into a
 * temporary instance and pulls its values in through CopyFrom. Test compares the stored server ID
 * with HDW.GetID, verifies the product key against GetServerIDFull using the public key from
 * resources, then checks today's date against the range. Valid runs Test once and caches the
 * answer, and LoadFromDir gathers every matching XML file in a folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using System.Windows.Forms;


namespace FBScannerPublic
{
    public class RegInfo
    {
        String m_sName;
        String m_sCompany;
        String m_sEMail;
        DateTime m_dtRegistrationDate;
        byte[] m_abServerID;
        byte[] m_abProductKey;
        /// <summary>
        /// DateTime.MinValue in either licence bound means that bound is unset; both bounds must be
        /// set before the range enters the file name and the string built by GetServerIDFull.
        /// </summary>
        DateTime m_dtLicensedFrom = DateTime.MinValue;
        DateTime m_dtLicensedTo = DateTime.MinValue;
        public static String m_sDefFileNameWOExt = "FBScanner_RegInfo";
        String m_sFileName = m_sDefFileNameWOExt + ".xml";
        /// <summary>
        /// Cached result of Test for Valid: -1 means not yet computed, 1 means passed and 0 means
        /// failed.
        /// </summary>
        int m_iValid = -1;

        public RegInfo()
        {
            m_sName = "";
            m_sCompany = "";
            m_sEMail = "";
            m_dtRegistrationDate = DateTime.Today;
            m_abServerID = new byte[0];
        }

        public string Name
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        public string Company
        {
            get { return m_sCompany; }
            set { m_sCompany = value; }
        }

        public string EMail
        {
            get { return m_sEMail; }
            set { m_sEMail = value; }
        }

        public DateTime RegistrationDate
        {
            get { return m_dtRegistrationDate; }
            set { m_dtRegistrationDate = value; }
        }

        public byte[] ServerID
        {
            get { return m_abServerID; }
            set { m_abServerID = value; }
        }

        public byte[] ProductKey
        {
            get { return m_abProductKey; }
            set { m_abProductKey = value; }
        }

        [XmlIgnore]
        public string FileName
        {
            get { return m_sFileName; }
            set { m_sFileName = value; }
        }

        public void RequestID()
        {
            // Replaces the stored ID with the one HDW.GetID reports for this machine, so the ID
            // comparison in a later Test sees matching bytes.
            m_abServerID = HDW.GetID();
        }

        [XmlIgnore]
        public string FileNameGenerate
        {
            get
            {
                // Without both bounds the plain default name is returned. With both set, each date
                // is appended as a zero-padded year, month and day, giving the default name
                // followed by yyyyMMdd, 'to', yyyyMMdd and .xml, all under MyHelper.sCurrentPath.
                if ((m_dtLicensedFrom == DateTime.MinValue) ||
                    (m_dtLicensedTo == DateTime.MinValue))
                    return MyHelper.sCurrentPath + m_sDefFileNameWOExt + ".xml";

                String s1 = MyHelper.sCurrentPath + m_sDefFileNameWOExt;

                if (m_dtLicensedFrom != DateTime.MinValue)
                {
                    s1 += m_dtLicensedFrom.Year;
                    s1 += (m_dtLicensedFrom.Month < 10 ? "0" : "") + m_dtLicensedFrom.Month;
                    s1 += (m_dtLicensedFrom.Day < 10 ? "0" : "") + m_dtLicensedFrom.Day;
                }

                if (m_dtLicensedTo != DateTime.MinValue)
                {
                    s1 += "to" + m_dtLicensedTo.Year;
                    s1 += (m_dtLicensedTo.Month < 10 ? "0" : "") + m_dtLicensedTo.Month;
                    s1 += (m_dtLicensedTo.Day < 10 ? "0" : "") + m_dtLicensedTo.Day;
                }

                s1 += ".xml";

                return s1;
            }
        }

        /// <summary>
        /// Checks run in order and the first failure returns false: a null ID, a length or byte
        /// mismatch with HDW.GetID, a key that fails to load, a product key that does not verify
        /// against GetServerIDFull, then the date range.
        /// </summary>
        public bool Test()
        {
            if (m_abServerID == null) return false;

            byte[] ab1 = HDW.GetID();

            if (m_abServerID.Length != ab1.Length) return false;

            int i1;
            for (i1 = 0; i1 < ab1.Length; i1++)
            {
                if (m_abServerID[i1] != ab1[i1]) return false;
            }

            if (!HDW.LoadRSAKeysFromString(Properties.Resources.Public)) return false;

            if (!HDW.Verify(GetServerIDFull(), m_abProductKey)) return false;

            // Both bounds are inclusive and are compared with the date part of MyHelper.Now; an
            // unset bound is skipped.
            DateTime dt1 = MyHelper.Now.Date;

            if ((m_dtLicensedFrom != DateTime.MinValue) && (m_dtLicensedFrom > dt1))
                return false;

            if ((m_dtLicensedTo != DateTime.MinValue) && (m_dtLicensedTo < dt1))
                return false;

            return true;
        }

        /// <summary>
        /// Arrays are copied into new buffers so the two instances share none, and a null array
        /// becomes an empty one; FileName and the cached Valid result are not copied.
        /// </summary>
        public void CopyFrom(RegInfo o_)
        {
            m_sName = o_.m_sName;
            m_sCompany = o_.m_sCompany;
            m_sEMail = o_.m_sEMail;
            m_dtRegistrationDate = o_.m_dtRegistrationDate;
            m_dtLicensedFrom = o_.m_dtLicensedFrom;
            m_dtLicensedTo = o_.m_dtLicensedTo;

            if (o_.m_abServerID == null)
            {
                m_abServerID = new byte[0];
            }
            else
            {
                m_abServerID = new byte[o_.m_abServerID.Length];
                o_.m_abServerID.CopyTo(m_abServerID, 0);
            }

            if (o_.m_abProductKey == null)
            {
                m_abProductKey = new byte[0];
            }
            else
            {
                m_abProductKey = new byte[o_.m_abProductKey.Length];
                o_.m_abProductKey.CopyTo(m_abProductKey, 0);
            }
        }

        public void Save()
        {
            Save(this.FileName);
        }

        public void Save(String s_FileName)
        {
            // Any failure is written to MyError.ErrorLog and swallowed, so callers get no sign
            // that the file was not written.
            try
            {
                XmlSerializer xs_1 = new XmlSerializer(typeof(RegInfo));
                using (TextWriter fs_ini = new StreamWriter(s_FileName))
                {
                    xs_1.Serialize(fs_ini, this);
                    fs_ini.Close();
                }
            }
            catch (System.Exception e_)
            {
                MyError.ErrorLog("Exception: " + e_);
                return;
            }
        }

        public bool Load()
        {
            return Load(this.FileName);
        }

        public bool Load(String s_FimeName)
        {
            try
            {
                // FileName is set before the file is opened, so it changes even when loading
                // fails. Missing or locked files return false without a log entry; other errors,
                // such as malformed XML, are logged and also return false.
                this.FileName = s_FimeName;

                XmlSerializer xs_1 = new XmlSerializer(typeof(RegInfo));
                // FileShare.ReadWrite lets the file be read while another process holds it open
                // for writing.
                using (FileStream fr_ini = new FileStream(s_FimeName, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
                {
                    this.CopyFrom((RegInfo)xs_1.Deserialize(fr_ini));
                    fr_ini.Close();
                }

            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
            catch (System.Exception e_)
            {
                MyError.ErrorLog("Exception: " + e_);
                return false;
            }
            return true;
        }

        public string GetServerID()
        {
            return MyHelper.Bytes2String(m_abServerID);
        }

        public string GetServerIDFull()
        {
            // With both dates set, the ID text plus the newline-separated dates is hashed through
            // HDW.ComputeHash and re-encoded with Bytes2String; otherwise the plain ID text is
            // returned. The dates go through DateTime.ToString with the current culture, so this
            // string depends on the machine's date format.
            String s1 = MyHelper.Bytes2String(m_abServerID);
            if ((m_dtLicensedFrom != DateTime.MinValue) && (m_dtLicensedTo != DateTime.MinValue))
            {
                s1 += '\n' + m_dtLicensedFrom.ToString();
                s1 += '\n' + m_dtLicensedTo.ToString();
                s1 = MyHelper.Bytes2String(HDW.ComputeHash(s1));
            }

            return s1;
        }

        public void SetServerID(string s_)
        {
            m_abServerID = MyHelper.String2Bytes(s_);
        }

        public void SetRegistrationDate(string s_)
        {
            // Convert.ToDateTime follows the current culture and throws on text it cannot parse;
            // the same holds for the two licence-date setters below.
            m_dtRegistrationDate = Convert.ToDateTime(s_);
        }

        public DateTime LicensedFrom
        {
            get { return m_dtLicensedFrom; }
            set { m_dtLicensedFrom = value; }
        }

        public DateTime LicensedTo
        {
            get { return m_dtLicensedTo; }
            set { m_dtLicensedTo = value; }
        }

        public void SetLicenseDateFrom(string s_)
        {
            m_dtLicensedFrom = Convert.ToDateTime(s_);
        }

        public void SetLicenseDateTo(string s_)
        {
            m_dtLicensedTo = Convert.ToDateTime(s_);
        }

        public static List<RegInfo> LoadFromDir(string s_Path)
        {
            List < RegInfo > o1 = new List<RegInfo>();
            DirectoryInfo d1 = new DirectoryInfo(s_Path);
            if (!d1.Exists) return o1;

            // The pattern covers both the default name and the dated names that FileNameGenerate
            // builds.
            FileSystemInfo[] fsis = d1.GetFileSystemInfos(RegInfo.m_sDefFileNameWOExt + "*.xml");
            if (fsis == null) return o1;

            foreach(FileSystemInfo fsi in fsis)
            {
                if (fsi is FileInfo)
                {
                    RegInfo ri = new RegInfo();
                    // The result of Load is ignored, so a file that fails to load still adds an
                    // instance that holds constructor defaults.
                    ri.Load(fsi.FullName);
                    o1.Add(ri);
                }
            }

            return o1;
        }

        public bool Valid
        {
            get
            {
                // Test runs on the first read only; later changes to the fields or a later Load do
                // not update the cached answer.
                if (m_iValid < 0) m_iValid = Test() ? 1 : 0;
                return m_iValid == 1;
            }
        }
    }
}
