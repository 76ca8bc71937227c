/*
 * Turns statement-describe data from the server into two ordered parameter lists and derives the
 * byte size of one output row. loIn holds bind (input) parameters and loOut holds select (result)
 * columns. SetBytes reads an info buffer by calling SetBytes_ListParam once per section, which
 * calls SetBytes_Param once per described variable. SetBytesFromBLR instead builds one list from a
 * BLR message through the base class item reader. SetBytes, and CopyList or SetBytesFromBLR on the
 * output side, finish with SetOut_RowSize.
 */
using System;
using System.Collections.Generic;

namespace FBScannerPublic
{
	/// <summary>
	/// One described variable: the base item holds its SQL type, subtype, scale and length, and
	/// this class adds its 1-based position and four names, empty until parsed.
	/// </summary>
	public class StatementParam : YaClientRequest.Item
	{
		public Int16 iNumber;

		public String sField_Name;
		public String sRel_Name;
		public String sOwn_Name;
		public String sAlias_Name;

		public StatementParam()
			: base()
		{
			iNumber = 0;

			sField_Name = "";
			sRel_Name = "";
			sOwn_Name = "";
			sAlias_Name = "";
		}

		public StatementParam(
			StatementParam o_
			)
			: base(o_)
		{
			iNumber = o_.iNumber;

			sField_Name = o_.sField_Name;
			sRel_Name = o_.sRel_Name;
			sOwn_Name = o_.sOwn_Name;
			sAlias_Name = o_.sAlias_Name;
		}

		public StatementParam(
			YaClientRequest.Item o_
			)
			: base(o_)
		{
			iNumber = 0;

			sField_Name = "";
			sRel_Name = "";
			sOwn_Name = "";
			sAlias_Name = "";
		}

		/// <summary>
		/// Symmetric and Yaffil protocols are always compact; the IB protocol is compact only when
		/// the given subtype says the list holds no VARCHAR (VARCHAR_NOT_EXISTS).
		/// </summary>
		public override bool IsCompact(YaClientProtocol o_Protocol, YaClientRequest.ItemList.SUB_TYPE e_SubType)
		{
			bool b_Res = o_Protocol.bIsSymmetricProtocol || o_Protocol.bIsYaffilProtocol || 
				(o_Protocol.bIsIBProtocol && (e_SubType == YaClientRequest.ItemList.SUB_TYPE.VARCHAR_NOT_EXISTS));
			return b_Res;
		}
	}

	public class StatementParamList : List<StatementParam>
	{
		public YaClientRequest.ItemList.SUB_TYPE eSubType
		{
			get
			{
				return m_eSubType;
			}
			set
			{
				m_eSubType = value;
			}
		}

		private YaClientRequest.ItemList.SUB_TYPE m_eSubType = YaClientRequest.ItemList.SUB_TYPE.NOT_SET;
	}

	public class StatementParams : YaClientRequest
	{
		public StatementParamList loIn = new StatementParamList();
		public StatementParamList loOut = new StatementParamList();

		private int m_iOut_RowSize = 0;

		public StatementParams() : base()
		{
		}

		public void Clear()
		{
			loIn.Clear();
			loOut.Clear();
		}

		public int iOut_RowSize
		{
			get
			{
				return m_iOut_RowSize;
			}
		}

		/// <summary>
		/// Deep-copies both lists item by item and the row size; a null source gives empty lists.
		/// The lists' eSubType flags are not copied and stay NOT_SET.
		/// </summary>
		public StatementParams(StatementParams o_)
			: base()
		{
			loIn.Clear();
			loOut.Clear();

			if (o_ != null)
			{
				foreach (StatementParam o_Item in o_.loIn)
				{
					loIn.Add(new StatementParam(o_Item));
				}
				foreach (StatementParam o_Item in o_.loOut)
				{
					loOut.Add(new StatementParam(o_Item));
				}

				m_iOut_RowSize = o_.iOut_RowSize;
			}
		}

