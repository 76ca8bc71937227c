/*
 * Holds one message record, an integer type and a text, as a client data object of object type 16.
 * GetBytes_Fill writes the ID, the type and the text in that order, and SetBytes_Fill reads them
 * back in the same order, so the two must change together. MakeCopy builds new instances through
 * the copy constructor, and CopyFrom copies the message fields only from a source of type 16.
 */
using System;
using System.Text;

namespace FBScannerPublic
{
	public class YaClientData_Message : YaClientDataObj
	{
		public YaClientData_Message(long i_ID) : base(i_ID, 16) { }
		public YaClientData_Message() : base(0,16) { }

		/// <summary>
		/// Sets the object type to 16 after the base copy, so a copy is tagged as a message
		/// whatever the base constructor carried over.
		/// </summary>
		public YaClientData_Message(YaClientData_Message o_): base(o_)
		{
			m_iObjectType = 16;
		}

		private int m_iMessageType;
		public int iMessageType
		{
			get { return m_iMessageType; }
			set { m_iMessageType = value; }
		}

		public String sMessage
		{
			get { return m_sMessage; }
			set { m_sMessage = value; }
		}
		private String m_sMessage = "";

	#region Data

		public virtual void CopyFrom(YaClientData_Message o_)
		{
			iMessageType = o_.m_iMessageType;
			sMessage = o_.m_sMessage;
		}
		/// <summary>
		/// Copies the base fields first, then the message fields only when the source's object type
		/// is 16; the cast requires any source tagged 16 to be a YaClientData_Message.
		/// </summary>
		public override void CopyFrom(YaClientDataObj o_)
		{
			base.CopyFrom(o_);
			
			switch (o_.iObjectType)
			{
				case 16:
				CopyFrom((YaClientData_Message)o_);
				break;
			}
		}

		/// <summary>
		/// Копия объекта
		/// </summary>
		public override YaClientDataObj MakeCopy(int i_Action)
		{
			YaClientData_Message o = new YaClientData_Message(this);
			// Only the action differs from the plain MakeCopy below.
			o.iAction = i_Action;
			return o;
		}
		public override YaClientDataObj MakeCopy()
		{
			return new YaClientData_Message(this);
		}

		#region ==, !=, GetHashCode, Equals
		/// <summary>
		/// Compares only the message type and text, not the ID, so two records with different IDs
		/// but the same content are equal.
		/// </summary>
		public override bool Equals(object obj_)
		{
			if (ReferenceEquals(this, null))
			{
				if (ReferenceEquals(obj_, null)) return true;
				return false;
			}
			if (ReferenceEquals(obj_, null)) return false;
			YaClientData_Message o_ = (YaClientData_Message)obj_;

			if (iMessageType != o_.iMessageType) return false;
			if (sMessage != o_.sMessage) return false;
			return true;
		}
		/// <summary>
		/// The null checks run before Equals so a method is never called on a null left operand;
		/// two nulls compare equal.
		/// </summary>
		public static bool operator ==(YaClientData_Message left, YaClientData_Message right)
		{
			if (ReferenceEquals(right, null))
			{
				if (ReferenceEquals(left, null)) return true;
				return false;
			}
			else
			{
				if (ReferenceEquals(left, null)) return false;
				return left.Equals(right);
			}
		}
		public static bool operator !=(YaClientData_Message left, YaClientData_Message right)
		{
			if (ReferenceEquals(right, null))
			{
				if (ReferenceEquals(left, null)) return false;
				return true;
			}
			else
			{
				if (ReferenceEquals(left, null)) return true;
				return !left.Equals(right);
			}
		}
		/// <summary>
		/// Built from the same two fields Equals compares, so equal objects get equal hash codes.
		/// </summary>
		public override int GetHashCode()
		{
			return m_iMessageType.GetHashCode()
				^ m_sMessage.GetHashCode()
				;
		}
		#endregion //==, !=, GetHashCode, Equals

		/// <summary>
		/// Данные для отправки на сервер
		/// </summary>
		public override bool GetBytes_Fill(int i_ObjectType, ref int i_Ofs)
		{
			// Writes the ID, then the 4-byte message type, then the text in the form
			// MyHelper.GetBytesWithSize produces; any other object type writes nothing and returns
			// false.
			if (i_ObjectType == 16)
			{
				this.GetBytes(BitConverter.GetBytes(m_iID), ref i_Ofs);
				this.GetBytes(BitConverter.GetBytes(m_iMessageType), ref i_Ofs);
				this.GetBytes(MyHelper.GetBytesWithSize(m_sMessage), ref i_Ofs);
				return true;
			}
			return false;
		}

		public override void SetBytes_Fill(int i_ObjectType, Byte[] ab_, ref int i_Ofs)
		{
			if (i_ObjectType == 16)
			{
				// Reads the fields in the same order GetBytes_Fill writes them; any other object
				// type leaves this object unchanged.
				m_iID = MyHelper.GetBytes_Int64(ab_, ref i_Ofs);
				m_iMessageType = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
				m_sMessage = MyHelper.GetBytes_String(ab_, ref i_Ofs);
			}
		}

		#endregion //Data
	}

}
