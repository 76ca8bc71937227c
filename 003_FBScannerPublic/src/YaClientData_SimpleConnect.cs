/*
 * Represents a client connection as a simple connection record, adding a first-transaction
 * timestamp to the connection fields inherited from YaClientData_Con. The constructors stamp the
 * ConnectInfo_Simple type code, except the first, which takes its code from the caller. The
 * CopyFrom overloads copy the added field only when the source carries that code. GetBytes_Fill
 * and SetBytes_Fill write and read every field in one fixed order, which must stay identical on
 * both sides. The commented table lists its columns in the same sequence.
 */
using System;
using System.Text;

namespace FBScannerPublic
{
	public class YaClientData_SimpleConnect : YaClientData_Con
	{
		#region data-store

		/*--- CREATE TABLE SRVCLIENT_ATTACH ...
		RDB$ID INTEGER NOT NULL Primary key, 
		RDB$PID INTEGER, 
		RDB$PRIVILEGED_PROCESSOR_TIME INTEGER, 
		RDB$USER_PROCESSOR_TIME INTEGER, 
		RDB$CLIENT_IP BLOB SUB_TYPE 0 SEGMENT SIZE 80, 
		RDB$CLIENT_PROCESS_PATH BLOB SUB_TYPE 1 CHARACTER SET OCTETS, 
		RDB$CLIENT_TCPPING BLOB SUB_TYPE 1 CHARACTER SET OCTETS, 
		RDB$CUSTOM_NAME VARCHAR(255), 
		RDB$CLIENT_NAME VARCHAR(255), 
		RDB$SUBNET_NAME VARCHAR(255), 
		RDB$DATABASE VARCHAR(100), 
		RDB$DBUSER VARCHAR(31), 
		RDB$ROLE VARCHAR(31), 
		RDB$CONNECTED SMALLINT, 
		RDB$CREATE_DATETIME TIMESTAMP, 
		RDB$LASTACTIVITY_IN TIMESTAMP, 
		RDB$LASTACTIVITY_OUT TIMESTAMP, 
		RDB$FIRST_TRANSACTION TIMESTAMP, 
		RDB$PRIORITY INTEGER, 
		RDB$PROTOCOL_VERSION INTEGER, 
		RDB$TRANSACTIONS INTEGER, 
		RDB$ATTACHMENT INTEGER, 
		RDB$RESULT INTEGER, 
		RDB$WAIT_CLOCK INTEGER, 
		RDB$FLAGS BIGINT */

		
		protected System.DateTime m_dtFirstTransaction;



		#endregion
		
		#region initialize
		
		/// <summary>
		/// Passes the attachment number and a caller-chosen type code straight to the base
		/// constructor.
		/// </summary>
		public YaClientData_SimpleConnect(int i_Attachment, int i_ObjectType): 
            base(i_Attachment, i_ObjectType)
		{
		}
		/// <summary>
		/// An int argument selects this overload and is taken as an attachment number, while a long
		/// argument selects the ID overload below. So new YaClientData_SimpleConnect(5) builds by
		/// attachment, not by ID.
		/// </summary>
		public YaClientData_SimpleConnect(int i_Attachment): this(i_Attachment, (int)YaClientData.EObjectType.ConnectInfo_Simple)
		{
		}
		public YaClientData_SimpleConnect(long i_ID): 
            base(i_ID, (int)YaClientData.EObjectType.ConnectInfo_Simple)
		{
			this.m_iID = i_ID;
			this.m_iObjectType = (int)YaClientData.EObjectType.ConnectInfo_Simple;
		}
		
		public YaClientData_SimpleConnect(YaClientData_SimpleConnect o_): 
            base((YaClientData_Con)o_)
		{
			this.m_iObjectType = (int)YaClientData.EObjectType.ConnectInfo_Simple;
		}
		/// <summary>
		/// Turns any connection record into a simple one by overwriting the type code after the
		/// base copy. This body does not set the first-transaction field.
		/// </summary>
		public YaClientData_SimpleConnect(YaClientData_Con o_): 
            base(o_)
		{
			this.m_iObjectType = (int)YaClientData.EObjectType.ConnectInfo_Simple;
		}
		