		/// <summary>
		/// The last readable index is i_Size + i_Offset - 1, so offset 4 and size 20 give 23. The
		/// first SetBytes_ListParam call parses the select section and stops on the bind marker
		/// without consuming it. The second call resumes there for the bind section, so a buffer
		/// with bind before select fails.
		/// </summary>
		public bool SetBytes( 
			byte[] ab_CString, 
			int i_Size, 
			int i_Offset,
			bool b_ClearParams, 
			bool b_ClearResults,
			YaClientProtocol o_Protocol,
			Item.ErrorDelegate ed_
			)
		{
			int i_Ofs = i_Offset;

			if (b_ClearParams)
			{
				loIn.Clear();
			}
			if (b_ClearResults)
			{
				loOut.Clear();
			}

			if (!SetBytes_ListParam(ab_CString, i_Size + i_Offset - 1, ref i_Ofs, ed_))
			{
				return false;
			}

			if (!SetBytes_ListParam(ab_CString, i_Size + i_Offset - 1, ref i_Ofs, ed_))
			{
				return false;
			}

			SetOut_RowSize(o_Protocol);

			return true;
		}

		/// <summary>
		/// Reads header items until a select or bind marker has chosen the list and describe_vars
		/// has given its count. It then fills that list one variable at a time. Returns true at
		/// isc_info_end or at a following bind marker, and leaves i_Ofs on the first unread byte.
		/// </summary>
		public bool SetBytes_ListParam(
			byte[] ab_CString,
			int i_EndPos,
			ref int i_Ofs,
			Item.ErrorDelegate ed_
			)
		{
			if (i_Ofs > i_EndPos)
			{
				return true;
			}

			ISC_INFO_SQL eCmd = ISC_INFO_SQL.isc_info_sql__last;
			Int16 iCmdLen = 0;
			int i_Count = 0;
			List<StatementParam> lo = null;

			while (
				(i_Ofs <= i_EndPos) &&
				!(
					(eCmd == ISC_INFO_SQL.isc_info_sql_describe_vars) &&
					(lo != null)))
			{
				eCmd = (ISC_INFO_SQL)ab_CString[i_Ofs++];

				switch (eCmd)
				{
				case ISC_INFO_SQL.isc_info_end:
					return true;
				case ISC_INFO_SQL.isc_info_sql_stmt_type:
					{
						if (i_Ofs + 5 > i_EndPos)
						{
							return false;
						}
						iCmdLen = MyHelper.GetBytes_Int16(ab_CString, ref i_Ofs);
						if (iCmdLen != 4)
						{
							MyError.ErrorLog("SetBytes_ListParam (iCmdLen!=4) eCmd=" + eCmd.ToString()
								+ " iCmdLen=" + iCmdLen.ToString()
								);
						}
						Int32 i_Stmt_Type = MyHelper.GetBytes_Int32(ab_CString, ref i_Ofs);
						break;
					}
				case ISC_INFO_SQL.isc_info_sql_describe_vars:
					{
						if (i_Ofs + 5 > i_EndPos)
						{
							return false;
						}
						iCmdLen = MyHelper.GetBytes_Int16(ab_CString, ref i_Ofs);
						if (iCmdLen != 4)
						{
							MyError.ErrorLog("SetBytes_ListParam (iCmdLen!=4) eCmd=" + eCmd.ToString()
								+ " iCmdLen=" + iCmdLen.ToString()
								);
						}
						i_Count = MyHelper.GetBytes_Int32(ab_CString, ref i_Ofs);
						// parameter numbers (isc_info_sql_sqlda_seq) are 16-bit values
						if (i_Count > Int16.MaxValue)
						{
							i_Count = Int16.MaxValue;
						}
						break;
					}
				case ISC_INFO_SQL.isc_info_sql_select:
					lo = loOut;
					break;
				case ISC_INFO_SQL.isc_info_sql_bind:
					lo = loIn;
					break;
				case ISC_INFO_SQL.isc_info_truncated:
					return false;
				default:
					// Unknown header codes are reported through ed_ with the flag false and
					// skipped as a single byte; no length is read for them.
					if (ed_ != null)
					{
						ed_("[INFO] SetBytes_ListParam default 1 eCmd=" + eCmd.ToString(), false);
					}
					MyError.ErrorLog("SetBytes_ListParam default 1 eCmd=" + eCmd.ToString()
						);
					break;
				}
			}

			// No select or bind marker was found, so this is reported with the flag true and the
			// parse fails.
			if (lo == null)
			{
				if (ed_ != null)
				{
					ed_("[INFO] SetBytes_ListParam (lo == null) eCmd=" + eCmd.ToString(), true);
				}
				return false;
			}

			// Pads with blank parameters or trims from the end to exactly i_Count slots; for
			// example, 3 entries and a count of 5 give two blanks. Kept entries are overwritten
			// only when a variable with that number is parsed.
			while (lo.Count < i_Count)
			{
				lo.Add(new StatementParam());
			}
			while (lo.Count > i_Count)
			{
				lo.RemoveAt(lo.Count - 1);
			}

			// describe_end means one variable was stored and another may follow; any code not
			// listed below ends in failure.
			while (true)
			{
				eCmd = SetBytes_Param(ab_CString, i_EndPos, ref i_Ofs, ref lo, ed_);

				switch (eCmd)
				{
				case ISC_INFO_SQL.isc_info_end:
					return true;
				case ISC_INFO_SQL.isc_info_sql_describe_end:
					continue;
				case ISC_INFO_SQL.isc_info_sql_select:
					return false;
				case ISC_INFO_SQL.isc_info_sql_bind:
					return true;
				case ISC_INFO_SQL.isc_info_error:
					return false;
				case ISC_INFO_SQL.isc_info_truncated:
					return false;
				}

				break;
			}

			return false;
		}

