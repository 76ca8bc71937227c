/*
 * Base for client data objects that carry an object type, an action code and a 64-bit ID, and that
 * turn themselves into and back from a length-prefixed byte block. GetBytes writes type, action
 * and then whatever GetBytes_Fill adds into a reused scratch buffer, and puts the payload length
 * in front. SetBytes reads the same order back and hands the rest to SetBytes_Fill, so subclasses
 * override the two Fill methods as a matching pair. XmlIgnore keeps these members out of XML
 * serialization.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

#endregion

namespace FBScannerPublic
{
    public abstract class YaClientDataObj
    {
        protected int m_iAction;
        protected int m_iObjectType;
        protected long m_iID;
        /// <summary>
        /// Scratch buffer of 2048 bytes, created on the first GetBytes and reused after that; each
        /// call copies only the written part into a new array.
        /// </summary>
        protected byte[] m_abRes_ForGetBytes;

        public const int CLIENTDATATYPE_LOCKEDDEP = 5;
        public const int CLIENTDATATYPE_LOGSETTINGS = 20;
        public enum eYaClientDataObjAction { NEW = 1, UPDATE = 2, DELETE = 3 }

        [XmlIgnore]
        public int iObjectType { get { return m_iObjectType; } set { m_iObjectType = value; } }
        [XmlIgnore]
        public int iAction { get { return m_iAction; } set { m_iAction = value; } }
        [XmlIgnore]
        public long iID { get { return m_iID; } set { m_iID = value; } }

        public abstract YaClientDataObj MakeCopy(int i_Action);
        public abstract YaClientDataObj MakeCopy();

        public YaClientDataObj(int i_ObjectType)
        {
            m_iObjectType = i_ObjectType;
        }

        public YaClientDataObj(long i_ID, int i_ObjectType)
        {
            m_iID = i_ID;
            m_iObjectType = i_ObjectType;
        }

        /// <summary>
        /// Calls the virtual CopyFrom, so a subclass override runs before the subclass constructor
        /// body.
        /// </summary>
        public YaClientDataObj(YaClientDataObj o_)
        {
            this.CopyFrom(o_);
        }

        public virtual void CopyFrom(YaClientDataObj o_)
        {
            this.m_iAction = o_.m_iAction;
            this.m_iID = o_.m_iID;
            this.m_iObjectType = o_.m_iObjectType;
        }



        [XmlIgnore]
        public byte[] abBytes
        {
            get { return this.GetBytes(); }
            set { SetBytes(value); }
        }

        /// <summary>
        /// Traced for this base class: type and action take 4 bytes each and the ID 8, so iOfs ends
        /// at 16 and the returned array is 20 bytes, the first four holding 16.
        /// </summary>
        public virtual byte[] GetBytes()
        {
            if (m_abRes_ForGetBytes == null)
            {
                m_abRes_ForGetBytes = new byte[2048];
            }

            int iOfs = 0;
            this.GetBytes(BitConverter.GetBytes((Int32)m_iObjectType), ref iOfs);
            this.GetBytes(BitConverter.GetBytes((Int32)m_iAction), ref iOfs);
            this.GetBytes_Fill(m_iObjectType, ref iOfs);

            // Size of an Int32, 4 bytes, reserved for the length prefix.
            int iBufferOfs = System.Runtime.InteropServices.Marshal.SizeOf((object)iOfs);
            int iBuffer2 = 0;
            byte[] ab_Res = new byte[iOfs + iBufferOfs];
            this.GetBytes(BitConverter.GetBytes((Int32)iOfs), ref iBuffer2, ref ab_Res);
            Array.Copy(this.m_abRes_ForGetBytes, 0, ab_Res, iBuffer2, iOfs);
            return ab_Res;
        }

        /// <summary>
        /// Writes into a caller-supplied array instead of the scratch buffer.
        /// </summary>
        protected void GetBytes(Byte[] ab_, ref int i_Ofs, ref Byte[] ab_Res)
        {
            MyHelper.GetBytes_Buffer(ab_, ref i_Ofs, ref ab_Res);
        }

        protected void GetBytes(Byte[] ab_, ref int i_Ofs)
        {
            MyHelper.GetBytes_Buffer(ab_, ref i_Ofs, ref m_abRes_ForGetBytes);
        }

        public virtual bool GetBytes_Fill(int i_ObjectType, ref int i_Ofs)
        {
            this.GetBytes(BitConverter.GetBytes(m_iID), ref i_Ofs);

            return true;
        }

        public virtual void SetBytes(byte[] ab_)
        {
            this.SetBytes(ab_, 0);
        }

        /// <summary>
        /// The first Int32 is the length prefix written by GetBytes and is read only to move past
        /// it.
        /// </summary>
        public virtual void SetBytes(byte[] ab_, int i_Ofs)
        {
            int i = i_Ofs;
            MyHelper.GetBytes_Int32(ab_, ref i);
            this.m_iObjectType = MyHelper.GetBytes_Int32(ab_, ref i);
            this.m_iAction = MyHelper.GetBytes_Int32(ab_, ref i);
            this.SetBytes_Fill(m_iObjectType, ab_, ref i);
        }

        public virtual void SetBytes_Fill(int i_ObjectType, byte[] ab_, ref int i_Ofs)
        {
            m_iID = MyHelper.GetBytes_Int64(ab_, ref i_Ofs);
        }

        /// <summary>
        /// Each element goes through its own parameterless MakeCopy, so the list is new and each
        /// item is whatever copy its subclass builds.
        /// </summary>
        public static List<YaClientDataObj> CopyList(List<YaClientDataObj> lo_)
        {
            List<YaClientDataObj> lo_Res = new List<YaClientDataObj>();

            foreach (YaClientDataObj o_ in lo_)
            {
                lo_Res.Add(o_.MakeCopy());
            }

            return lo_Res;
        }

        /// <summary>
        /// 16 equals the base payload traced in GetBytes: 4 for type, 4 for action and 8 for the
        /// ID, without the 4-byte prefix.
        /// </summary>
        public virtual long GetSize()
        {
            return 8 * 2;
        }

    }
}