		// first to overload in derivation
		public virtual void CopyFrom(YaClientData_SimpleConnect o_)
		{
			// Copies only the field this class adds. Inherited fields are handled by the base
			// CopyFrom, which the overrides below call first.
			this.m_dtFirstTransaction = o_.m_dtFirstTransaction;
		}
		// second to overload in derivation
		public override void CopyFrom(YaClientData o_)
		{
			base.CopyFrom(o_);
			// The type code, not the runtime type, decides whether the added field is copied. A
			// source with another code gets only the base fields. A source with this code but
			// another runtime type fails the cast.
			switch (o_.iObjectType)
			{
				case (int)YaClientData.EObjectType.ConnectInfo_Simple:
					this.CopyFrom((YaClientData_SimpleConnect)(object)o_);
					break;
			}
		}
		// third to overload in derivation
		public override void CopyFrom(YaClientData o_, bool b_ExcludeForLogFields, bool b_ExcludeParams)
		{
			// The exclusion flags reach only the base copy; the first-transaction timestamp is
			// copied whatever their values.
			base.CopyFrom(o_, b_ExcludeForLogFields, b_ExcludeParams);
			switch (o_.iObjectType)
			{
				case (int)YaClientData.EObjectType.ConnectInfo_Simple:
					this.CopyFrom((YaClientData_SimpleConnect)(object)o_);
					break;
			}
		}
		// forth to overload in derivation
		public override YaClientDataObj MakeCopy(int i_Action)
		{
			// Builds the copy through the copy constructor, then sets the given action code on it.
			YaClientData_SimpleConnect o_ = new YaClientData_SimpleConnect(this);
			o_.iAction = i_Action;
			return o_;
		}
		public override YaClientDataObj MakeCopy()
		{
			return new YaClientData_SimpleConnect(this);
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
			
			if (Object.ReferenceEquals(obj_,null))
			{
				return false;
			}
			
			// first base
			if (!base.Equals(obj_))
			{
				return false;
			}
			
			// compare members
			YaClientData_SimpleConnect o_ = (YaClientData_SimpleConnect)obj_;
			
			if (this.dtFirstTransaction != o_.dtFirstTransaction)
			{
				return false;
			}
			
			return true;
		}
		public static bool operator ==(YaClientData_SimpleConnect left, YaClientData_SimpleConnect right)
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
			else if (Object.ReferenceEquals(left,null))
			{
				return false;
			}
			
			return left.Equals(right);
		}
		public static bool operator !=(YaClientData_SimpleConnect left, YaClientData_SimpleConnect right)
		{
			if (Object.ReferenceEquals(right,null))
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
			else if (Object.ReferenceEquals(left,null))
			{
				return true;
			}
			
			return !left.Equals(right);
		}
		public override int GetHashCode()
		{
			int iReturn = base.GetHashCode();
			
			
			// Mixes the timestamp into the inherited hash, so records with equal base fields but
			// different first transactions usually hash differently.
			iReturn = iReturn ^ this.m_dtFirstTransaction.GetHashCode();
			
			return iReturn;
		}
		#endregion