		/// <summary>
		/// Parses one variable block, which must start with isc_info_sql_sqlda_seq; any other first
		/// byte is returned unread for the caller. A numeric item is a 2-byte length followed by a
		/// value read through a temporary offset, after which i_Ofs skips the stated length. String
		/// readers advance i_Ofs themselves, so their length is 0.
		/// </summary>
		public ISC_INFO_SQL SetBytes_Param(
			byte[] ab_CString,
			int i_EndPos,
			ref int i_Ofs,
			ref List<StatementParam> lo_Param,
			Item.ErrorDelegate ed_
			)
		{

			if (i_Ofs > i_EndPos)
			{
				return ISC_INFO_SQL.isc_info_truncated;
			}

			ISC_INFO_SQL eCmd = (ISC_INFO_SQL)ab_CString[i_Ofs];
			if (eCmd != ISC_INFO_SQL.isc_info_sql_sqlda_seq)
			{
				return eCmd;
			}

			Int16 iCmdLen = 0;
			StatementParam op = new StatementParam();

			while (i_Ofs <= i_EndPos)
			{
				eCmd = (ISC_INFO_SQL)ab_CString[i_Ofs++];

				switch (eCmd)
				{
				case ISC_INFO_SQL.isc_info_sql_describe_end:
					// Numbers are 1-based, so iNumber 3 in a 5-slot list goes to index 2. A number
					// of 0 or one above the list size is dropped without error.
					if (op.iNumber > 0)
					{
						if (op.iNumber > lo_Param.Count)
						{
							return eCmd;
						}
						lo_Param[op.iNumber - 1] = op;
					}
					return eCmd;
				case ISC_INFO_SQL.isc_info_truncated:
					return eCmd;
				case ISC_INFO_SQL.isc_info_sql_describe_vars:
				case ISC_INFO_SQL.isc_info_sql_sqlda_seq:
				case ISC_INFO_SQL.isc_info_sql_type:
				case ISC_INFO_SQL.isc_info_sql_sub_type:
				case ISC_INFO_SQL.isc_info_sql_scale:
				case ISC_INFO_SQL.isc_info_sql_length:
					if (i_Ofs + 4 > i_EndPos)
					{
						return ISC_INFO_SQL.isc_info_truncated;
					}
					iCmdLen = MyHelper.GetBytes_Int16(ab_CString, ref i_Ofs);
					break;
				case ISC_INFO_SQL.isc_info_sql_field:
				case ISC_INFO_SQL.isc_info_sql_relation:
				case ISC_INFO_SQL.isc_info_sql_owner:
				case ISC_INFO_SQL.isc_info_sql_alias:
				case ISC_INFO_SQL.isc_info_sql_relation_alias:
					iCmdLen = 0;
					break;
				default:
					iCmdLen = 0;
					break;
				}

				{
					int i_Ofs_Tmp = i_Ofs;

					switch (eCmd)
					{
					case ISC_INFO_SQL.isc_info_sql_sqlda_seq:
						op.iNumber = MyHelper.GetBytes_Int16(ab_CString, ref i_Ofs_Tmp);
						break;
					case ISC_INFO_SQL.isc_info_sql_type:
						op.eSQL_Type = (SQL_TYPE)MyHelper.GetBytes_Int16(ab_CString, ref i_Ofs_Tmp);
						break;
					case ISC_INFO_SQL.isc_info_sql_sub_type:
						op.iSQL_Sub_Type = MyHelper.GetBytes_Int16(ab_CString, ref i_Ofs_Tmp);
						break;
					case ISC_INFO_SQL.isc_info_sql_scale:
						op.iSQL_Scale = MyHelper.GetBytes_Int16(ab_CString, ref i_Ofs_Tmp);
						break;
					case ISC_INFO_SQL.isc_info_sql_length:
						op.iSQL_Len = MyHelper.GetBytes_UInt16(ab_CString, ref i_Ofs_Tmp);
						break;
					case ISC_INFO_SQL.isc_info_sql_field:
						op.sField_Name = MyHelper.GetBytes_String16_1(ab_CString, ref i_Ofs);
						break;
					case ISC_INFO_SQL.isc_info_sql_relation:
						op.sRel_Name = MyHelper.GetBytes_String16_1(ab_CString, ref i_Ofs);
						break;
					case ISC_INFO_SQL.isc_info_sql_owner:
						op.sOwn_Name = MyHelper.GetBytes_String16_1(ab_CString, ref i_Ofs);
						break;
					case ISC_INFO_SQL.isc_info_sql_alias:
						op.sAlias_Name = MyHelper.GetBytes_String16_1(ab_CString, ref i_Ofs);
						break;
					case ISC_INFO_SQL.isc_info_sql_relation_alias:
						{
							String sAliasName = MyHelper.GetBytes_String16_1(ab_CString, ref i_Ofs);
							break;
						}
					// Any code without a handler here is logged and thrown, which ends the whole
					// parse.
					default:
						MyError.ErrorLog("SetBytes_Param default eCmd=" + eCmd.ToString()
							);
						throw new Exception(
							"[BUGCHECK] SetBytes_Param default eCmd=" + eCmd.ToString());
					}
				}

				i_Ofs += iCmdLen;
			}

			return ISC_INFO_SQL.isc_info_error;
		}

