/*
 * Holds a query-replacement record: an original query text and its replacement. The replacement is
 * kept as a Result that carries both the string and a length-prefixed byte buffer. Objects are
 * copied through CopyFrom and MakeCopy and compared by the two query strings. GetBytes_Fill and
 * SetBytes_Fill serialize them to and from bytes in one fixed field order. A CRC32 of the original
 * query is computed lazily and cached until sOriginalQuery changes; the setters and the CRC getter
 * lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace FBScannerPublic
{
	#region data-store

	/*
	 *  CREATE TABLE LOG_QUERY_REPLACEMENT (
	 *		RDB$ID INTEGER NOT NULL 
	 *		,RDB$ORIGINAL_QUERY BLOB SUB_TYPE 1 CHARACTER SET OCTETS
	 *		,RDB$REPLACED_QUERY BLOB SUB_TYPE 1 CHARACTER SET OCTETS
	 *		,RDB$RESULT VARCHAR(31)
	 *		,RDB$COMMENT varchar(31)
	 *	);
	 *	
	 *	ALTER TABLE LOG_QUERY_REPLACEMENT ADD CONSTRAINT PK_RDB_QUERY_REPLACEMENT PRIMARY KEY (RDB$ID);
	 *
	 */
	#endregion

	[XmlType("QueryReplacement")]
	public class YaClientData_QueryReplacement: YaClientDataObj
	{
		#region data-store

		private string m_sOriginalQuery = "";
		private Result m_oReplacedQuery;

		[XmlIgnore]
		private byte[] m_abReplacedQuery;
		[XmlIgnore]
		private uint? m_uiCRCHash = null;

		#endregion

		#region initialize
		public YaClientData_QueryReplacement(long i_ID) :
			base(i_ID, (int)YaClientData.EObjectType.QueryReplacement)
		{
		}
		public YaClientData_QueryReplacement():
			base(0, (int)YaClientData.EObjectType.QueryReplacement)
		{
		}

		public YaClientData_QueryReplacement(YaClientData_QueryReplacement o_):
			base((YaClientDataObj)o_)
		{
			this.m_iObjectType = (int)YaClientData.EObjectType.QueryReplacement;
		}

		#region overload functions

		//  first to overload in derivation
		public virtual void CopyFrom(YaClientData_QueryReplacement o_)
		{
			// Assigning through the property also clears the cached CRC. When the source has no
			// Result, this object keeps its current one rather than dropping it.
			this.sOriginalQuery = o_.m_sOriginalQuery;
			if (o_.m_oReplacedQuery != null)
				this.m_oReplacedQuery = new Result(o_.m_oReplacedQuery);
		}
		//  second to overload in derivation
		public override void CopyFrom(YaClientDataObj o_)
		{
			base.CopyFrom(o_);
			// Only a source whose type code is QueryReplacement gets its query fields copied; any
			// other type code copies just the base fields.
			switch (o_.iObjectType)
			{
				case (int)YaClientData.EObjectType.QueryReplacement:
					this.CopyFrom((YaClientData_QueryReplacement)(object)o_);
					break;
			}
		}
		public override YaClientDataObj MakeCopy(int i_Action)
		{
			YaClientData_QueryReplacement o_ = new YaClientData_QueryReplacement(this);
			o_.iAction = i_Action;
			return o_;
		}
		public override YaClientDataObj MakeCopy()
		{
			YaClientData_QueryReplacement o_ = new YaClientData_QueryReplacement(this);
			return o_;
		}
		#region Equals stuff

		public override bool Equals(object obj_)
		{
			if (Object.ReferenceEquals(this, null))
			{
				if (Object.ReferenceEquals(obj_, null))
				{
					return true;
				}
				else
				{
					return false;
				}
			}

			if (Object.ReferenceEquals(obj_, null))
			{
				return false;
			}

			//        first base
			// The base class has no Equals of its own (Object's compares references), so
			// the base step checks the type alone.
			if (obj_.GetType() != GetType())
			{
				return false;
			}

			//        compare members
			YaClientData_QueryReplacement o_ = (YaClientData_QueryReplacement)obj_;

			// Both strings are compared by value. A missing Result reads as an empty string, so it
			// equals a Result built from an empty string.
			if (this.sOriginalQuery != o_.sOriginalQuery)
			{
				return false;
			}

			if (this.sReplacedQuery != o_.sReplacedQuery)
			{
				return false;
			}

			return true;
		}
		public static bool operator ==(YaClientData_QueryReplacement left, YaClientData_QueryReplacement right)
		{
			// Null checks go through ReferenceEquals so the operator does not call itself. Two
			// nulls are equal and a single null is unequal; otherwise Equals decides.
			if (Object.ReferenceEquals(right, null))
			{
				if (Object.ReferenceEquals(left, null))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else if (Object.ReferenceEquals(left, null))
			{
				return false;
			}

			return left.Equals(right);
		}
		public static bool operator !=(YaClientData_QueryReplacement left, YaClientData_QueryReplacement right)
		{
			if (Object.ReferenceEquals(right, null))
			{
				if (Object.ReferenceEquals(left, null))
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			else if (Object.ReferenceEquals(left, null))
			{
				return true;
			}

			return !left.Equals(right);
		}
		public override int GetHashCode()
		{
			int iReturn = base.GetHashCode();

			iReturn = iReturn ^ this.m_sOriginalQuery.GetHashCode();
			if (this.m_oReplacedQuery != null)
				iReturn = iReturn ^ this.m_oReplacedQuery.GetHashCode();

			return iReturn;
		}
		#endregion
		#endregion

		#endregion

		#region bytes

		public override bool GetBytes_Fill(int i_ObjectType, ref int i_Ofs)
		{
			switch (i_ObjectType)
			{
				case (int)YaClientData.EObjectType.QueryReplacement:
					// The field order here must match SetBytes_Fill exactly: the ID, then the
					// original and the replaced query as size-prefixed strings. Other type codes
					// write nothing and return false.
					this.GetBytes(BitConverter.GetBytes(this.m_iID), ref i_Ofs);
					
					this.GetBytes(MyHelper.GetBytesWithSize(m_sOriginalQuery), ref i_Ofs);
					this.GetBytes(MyHelper.GetBytesWithSize(this.sReplacedQuery), ref i_Ofs);

					return true;
			}
			return false;
		}
		public override void SetBytes_Fill(int i_ObjectType, byte[] ab_, ref int i_Ofs)
		{
			switch (i_ObjectType)
			{
				case (int)YaClientData.EObjectType.QueryReplacement:
					// Fields are read back in the order GetBytes_Fill wrote them, and each read
					// advances i_Ofs. The setters clear the CRC cache and rebuild the Result.
					this.m_iID = MyHelper.GetBytes_Int64(ab_, ref i_Ofs);

					this.sOriginalQuery  = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					this.sReplacedQuery = MyHelper.GetBytes_String(ab_, ref i_Ofs);

					break;
			}
		}

		#endregion

		[XmlElement("OriginalQuery", typeof(string))]
		public string sOriginalQuery
		{
			get
			{
				return this.m_sOriginalQuery;
			}
			set
			{
				lock (this)
				{
					this.m_sOriginalQuery = (value);
					this.m_uiCRCHash = null;
				}
			}
		}
		[XmlIgnore]
		public string sOriginalQueryShort
		{
			get
			{
				// Keeps the first 100 characters, so a 250-character query yields 100 characters
				// and a 40-character one is returned whole.
				if (m_sOriginalQuery.Length > 100)
				{
					return m_sOriginalQuery.Substring(0, 100);
				}
				else
				{
					return m_sOriginalQuery;
				}
			}
		}
		[XmlElement("ReplacedQuery", typeof(string))]
		public string sReplacedQuery
		{
			get
			{
				// Falls back to an empty string when no Result exists, which is also what
				// GetBytes_Fill writes in that case.
				if (this.m_oReplacedQuery != null)
					return this.m_oReplacedQuery.AsString();
				else
					return "";
			}
			set
			{
				lock (this)
				{
					this.m_oReplacedQuery = new Result(value);
				}
			}
		}
		[XmlIgnore]
		public string sReplacedQueryShort
		{
			get
			{
				if (this.m_oReplacedQuery == null)
					return "";
				else
				{
					string s = m_oReplacedQuery.AsString();

					if (s.Length > 100)
					{
						return s.Substring(0, 100);
					}
					else
					{
						return s;
					}
				}
			}
		}
		[XmlIgnore]
		public uint CRCHash
		{
			get
			{
				lock (this)
				{
					// The CRC is computed on the first read after construction or after
					// sOriginalQuery changes, then reused. The lock keeps the check and the store
					// together.
					if (m_uiCRCHash == null)
					{
						m_uiCRCHash = CRC32.CalculateCRC32(MyHelper.GetBytes(this.sOriginalQuery));
					}
					return (uint)m_uiCRCHash;
				}
			}
		}
		public Result GetReplacedQuery()
		{
			return this.m_oReplacedQuery;
		}
		#region class Result
		/// <summary>
		/// Pairs the replacement text with a byte buffer: a 4-byte length followed by the text
		/// bytes. The buffer's size comes from MyHelper.DataAlign applied to the length plus 4,
		/// with 4 as the second argument.
		/// </summary>
		public class Result
		{
			private string m_sReplacedQuery;
			private byte[] m_abReplacedQuery_CString;

			public Result(string s_ReplacedQuery)
			{
				m_sReplacedQuery = s_ReplacedQuery;

				byte[] ab_Q = MyHelper.GetBytes(m_sReplacedQuery);
				int i_Q = ab_Q.Length;
				byte[] ab_QLength = BitConverter.GetBytes(i_Q);

				this.m_abReplacedQuery_CString = new byte[MyHelper.DataAlign(ab_Q.Length + 4, 4)];
				// The length bytes are stored in reverse of BitConverter's order. On a
				// little-endian host a 5-byte query gives 05 00 00 00 from BitConverter and 00 00
				// 00 05 here, which is big-endian.
				this.m_abReplacedQuery_CString[0] = ab_QLength[3];
				this.m_abReplacedQuery_CString[1] = ab_QLength[2];
				this.m_abReplacedQuery_CString[2] = ab_QLength[1];
				this.m_abReplacedQuery_CString[3] = ab_QLength[0];
				Array.Copy(ab_Q, 0, m_abReplacedQuery_CString, 4, ab_Q.Length);
			}
			public Result(Result o_)
			{
				this.m_sReplacedQuery = o_.m_sReplacedQuery;
				// The buffer is copied into a new array, so the two Results do not share bytes.
				this.m_abReplacedQuery_CString = new byte[o_.m_abReplacedQuery_CString.Length];
				o_.m_abReplacedQuery_CString.CopyTo(this.m_abReplacedQuery_CString, 0);
			}
			public byte[] AsCString()
			{
				return m_abReplacedQuery_CString;
			}
			public string AsString()
			{
				return m_sReplacedQuery;
			}
			public override int GetHashCode()
			{
				int iReturn = base.GetHashCode();
				iReturn = iReturn ^ this.m_sReplacedQuery.GetHashCode() ^ this.m_abReplacedQuery_CString.GetHashCode();

				return iReturn;
			}
		}
		#endregion
	}
}
