/*
 * Splits measured CPU time among the SQL statements that were active during a sampling interval,
 * in proportion to how long each one waited. Start records a starting clock, and each End adds the
 * elapsed clock to a running total, to the connection and to the statement. Unless the connection
 * is dedicated, End also merges the elapsed clock into a table of active statements.
 * OnCheckPerformance then swaps that table for an empty one and hands each entry its share of the
 * user and privileged CPU deltas.
 */
using System;

namespace FBScannerPublic
{
	public class CPUTimeProcessor
	{
		private	int				m_iWaitClockSUM;
		private	long			m_iStartClock;
		private	YaClientData	m_yaCDCurrent;
		/// <summary>
		/// Holds one entry per statement that was active since the last OnCheckPerformance. The
		/// entry's wait is the sum for that interval only, not the statement's lifetime total.
		/// </summary>
		private	YaCDHashTable	m_loActiveStatements	= new YaCDHashTable( 1);

		//--------------------------------------------------------------
		//--------------------------------------------------------------
		public CPUTimeProcessor()
		{
		}
		//--------------------------------------------------------------
		public int iWaitClockSUM
			{ get { return m_iWaitClockSUM; } }

		//--------------------------------------------------------------
		public void Start( YaClientData oCD_Current_Statement)
		{
			// End measures the elapsed clock from this point, so Start must be called first.
			m_iStartClock	= MyHelper.ClockNow64;
			m_yaCDCurrent	= oCD_Current_Statement;
		}
		//--------------------------------------------------------------
		public void End( ref YaClientData oCD_Current_Statement, ref YaClientData_Con oCD_Current_Connect, bool b_IsDedicated)
		{
			long iNow = 0;
			int iWaitClock=0;

			try
			{
				iNow = MyHelper.ClockNow64;
				// Convert.ToInt32 throws OverflowException if the difference exceeds int range;
				// the catch below logs it and nothing is accumulated.
				iWaitClock = Convert.ToInt32( iNow - m_iStartClock);

				// A zero or negative interval leaves the start clock where it was, so the next End
				// measures from the same starting point.
				if ( iWaitClock <= 0 )
					return;

				m_iWaitClockSUM += iWaitClock;
				oCD_Current_Connect.iWaitClock += iWaitClock;

				Process_Current_Statement( oCD_Current_Statement, iWaitClock, b_IsDedicated );

				// Moving the start clock forward lets repeated End calls without a new Start each
				// count only the time since the previous End.
				m_iStartClock = iNow;
			}
			catch( Exception e)
			{
				MyError.ErrorLog( "iNow=" + iNow.ToString() + ";\n" + "iWaitClock=" + iWaitClock.ToString() + ";\n" + e.ToString());
			}

		}
		//--------------------------------------------------------------
		private void Process_Current_Statement( YaClientData o_CD_Current_Statement, int i_WaitClock, bool b_IsDedicated	)
		{
			YaClientData oCD_Current = o_CD_Current_Statement;

			if ( oCD_Current == null )
				return;

			oCD_Current.iWaitClock += i_WaitClock;

			// Не отображаем активные sql-и для соединений, у которых активна только Dedicated-сопоставка
			//  (только в случае, когда нет активных statement-сопоставок) 

			if ( b_IsDedicated )
				return;

			// The table gets a fresh object carrying only this interval's wait, so the statement's
			// own cumulative iWaitClock is never changed by the merge.
			YaClientData oCD = new YaClientData( oCD_Current.iID, oCD_Current.iObjectType);
			oCD.iWaitClock = i_WaitClock;
			oCD.iStatement = oCD_Current.iStatement;
			// When the callback is run for an entry already in the table, it adds the new wait to
			// that entry, so waits for one statement are summed.
			m_loActiveStatements.Add( oCD, new YaCDHashTable.OnExistsItem(Process_Current_Statement_OnExistsItem));
		}
		//--------------------------------------------------------------
		public void Process_Current_Statement_OnExistsItem( ref YaClientData o_Exist, YaClientData o_Param		)
		{
			o_Exist.iWaitClock += o_Param.iWaitClock;
		}
		//--------------------------------------------------------------
		private class	OnCheckPerformance_Data
			{
				public	long	iWaitClockSUM;
				public	TimeSpan	ts_UserDelta;
				public	TimeSpan	ts_PrivilegedDelta;