		/// <summary>
		/// Rebuilds one list (input if b_In) from a BLR message; a zero size leaves it unchanged.
		/// The header is a 4-byte value that must match one of two accepted values, then a 2-byte
		/// count that is halved, so 6 gives 3 items. If an item fails, the items already added stay
		/// and the flag may remain NOT_SET.
		/// </summary>
		public bool SetBytesFromBLR(byte[] ab_CString, 
			int i_Size, 
			int i_Offset,
			bool b_In,
			YaClientProtocol o_Protocol,
			Item.ErrorDelegate ed_
			)
		{
			if (i_Size == 0)
			{
				return true;
			}

			int i_Ofs = i_Offset;
			int iID = MyHelper.GetBytes_Int32(ab_CString, ref i_Ofs);

			if ((iID != 262660) && (iID != 262661))
			{
				return false;
			}

			Int16 iBLR_Length = MyHelper.GetBytes_Int16(ab_CString, ref i_Ofs);
			iBLR_Length /= 2;

			StatementParamList lo = b_In ? loIn : loOut;
			lo.Clear();
			lo.eSubType = YaClientRequest.ItemList.SUB_TYPE.NOT_SET;

			for (int i = 0; i < iBLR_Length; i++)
			{
				StatementParam op_New = SetBytes_ParamFromBLR(ab_CString,
					i_Size + i_Offset,
					ref i_Ofs,
					ed_,
					o_Protocol.bIsIBServer);

				if (op_New == null)
				{
					return false;
				}

				// One VARCHAR item marks the list VARCHAR_EXISTS; a list with none becomes
				// VARCHAR_NOT_EXISTS after the loop.
				switch (op_New.eSQL_Type)
				{
				case SQL_TYPE.SQL_VARYING:
				case SQL_TYPE.SQL_VARYING_NULLABLE:
					lo.eSubType = YaClientRequest.ItemList.SUB_TYPE.VARCHAR_EXISTS;
					break;
				}

				lo.Add(op_New);
			}

			if (lo.eSubType == YaClientRequest.ItemList.SUB_TYPE.NOT_SET)
			{
				lo.eSubType = YaClientRequest.ItemList.SUB_TYPE.VARCHAR_NOT_EXISTS;
			}

			if (!b_In)
			{
				SetOut_RowSize(o_Protocol);
			}

			return true;
		}

