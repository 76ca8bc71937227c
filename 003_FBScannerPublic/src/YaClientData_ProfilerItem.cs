/*
 * Holds profiling figures for one SQL command on a connection, as object type 6 built on the
 * connection record. The statement constructor takes the command bytes and the statement's CPU
 * times and starts the totals and extremes from scratch. CPUTime_Add then adds each run's user and
 * privileged time into the totals and updates the minimum and maximum of each. GetBytes_Fill and
 * SetBytes_Fill write and read the same field layout after the base part, and CopyFrom and
 * MakeCopy carry the figures between instances.
 */
using
	System;
using
	System.Text;

namespace FBScannerPublic
{
	public class YaClientData_ProfilerItem : YaClientData_Con
	{
		public YaClientData_ProfilerItem() : base( 0, 6 )
		{
			m_iCount = 0;
			m_tsCPUTime_Priv_Total = new TimeSpan();
			m_tsCPUTime_User_Total = new TimeSpan();
			m_tsCPUTime_Priv_Min = new TimeSpan();
			m_tsCPUTime_User_Min = new TimeSpan();
			m_tsCPUTime_Priv_Max = new TimeSpan();
			m_tsCPUTime_User_Max = new TimeSpan();

			m_sCommand = null;
		}
		public YaClientData_ProfilerItem( YaClientData_ProfilerItem o_ ) : base( o_ )
		{
			m_iObjectType = 6;
		}
		public YaClientData_ProfilerItem( YaClientData_Con o_Con,
			YaClientData o_Stmt ) : base( o_Con )
		{
			// Each item gets a new ID. Its own CPU times come from the statement, while the count
			// and totals start at zero.
			m_iID = FBScannerLogServer.GEN_ID__Mem();

			m_iObjectType = 6;

			m_iCount = 0;
			m_tsCPUTime_Privileged = o_Stmt.tsCPUTime_Privileged;
			m_tsCPUTime_User = o_Stmt.tsCPUTime_User;

			m_tsCPUTime_Priv_Total = new TimeSpan();
			m_tsCPUTime_User_Total = new TimeSpan();
			// The minimums start above any time, so the first CPUTime_Add sets them.
			m_tsCPUTime_Priv_Min = TimeSpan.MaxValue;
			m_tsCPUTime_User_Min = TimeSpan.MaxValue;
			m_tsCPUTime_Priv_Max = new TimeSpan();
			m_tsCPUTime_User_Max = new TimeSpan();

			// The parameter-free command text is used when present, otherwise the full command;
			// both the bytes and the decoded string are kept.
			Byte[] temp = o_Stmt.abCommandNoParam;
			if ( temp == null )
			{
				temp = o_Stmt.abCommand;
			}
			abCommand = temp;
			m_sCommand = MyHelper.GetString( temp );
		}

		public override void CopyFrom( YaClientData o_ )
		{
			base.CopyFrom( o_ );

			// The profiler fields are copied only when the source reports type 6; for any other
			// type, only the base part is copied.
			if ( o_.iObjectType == 6 )
			{
				CopyFrom( ( YaClientData_ProfilerItem ) o_ );
			}
		}
		public virtual void CopyFrom( YaClientData_ProfilerItem o_ )
		{
			m_iCount = o_.m_iCount;
			m_tsCPUTime_Priv_Total = o_.m_tsCPUTime_Priv_Total;
			m_tsCPUTime_User_Total = o_.m_tsCPUTime_User_Total;
			m_tsCPUTime_Priv_Min = o_.m_tsCPUTime_Priv_Min;
			m_tsCPUTime_User_Min = o_.m_tsCPUTime_User_Min;
			m_tsCPUTime_Priv_Max = o_.m_tsCPUTime_Priv_Max;
			m_tsCPUTime_User_Max = o_.m_tsCPUTime_User_Max;
			m_sCommand = o_.m_sCommand;
		}

		public override YaClientDataObj MakeCopy( int i_Action )
		{
			YaClientData_ProfilerItem o = new YaClientData_ProfilerItem( this );
			// The copy is the same as MakeCopy() except that it carries the given action.
			o.iAction = i_Action;
			return o;
		}

		public override YaClientDataObj MakeCopy()
		{
			return new YaClientData_ProfilerItem( this );
		}

		public int iCount
		{
			get { return m_iCount; }
			set { m_iCount = value; }
		}
		public TimeSpan tsCPUTime_Priv_Total
		{
			get { return m_tsCPUTime_Priv_Total; }
			set { m_tsCPUTime_Priv_Total = value; }
		}
		public TimeSpan tsCPUTime_User_Total
		{
			get { return m_tsCPUTime_User_Total; }
			set { m_tsCPUTime_User_Total = value; }
		}
		public TimeSpan tsCPUTime_User_Min
		{
			get { return m_tsCPUTime_User_Min; }
			set { m_tsCPUTime_User_Min = value; }
		}
		public TimeSpan tsCPUTime_Priv_Min
		{
			get { return m_tsCPUTime_Priv_Min; }
			set { m_tsCPUTime_Priv_Min = value; }
		}
		public TimeSpan tsCPUTime_User_Max
		{
			get { return m_tsCPUTime_User_Max; }
			set { m_tsCPUTime_User_Max = value; }
		}
		public TimeSpan tsCPUTime_Priv_Max
		{
			get { return m_tsCPUTime_Priv_Max; }
			set { m_tsCPUTime_Priv_Max = value; }
		}

