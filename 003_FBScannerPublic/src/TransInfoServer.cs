/*
 * Keeps one TransInfoCollector per database name in a locked Hashtable and runs them as one group.
 * Start, Stop, Pause and Resume pass each call on to every collector in the table. The m_bStarted
 * flag makes Start and Stop do nothing when repeated, and it decides whether a collector created
 * later is started at once. Samples from stopped or removed collectors wait in m_loTempForSave,
 * and the next GetData returns them ahead of the live collectors' data.
 */
using 
	System;
using
	System.Collections;
using
	System.Collections.Generic;

namespace FBScannerPublic
{
	internal class TransInfoServer
	{
		public TransInfoServer()
		{
		}

		/// <summary>
		/// CheckOn_Database hands these values to each collector it creates, so Set must come
		/// first; collectors created before a later Set keep their old values.
		/// </summary>
		public void Set( String s_UserName, String s_UserPassword, String s_DLL )
		{
			m_sUserName = s_UserName;
			m_sUserPassword = s_UserPassword;
			m_sDLL = s_DLL;
		}
		public String sUserName
		{
			get { return m_sUserName; }
		}
		public String sUserPassword
		{
			get { return m_sUserPassword; }
		}
		public String sDLL
		{
			get { return m_sDLL; }
		}

		// Hanya untuk dipanggil pada waktu AddFB awal, 
		//		atau pada waktu Reload Config
		public void Add( TransInfoCollector o_ )
		{
			lock ( m_ht )
			{
				// If a collector for the same database is already stored, it stays and o_ is
				// dropped; an added collector is not started here even when the server is running.
				TransInfoCollector o = ( TransInfoCollector )m_ht[ o_.sDatabase ];
				if ( o == null )
				{
					m_ht.Add( o_.sDatabase, o_ );
				}
			}

			return;
		}
		public TransInfoCollector CheckOn_Database( String s_Database )
		{
			TransInfoCollector o;
			lock ( m_ht )
			{
				o = ( TransInfoCollector )m_ht[ s_Database ];
				if ( o == null )
				{
					// A new collector gets the current deny-of-service handler and is started only
					// if the server is already running, so it matches the state of the others.
					o = new TransInfoCollector( m_ehDenyOfService );
					o.Set( s_Database, m_sUserName, m_sUserPassword, m_sDLL );
					m_ht.Add( o.sDatabase, o );
					if ( m_bStarted )
					{
						o.Start();
					}
				}
			}

			return o;
		}
		public TransInfoCollector RemoveOn_Database( String s_Database )
		{
			TransInfoCollector o;
			lock ( m_ht )
			{
				o = ( TransInfoCollector )m_ht[ s_Database ];
				if ( o == null )
				{
					return null;
				}
				// The stopped collector's data is kept in m_loTempForSave, so the next GetData
				// still returns it after the collector has left the table.
				m_loTempForSave.AddRange( o.Stop() );
				m_ht.Remove( s_Database );
			}

			return o;
		}

		/// <summary>
		/// Parked data goes in first, then each collector appends its own; the result is false when
		/// lo_Res ends up null or empty.
		/// </summary>
		public bool GetData( ref List< TransInfoCollector.Data > lo_Res )
		{
			lock ( m_ht )
			{
				if ( m_loTempForSave.Count > 0 )
				{
					if ( lo_Res == null )
					{
						lo_Res = new List< TransInfoCollector.Data >();
					}
					lo_Res.AddRange( m_loTempForSave );
					m_loTempForSave.Clear();
				}
				ICollection o_All = m_ht.Values;

				foreach ( TransInfoCollector o in o_All )
				{
					o.GetData( ref lo_Res );
				}
			}

			if ( lo_Res == null )
			{
				return false;
			}

			return lo_Res.Count > 0;
		}
		
		public TransInfoCollector AtOn_Database( String s_Database )
		{
			TransInfoCollector o;
			lock ( m_ht )
			{
				o = ( TransInfoCollector )m_ht[ s_Database ];
			}

			return o;
		}

		public void Start()
		{
			// Start and Stop take this lock before m_ht, and Pause and Resume use the same order.
			lock ( this )
			{
				if ( m_bStarted )
				{
					return;
				}

				lock ( m_ht )
				{
					ICollection o_All = m_ht.Values;
					foreach ( TransInfoCollector o in o_All )
					{
						o.Start();
					}
				}

				m_bStarted = true;
			}
		}
		public void Stop()
		{
			lock ( this )
			{
				if ( !m_bStarted )
				{
					return;
				}

				lock ( m_ht )
				{
					ICollection o_All = m_ht.Values;
					foreach ( TransInfoCollector o in o_All )
					{
						// The collector stays in m_ht, so its samples are taken out of it rather
						// than copied, or GetData would hand them out twice.
						o.Stop();
						o.GetData( ref m_loTempForSave );
					}
				}

				m_bStarted = false;
			}
		}

		public void Pause()
		{
			lock ( this )
			{
				// Unlike Start and Stop, this ignores m_bStarted and reaches every collector in
				// the table.
				lock ( m_ht )
				{
					ICollection o_All = m_ht.Values;
					foreach ( TransInfoCollector o in o_All )
					{
						o.Pause();
					}
				}
			}
		}
		public void Resume()
		{
			lock ( this )
			{
				lock ( m_ht )
				{
					ICollection o_All = m_ht.Values;
					foreach ( TransInfoCollector o in o_All )
					{
						o.Resume();
					}
				}
			}
		}

		public void SetDenyOfService( Native_Connect.DenyOfServiceEventHandler o_ )
		{
			m_ehDenyOfService = o_;
		}
		Native_Connect.DenyOfServiceEventHandler m_ehDenyOfService;

		bool m_bStarted;
		Hashtable m_ht = new Hashtable();
		/// <summary>
		/// Filled by Stop and RemoveOn_Database and emptied by GetData, always under the m_ht lock.
		/// </summary>
		List< TransInfoCollector.Data > m_loTempForSave = new List< TransInfoCollector.Data >();

		String m_sUserName;
		String m_sUserPassword;
		String m_sDLL;

	}
}