		/// <summary>
		/// Wraps one base-class item with no number or names and skips the two bytes after it; the
		/// method is virtual so a subclass can change this.
		/// </summary>
		public virtual StatementParam SetBytes_ParamFromBLR( 
			byte[] ab_CString,
			int i_EndPos,
			ref int i_Ofs,
			Item.ErrorDelegate ed_,
			bool b_ServerIB
			)
		{
			Item o_Item = SetBytes_ItemFromBLR(ab_CString, i_EndPos, ref i_Ofs, ed_, b_ServerIB);
			if (o_Item == null)
			{
				return null;
			}

			StatementParam op_New = new StatementParam(o_Item);

			i_Ofs += 2;

			return op_New;
		}

		/// <summary>
		/// Replaces one side with deep copies of lo_'s matching list and its VARCHAR flag; copying
		/// the output side also recomputes the row size.
		/// </summary>
		public void CopyList(StatementParams lo_, bool b_In, YaClientProtocol o_Protocol)
		{
			StatementParamList lo = b_In ? loIn : loOut;
			StatementParamList loFrom = b_In ? lo_.loIn : lo_.loOut;

			lo.Clear();
			lo.eSubType = loFrom.eSubType;
			foreach (StatementParam op in loFrom)
			{
				lo.Add(new StatementParam(op));
			}

			if (!b_In)
			{
				SetOut_RowSize(o_Protocol);
			}
		}

		public String TraceInfo()
		{
			string s_Res = "";

			if (loIn != null)
			{
				s_Res += "; loIn = " + loIn.Count;

				int i_S = 0;
				foreach (StatementParam o_Param in loIn)
				{
					i_S += o_Param.sAlias_Name.Length;
					i_S += o_Param.sField_Name.Length;
					i_S += o_Param.sOwn_Name.Length;
					i_S += o_Param.sRel_Name.Length;
				}

				s_Res += "; S = " + i_S;
			}

			if (loOut != null)
			{
				s_Res += "; loOut = " + loOut.Count;

				int i_S = 0;
				foreach (StatementParam o_Param in loOut)
				{
					i_S += o_Param.sAlias_Name.Length;
					i_S += o_Param.sField_Name.Length;
					i_S += o_Param.sOwn_Name.Length;
					i_S += o_Param.sRel_Name.Length;
				}

				s_Res += "; S = " + i_S;
			}

			return s_Res;
		}

		// http://www.firebirdsql.org/quickstart/op_info_response.html
		private void SetOut_RowSize(YaClientProtocol o_Protocol)
		{
			// Walks the output columns in order, aligning each start to the column's pad size. It
			// then adds the column's length plus two bytes, and two more for VARYING types. For
			// example, row size 6 and pad size 4 give padding (4 - 6) & 3 = 2, so the column
			// starts at 8.
			int i_RowSize = 0;

			foreach (StatementParam op_Result in loOut)
			{
				int i_RowSizeBase = op_Result.GetPadSize(true, o_Protocol);
				Int32 i_Padding = i_RowSizeBase - i_RowSize;
				i_Padding = i_Padding & (i_RowSizeBase - 1);	// (lowest bits of rowsize, so (align(rowsize) - rowsize) == i_Padding
				if (i_Padding != 0)
				{
					i_RowSize += i_Padding;
				}

				i_RowSize += op_Result.iSQL_Len;
				i_RowSize += 2;
				switch (op_Result.eSQL_Type)
				{
				case SQL_TYPE.SQL_VARYING:
				case SQL_TYPE.SQL_VARYING_NULLABLE:
					i_RowSize += 2;
					break;
				}
			}

			// Rounds the total up to a multiple of 4. Since - binds tighter than &, this is (4 -
			// size) & 3, so 13 gives 3 and a 16-byte row. A list with no columns gives 0.
			int i_RowNullShift = 4;
			int i_PaddingRowNullShift = i_RowNullShift - i_RowSize & (i_RowNullShift - 1);
			if (i_PaddingRowNullShift != 0)
			{
				i_RowSize += i_PaddingRowNullShift;
			}

			m_iOut_RowSize = i_RowSize;
		}
	}
}