				public	TimeSpan	tsURemainder;
				public	TimeSpan	tsPRemainder;
			};
		//--------------------------------------------------------------
		private bool ForEach_OnCheckPerformance_WaitClockSUM    ( YaClientData o_CD, object o_Param, int i_Idx, int i_Cnt	)
		{
			if ( o_CD == null )
				return false;

			OnCheckPerformance_Data oParam=(OnCheckPerformance_Data) o_Param;

			oParam.iWaitClockSUM += o_CD.iWaitClock ;
			return false;
		}
		//--------------------------------------------------------------
		private bool ForEach_OnCheckPerformance_SetCD    ( YaClientData o_CD, object o_Param, int i_Idx, int i_Cnt	)
		{
			if ( o_CD == null )
				return false;

			OnCheckPerformance_Data oParam=(OnCheckPerformance_Data) o_Param;

			// Every entry except the last gets delta * wait / sum. The last gets whatever remains,
			// so the shares add up exactly to the delta despite integer truncation. For example,
			// 100 ticks split over waits 1, 1, 1 gives 33, 33 and 34.
			if ( i_Idx < i_Cnt-1 )
			{
				long iWaitClock = o_CD.iWaitClock ;

				TimeSpan ts_CD_UserDelta           = new TimeSpan( oParam.ts_UserDelta.Ticks * iWaitClock / oParam.iWaitClockSUM)       ;
				TimeSpan ts_CD_PrivilegedDelta     = new TimeSpan( oParam.ts_PrivilegedDelta.Ticks * iWaitClock / oParam.iWaitClockSUM) ;

				o_CD.tsCPUTime_User       = ts_CD_UserDelta              ;
				o_CD.tsCPUTime_Privileged = ts_CD_PrivilegedDelta        ;

				oParam.tsURemainder -= ts_CD_UserDelta         ;
				oParam.tsPRemainder -= ts_CD_PrivilegedDelta   ;

			}
			else
			{
				o_CD.tsCPUTime_User       = oParam.tsURemainder;
				o_CD.tsCPUTime_Privileged = oParam.tsPRemainder;
			}

			return false;
		}
		//--------------------------------------------------------------
		public YaCDHashTable OnCheckPerformance(TimeSpan ts_UserDelta, TimeSpan ts_PrivilegedDelta)
		{
			// The table is detached and replaced before it is processed, so waits recorded from
			// now on go to the next interval.
			YaCDHashTable loReturn = m_loActiveStatements;

			m_loActiveStatements = new YaCDHashTable( 1);

			if ( loReturn.Count == 0 )
				return loReturn;

			OnCheckPerformance_Data  oParam=new OnCheckPerformance_Data() ;
			oParam.iWaitClockSUM=0;

			// The first pass totals the waits, because the second pass needs the sum as its
			// divisor.
			loReturn.ForEach( new YaCDHashTable.ForEachItem(ForEach_OnCheckPerformance_WaitClockSUM),	 oParam);

			oParam.tsURemainder = ts_UserDelta;
			oParam.tsPRemainder = ts_PrivilegedDelta;

			loReturn.ForEach( new YaCDHashTable.ForEachItem(ForEach_OnCheckPerformance_SetCD    ),	 oParam);

			return loReturn;
		}
		//--------------------------------------------------------------
		public	static	int	GetCPUUsage( TimeSpan ts_Now, TimeSpan	ts_Prev, long i_SystemClock	)
			{
				//	Раньше считал CPU просто как ( ts_Now - ts_Prev) / i_SystemClock.
				//  Далее я подумал, что не лишне бы возвращать процент.
				//  А так как Тики делются на 10 000 000 в секунду, то запись получилтсь сложная,
				//  так как пришлось домножать на 100 :)

				return  (int)((ts_Now.Ticks - ts_Prev.Ticks)*100/i_SystemClock/10000);
			}

		//--------------------------------------------------------------
		public void Clear( )
		{
			m_loActiveStatements = new YaCDHashTable( 1);
		}
		//--------------------------------------------------------------
		//--------------------------------------------------------------
	}
}
