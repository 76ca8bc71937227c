/*
 * Decodes a viewer reply from the receive buffer into a Data record holding server status fields
 * and a snapshot of client entries, passes it to OnReply subscribers, and sends connection-type
 * and acknowledgement messages back. The OnStreamIn_ReceiveData override creates a Data and has it
 * read fields in a fixed order from the parent's bufferIn, advancing one shared offset.
 * SendReplyToService then reports the outcome, using the record's snapshot ID.
 */
using System;
using System.Web;
using System.Windows.Forms;
namespace FBScannerPublic
{
	public class ViewerClientInstant : ViewerClientObj
	{
		/// <summary>
		/// Raised from OnStreamIn_ReceiveData_Reply only when at least one handler is attached.
		/// </summary>
		public event OnReplyDelegate OnReply;
		public class Data : ViewerClientObj.Data
		{
			public DateTime m_dtServerNow = MyHelper.Now;
			public Int32 m_iSize;
			public Int32 m_iCount;
			public Int32 m_iCountCon;
			public Int32 m_iCountTr;
			public Int32 m_iCountSt;
			public Int64 m_iSSID = 0;
			public Int32 m_iLogType = 0;
			public Int32 m_iServerStyle = 0;
			public Int64 m_iTrialTo;
			public Int64 m_iLicensedFrom;
			public Int64 m_iLicensedTo;
			public Int32 m_iFBProtocolVersinMax;
			public Int64 m_iClientTimeout;
			public Int64 m_iViewerRefreshTime;
			public YaCDSnapShot m_aoCDSnapShot;
			public Data()
			{
			}
			// a deep copy constructor:
			public Data(Data o_)
			{
				// all elements and newed stuff copied
				m_dtServerNow = o_.m_dtServerNow;
				m_iSize = o_.m_iSize;
				m_iCount = o_.m_iCount;
				m_iCountCon = o_.m_iCountCon;
				m_iCountTr = o_.m_iCountTr;
				m_iCountSt = o_.m_iCountSt;
				m_iSSID = o_.m_iSSID;
				m_iLogType = o_.m_iLogType;
				m_iServerStyle = o_.m_iServerStyle;
				m_iTrialTo = o_.m_iTrialTo;
				m_iLicensedFrom = o_.m_iLicensedFrom;
				m_iLicensedTo = o_.m_iLicensedTo;
				m_iFBProtocolVersinMax = o_.m_iFBProtocolVersinMax;
				m_iClientTimeout = o_.m_iClientTimeout;
				m_iViewerRefreshTime = o_.m_iViewerRefreshTime;
				// The snapshot is rebuilt through YaCDSnapShot's constructor instead of sharing
				// the source's reference; the other fields are value types.
				m_aoCDSnapShot = new YaCDSnapShot(o_.m_aoCDSnapShot);
			}
			/// <summary>
			/// Field order here is the wire order and differs from declaration order: SSID, log
			/// type and style come before the three counts. Each call advances i_Ofs, so reordering
			/// or inserting a read shifts every later field.
			/// </summary>
			public void OnStreamIn_ReceiveData(ViewerClientInstant o_Parent, ref Int32 i_Ofs)
			{
				m_dtServerNow = MyHelper.GetBytes_DateTime(o_Parent.bufferIn, ref i_Ofs);
				m_iSize = MyHelper.GetBytes_Int32(o_Parent.bufferIn, ref i_Ofs);
				m_iCount = MyHelper.GetBytes_Int32(o_Parent.bufferIn, ref i_Ofs);
				m_iSSID = MyHelper.GetBytes_Int64(o_Parent.bufferIn, ref i_Ofs);
				m_iLogType = MyHelper.GetBytes_Int32(o_Parent.bufferIn, ref i_Ofs);
				m_iServerStyle = MyHelper.GetBytes_Int32(o_Parent.bufferIn, ref i_Ofs);
				m_iCountCon = MyHelper.GetBytes_Int32(o_Parent.bufferIn, ref i_Ofs);
				m_iCountTr = MyHelper.GetBytes_Int32(o_Parent.bufferIn, ref i_Ofs);
				m_iCountSt = MyHelper.GetBytes_Int32(o_Parent.bufferIn, ref i_Ofs);
				m_iTrialTo = MyHelper.GetBytes_Int64(o_Parent.bufferIn, ref i_Ofs);
				m_iLicensedFrom = MyHelper.GetBytes_Int64(o_Parent.bufferIn, ref i_Ofs);
				m_iLicensedTo = MyHelper.GetBytes_Int64(o_Parent.bufferIn, ref i_Ofs);
				m_iFBProtocolVersinMax = MyHelper.GetBytes_Int32(o_Parent.bufferIn, ref i_Ofs);
				m_iClientTimeout = MyHelper.GetBytes_Int64(o_Parent.bufferIn, ref i_Ofs);
				m_iViewerRefreshTime = MyHelper.GetBytes_Int64(o_Parent.bufferIn, ref i_Ofs);
				// A received size equal to the buffer's capacity means the message may have been
				// cut off, so decoding stops before the client entries are read.
				if (o_Parent.bufferInSize == o_Parent.bufferIn.Length) // we filled up the whole thing
					throw new Exception("WARNING small buffer");
				m_aoCDSnapShot = new YaCDSnapShot();
				m_aoCDSnapShot.dtServer = m_dtServerNow;
				m_aoCDSnapShot.iID = m_iSSID;
				m_aoCDSnapShot.iLogType = m_iLogType;
				m_aoCDSnapShot.iServerStyle = m_iServerStyle;
				// Exactly m_iCount entries follow the header fields; a count of zero leaves
				// loClientData empty. m_iSize is read but not used to bound this loop.
				for (Int32 i = 0; i < m_iCount; i++)
				{
					m_aoCDSnapShot.loClientData.Add(YaClientData.MakeFromBuffer(o_Parent.bufferIn, ref i_Ofs));
				}
			}
		}
		public delegate void OnReplyDelegate(Data o_Data, bool b_Ok);
		public ViewerClientInstant(String s_ConnectionString)
			: base(s_ConnectionString)
		{
		}
		public ViewerClientInstant(String s_Server, String s_Password)
			: base(s_Server, s_Password)
		{
		}

		// overridden
		public override ViewerClientObj.Data OnStreamIn_ReceiveData(ref Int32 i_Ofs)
		{
			Data o_Data = new Data();
			o_Data.OnStreamIn_ReceiveData(this, ref i_Ofs);
			return o_Data;
		}
		// overridden
		public override void OnStreamIn_ReceiveData_Reply(ViewerClientObj.Data o_Data, bool b_Ok)
		{
			if (OnReply != null)
				OnReply((Data)o_Data, b_Ok);
		}
		// overridden
		public override void OnConnect_SendType()
		{
			// Announces this client's type with code 16 and a zero argument.
			SendData(16, 0L);
		}
		public virtual void SendReplyToService(Data o_Data, bool b_Ok)
		{
			// A failed reply sends 4131 with zero, while a successful one sends 4132 with the
			// snapshot's ID.
			if (b_Ok == false)
			{
				SendData(4131, 0L);
				// Marks the caller's Data as holding no valid snapshot ID.
				o_Data.m_iSSID = -1;
			}
			else
			{
				SendData(4132, o_Data.m_iSSID);
			}
		}
	}
}