		public override bool GetBytes_Fill(int i_ObjectType, ref int i_Ofs)
		{
			switch (i_ObjectType)
			{
				case (int)YaClientData.EObjectType.ConnectInfo_Simple:
					
					// Write order: ID, PID, the two processor times, then the size-prefixed IP
					// bytes, command bytes and ping array. Six size-prefixed strings follow, then
					// the connected flag and four timestamps as 8-byte tick counts. Last come
					// priority, protocol version, transaction count, attachment, result, wait
					// clock and client flags. SetBytes_Fill must read the same types in the same
					// order.
					this.GetBytes(BitConverter.GetBytes(this.m_iID), ref i_Ofs);
					
					this.GetBytes(BitConverter.GetBytes(this.m_iPID), ref i_Ofs);
					
					this.GetBytes(BitConverter.GetBytes(this.m_iPrivilegedProcessorTimeProc), ref i_Ofs);
					this.GetBytes(BitConverter.GetBytes(this.m_iUserProcessorTimeProc), ref i_Ofs);
					
					this.GetBytes(MyHelper.GetBytesWithSize(this.m_abClient_IP), ref i_Ofs);
					
					this.GetBytes(MyHelper.GetBytesWithSize(this.m_abCommand), ref i_Ofs);
					
					this.GetBytes(MyHelper.GetBytesWithSize(this.m_aiPing), ref i_Ofs);
					
					this.GetBytes(MyHelper.GetBytesWithSize(this.m_sCustomName), ref i_Ofs);
					this.GetBytes(MyHelper.GetBytesWithSize(this.m_sClient_Name), ref i_Ofs);
					this.GetBytes(MyHelper.GetBytesWithSize(this.m_sSubnetName), ref i_Ofs);
					this.GetBytes(MyHelper.GetBytesWithSize(this.m_sDatabase), ref i_Ofs);
					this.GetBytes(MyHelper.GetBytesWithSize(this.m_sDBUser), ref i_Ofs);
					this.GetBytes(MyHelper.GetBytesWithSize(this.m_sDBRole), ref i_Ofs);
					
					this.GetBytes(MyHelper.GetBytes(this.m_bConnected), ref i_Ofs);
					
					// DateTime values are written as Ticks only, so their DateTimeKind is not
					// carried in the bytes.
					this.GetBytes(BitConverter.GetBytes(this.m_dtStart.Ticks), ref i_Ofs);
					this.GetBytes(BitConverter.GetBytes(this.m_dtLastActivityIn.Ticks), ref i_Ofs);
					this.GetBytes(BitConverter.GetBytes(this.m_dtLastActivityOut.Ticks), ref i_Ofs);
					this.GetBytes(BitConverter.GetBytes(this.m_dtFirstTransaction.Ticks), ref i_Ofs);
					
					this.GetBytes(BitConverter.GetBytes(this.m_iPriority), ref i_Ofs);
					
					this.GetBytes(BitConverter.GetBytes(this.m_uiFBProtocolVersion), ref i_Ofs);
					
					this.GetBytes(BitConverter.GetBytes(this.m_iTransactionCount), ref i_Ofs);
					
					this.GetBytes(BitConverter.GetBytes(this.m_iAttachment), ref i_Ofs);
					
					this.GetBytes(BitConverter.GetBytes(this.m_iResult), ref i_Ofs);
					
					this.GetBytes(BitConverter.GetBytes(this.m_iWaitClock), ref i_Ofs);
					
					this.GetBytes(BitConverter.GetBytes(this.m_iClientFlags), ref i_Ofs);
					
					// Other type codes write nothing and return false, leaving i_Ofs where it was.
					return true;
			}
			return false;
		}

		public override void SetBytes_Fill(int i_ObjectType, byte[] ab_, ref int i_Ofs)
		{
			switch (i_ObjectType)
			{
				case (int)YaClientData.EObjectType.ConnectInfo_Simple:
					
					// Each reader advances i_Ofs past its field. Moving, adding or removing a line
					// here without the same change in GetBytes_Fill shifts every later field.
					this.m_iID = MyHelper.GetBytes_Int64(ab_, ref i_Ofs);

					this.m_iPID = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);

					this.m_iPrivilegedProcessorTimeProc = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
					this.m_iUserProcessorTimeProc = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
					
					this.m_abClient_IP = MyHelper.GetBytes_Bytes(ab_, ref i_Ofs);
					
					this.m_abCommand = MyHelper.GetBytes_Bytes(ab_, ref i_Ofs);
					
					this.m_aiPing = MyHelper.GetBytes_AInt32(ab_, ref i_Ofs);
					
					this.m_sCustomName = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					this.m_sClient_Name = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					this.m_sSubnetName = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					this.m_sDatabase = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					this.m_sDBUser = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					this.m_sDBRole = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					
					this.m_bConnected = MyHelper.GetBytes_Byte(ab_, ref i_Ofs);

					this.m_dtStart = MyHelper.GetBytes_DateTime(ab_, ref i_Ofs);
					this.m_dtLastActivityIn = MyHelper.GetBytes_DateTime(ab_, ref i_Ofs);
					this.m_dtLastActivityOut = MyHelper.GetBytes_DateTime(ab_, ref i_Ofs);
					this.m_dtFirstTransaction = MyHelper.GetBytes_DateTime(ab_, ref i_Ofs);

					this.m_iPriority = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);

					this.m_uiFBProtocolVersion = MyHelper.GetBytes_UInt32(ab_, ref i_Ofs);

					this.m_iTransactionCount = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);

					this.m_iAttachment = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);

					this.m_iResult = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);

					this.m_iWaitClock = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);

					// Flags are read as a 64-bit value, matching the BIGINT column in the table
					// above.
					this.m_iClientFlags = MyHelper.GetBytes_Int64(ab_, ref i_Ofs);

					break;
			}
		}

		#endregion
		
		public System.DateTime dtFirstTransaction
		{
			get {return this.m_dtFirstTransaction;}
			set {this.m_dtFirstTransaction = value;}
		}
	}
}
