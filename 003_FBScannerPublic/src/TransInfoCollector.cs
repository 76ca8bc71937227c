/*
 * Samples the transaction counters of one database on a timer and keeps the timestamped samples
 * until they are taken. Set fills the inherited connection fields. Start creates a timer that
 * calls OnTimer_Collector after one second and then every minute, and each tick that opens a
 * connection appends one Data. GetData drains the samples, while Stop ends the timer, takes a
 * final sample, closes the connection and returns the collected list.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace FBScannerPublic
{
	public class TransInfoCollector : Native_Connect
	{
		public class Data
		{
			public DateTime dtSampleTime;
			public string sDBFileName;
			public int iOIT;
			public int iOST;
			public int iOAT;
			public int iNext;
			public int iActive;

			public Data()
			{
				dtSampleTime = DateTime.MinValue;
				sDBFileName = "";
				iOIT = 0;
				iOST = 0;
				iOAT = 0;
				iNext = 0;
				iActive = 0;
			}

			public Data(Data o_)
			{
				dtSampleTime = o_.dtSampleTime;
				sDBFileName = o_.sDBFileName;
				iOIT = o_.iOIT;
				iOST = o_.iOST;
				iOAT = o_.iOAT;
				iNext = o_.iNext;
				iActive = o_.iActive;
			}

			public void SetDateNow()
			{
				dtSampleTime = MyHelper.Now;
			}
		}

		private Timer m_timerCollector = null;
		private bool m_bPaused = false;
		private List<Data> m_loData = new List<Data>();

		public TransInfoCollector(FBScannerPublic.Native_Connect.DenyOfServiceEventHandler eh_)
			: base()
		{
			if (eh_ == null)
			{
				throw new ArgumentNullException("eh_");
			}
			// A handler is required and is attached to the inherited deny-of-service event; the
			// matching exception during a tick is swallowed.
			OnDenyOfService += new DenyOfServiceEventHandler(eh_.Invoke);
		}

		public void Set(
			string s_Database,
			string s_UserName,
			string s_UserPassword,
			string s_DLL
			)
		{
			m_sDatabase = s_Database;
			m_sUserName = s_UserName;
			m_sUserPassword = s_UserPassword;
			m_sDLL = s_DLL;
		}

		public string sDatabase
		{
			get
			{
				return m_sDatabase;
			}
		}

		public void Start()
		{
			lock (this)
			{
				if (m_timerCollector != null)
				{
					return;
				}
				m_timerCollector = new System.Threading.Timer(OnTimer_Collector, this, 1000, 60000);
			}
		}

		public List<Data> Stop()
		{
			lock (this)
			{
				if (m_timerCollector == null)
				{
					return m_loData;
				}

				Timer o_Timer = m_timerCollector;
				o_Timer.Dispose();

				// The final sample runs on the calling thread while the lock is held and is
				// skipped if paused. The list returned is the live internal list, not a copy.
				OnTimer_Collector(null);

				Close();

				m_timerCollector = null;

				return m_loData;
			}
		}

		public void Pause()
		{
			m_bPaused = true;
		}

		public void Resume()
		{
			m_bPaused = false;
		}

		public void OnTimer_Collector(object state)
		{
			// Pause only silences ticks; the timer keeps firing.
			if (m_bPaused)
			{
				return;
			}

			try
			{
				if (!base.OpenConnect())
				{
					return;
				}

				Data o_Data = new Data();

				FBScannerTALRERIO_Wrapper.FBClient_DBInfo_TrCounters(
					m_iConnect,
					out o_Data.iOIT,
					out o_Data.iOST,
					out o_Data.iOAT,
					out o_Data.iNext,
					out o_Data.iActive);

				o_Data.SetDateNow();
				o_Data.sDBFileName = m_sDatabase;

				lock (m_loData)
				{
					m_loData.Add(o_Data);
				}
			}
			catch (Native_Connect.DenyOfServiceException )
			{
			}
			catch (Exception o_ex)
			{
				MyError.ErrorLog("Exception: " + o_ex);
			}
		}

		public bool GetData(ref List<Data> lo_Res)
		{
			lock (m_loData)
			{
				if (m_loData.Count == 0)
				{
					return false;
				}

				// With a null argument the internal list itself is handed over and replaced by a
				// new one; otherwise the samples are appended to the caller's list and the
				// internal one is cleared. Returns false when nothing was collected.
				if (lo_Res == null)
				{
					lo_Res = m_loData;
					m_loData = new List<Data>();
				}
				else
				{
					lo_Res.AddRange(m_loData);
					m_loData.Clear();
				}
			}

			if (lo_Res == null)
			{
				return false;
			}
			return (lo_Res.Count > 0);
		}
	}
}