		/// <summary>
		/// Example after the statement constructor: adding user 5 ms gives total 5, min 5 and max
		/// 5; adding user 3 ms next gives total 8, min 3 and max 5. The privileged fields change
		/// the same way.
		/// </summary>
		public void CPUTime_Add( TimeSpan ts_User, TimeSpan ts_Priv )
		{
			m_tsCPUTime_User_Total += ts_User;
			m_tsCPUTime_Priv_Total += ts_Priv;

			if ( m_tsCPUTime_Priv_Min.Ticks > ts_Priv.Ticks )
			{
				m_tsCPUTime_Priv_Min = ts_Priv;
			}
			if ( m_tsCPUTime_User_Min.Ticks > ts_User.Ticks )
			{
				m_tsCPUTime_User_Min = ts_User;
			}

			if ( m_tsCPUTime_Priv_Max.Ticks < ts_Priv.Ticks )
			{
				m_tsCPUTime_Priv_Max = ts_Priv;
			}
			if ( m_tsCPUTime_User_Max.Ticks < ts_User.Ticks )
			{
				m_tsCPUTime_User_Max = ts_User;
			}

		}
		/// <summary>
		/// A tick is 100 ns, so user 5 ms (50,000) plus privileged 2 ms (20,000) gives 70,000.
		/// </summary>
		public long iCPUTime_Total
		{
			get { return m_tsCPUTime_User_Total.Ticks + m_tsCPUTime_Priv_Total.Ticks; }
		}

		public override String sCommand
		{
			get { return m_sCommand; }
		}

		/// <summary>
		/// After the base part, written as type 1, come the count as a 4-byte int and six 8-byte
		/// tick values: privileged and user total, then min, then max. That is 52 bytes, followed
		/// by the command with its size. SetBytes_Fill reads this exact order, so the two must
		/// change together. Any type other than 6 throws.
		/// </summary>
		public override bool GetBytes_Fill( int i_ObjectType, ref int i_Ofs )
		{
			if ( i_ObjectType == 6 )
			{
				base.GetBytes_Fill( 1, ref i_Ofs );

				GetBytes( BitConverter.GetBytes( m_iCount ), ref i_Ofs );
				GetBytes( BitConverter.GetBytes( m_tsCPUTime_Priv_Total.Ticks ), ref i_Ofs );
				GetBytes( BitConverter.GetBytes( m_tsCPUTime_User_Total.Ticks ), ref i_Ofs );
				GetBytes( BitConverter.GetBytes( m_tsCPUTime_Priv_Min.Ticks ), ref i_Ofs );
				GetBytes( BitConverter.GetBytes( m_tsCPUTime_User_Min.Ticks ), ref i_Ofs );
				GetBytes( BitConverter.GetBytes( m_tsCPUTime_Priv_Max.Ticks ), ref i_Ofs );
				GetBytes( BitConverter.GetBytes( m_tsCPUTime_User_Max.Ticks ), ref i_Ofs );
				GetBytes( MyHelper.GetBytesWithSize( m_abCommand ), ref i_Ofs );

				return true;
			}
			throw new Exception( "YaClientData_ProfilerItem.GetBytes_Fill.i_ObjectType = " + i_ObjectType );
		}
		public override void SetBytes( Byte[] ab_ )
		{
			SetBytes( ab_, 0 );
		}

		public override void SetBytes_Fill( int i_ObjectType, Byte[] ab_, ref int i_Ofs )
		{
			base.SetBytes_Fill( 1, ab_, ref i_Ofs );

			// The check uses the object's own type field after the base part is read, and
			// i_ObjectType is not used.
			if ( m_iObjectType == 6 )
			{
				m_iCount = MyHelper.GetBytes_Int32( ab_, ref i_Ofs );
				m_tsCPUTime_Priv_Total = MyHelper.GetBytes_TimeSpan( ab_, ref i_Ofs );
				m_tsCPUTime_User_Total = MyHelper.GetBytes_TimeSpan( ab_, ref i_Ofs );
				m_tsCPUTime_Priv_Min = MyHelper.GetBytes_TimeSpan( ab_, ref i_Ofs );
				m_tsCPUTime_User_Min = MyHelper.GetBytes_TimeSpan( ab_, ref i_Ofs );
				m_tsCPUTime_Priv_Max = MyHelper.GetBytes_TimeSpan( ab_, ref i_Ofs );
				m_tsCPUTime_User_Max = MyHelper.GetBytes_TimeSpan( ab_, ref i_Ofs );
				m_abCommand = MyHelper.GetBytes_Bytes( ab_, ref i_Ofs );
				// m_sCommand is rebuilt from the bytes just read, so sCommand matches the loaded
				// command.
				m_sCommand = MyHelper.GetString( m_abCommand );
			}
			else
			{
				throw new Exception( "YaClientData_ProfilerItem.SetBytes_Fill.this.m_iObjectType = " + m_iObjectType );
			}

			return;
		}

		int m_iCount;
		TimeSpan m_tsCPUTime_Priv_Total;
		TimeSpan m_tsCPUTime_User_Total;
		TimeSpan m_tsCPUTime_Priv_Min;
		TimeSpan m_tsCPUTime_User_Min;
		TimeSpan m_tsCPUTime_Priv_Max;
		TimeSpan m_tsCPUTime_User_Max;

		String m_sCommand;

	}
}
