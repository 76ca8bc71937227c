using System;
using System.Data;
using System.Text;
using System.Security.Cryptography;
using System.ServiceProcess;

using System.Management;

using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace FBScannerPublic
{
	/// <summary>
	/// Summary description for MyHelper.
	/// </summary>
	public class MyHelper
	{
        #region кодировка
        /// <summary>
        /// установка кодовой страницы кодировки
        /// </summary>
        public static Int32	iCodePage
        {
            // Changing the code page rebuilds the shared encoding that GetString, GetBytes(String)
            // and PutCString use; setting the same value is skipped.
            set
            {
                if (m_iCodePage == value)
                    return;

                m_iCodePage = value;
                // Encoding.GetEncoding throws for a code page the platform lacks, and then
                // m_iCodePage already holds the new value while the old encoding stays in use.
                m_oEncoding = Encoding.GetEncoding(m_iCodePage);
            }
            get
            {
                return m_iCodePage;
            }
        }//iCodePage
	    /// <summary>
	    /// кодировака отображения
	    /// </summary>
        private static Int32 m_iCodePage = 1251;
	    /// <summary>
	    /// объект кодировки
	    /// </summary>
        private static System.Text.Encoding m_oEncoding = System.Text.Encoding.GetEncoding(m_iCodePage);
        #endregion кодировка

        #region set/get_Bytes[]
        #region Int64
	    /// <summary>
	    /// получение Int64 из массива байтов с поправкой смещения, 
	    /// которое относится к полученного Int64
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
		public static Int64 GetBytes_Int64(Byte[] ab_, ref int i_Ofs)
		{
			// These plain readers use the machine byte order of BitConverter, which is
			// little-endian on Windows; the Inverse readers are for fields in the other order.
			Int64 i64 = BitConverter.ToInt64(ab_, i_Ofs);
			// Each reader moves the offset past what it read, so a caller can chain calls over a
			// packed buffer.
			i_Ofs += Marshal.SizeOf(i64);
			return i64;
		}
        #endregion Int64
        #region Int32
	    /// <summary>
	    /// получение Int32 из массива байтов с поправкой смещения, 
	    /// которое относится к полученного Int32
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
		public static Int32 GetBytes_Int32(Byte[] ab_, ref int i_Ofs)
		{
			Int32 i32 = BitConverter.ToInt32(ab_, i_Ofs);
			i_Ofs += Marshal.SizeOf(i32);
			return i32;
		}
        #endregion Int32
        #region Boolean
	    /// <summary>
	    /// получение Boolean из массива байтов с поправкой смещения, 
	    /// которое относится к полученного Boolean
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
		public static bool GetBytes_Boolean(Byte[] ab_, ref int i_Ofs)
		{
			bool b = BitConverter.ToBoolean(ab_, i_Ofs);
			i_Ofs += 1;
			return b;
		}
        #endregion Boolean
        #region Int16
	    /// <summary>
	    /// получение Int16 из массива байтов с поправкой смещения, 
	    /// которое относится к полученного Int16
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
		public static Int16 GetBytes_Int16(Byte[] ab_, ref int i_Ofs)
		{
			Int16 i16 = BitConverter.ToInt16(ab_, i_Ofs) ;
			i_Ofs += Marshal.SizeOf(i16);
			return i16;
		}
        #endregion Int16
        #region UInt16
	    /// <summary>
	    /// получение UInt16 из массива байтов с поправкой смещения, 
	    /// которое относится к полученного UInt16
        /// Inverse - значит, что для представления используется порядок байтов в противоположную сторону
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
		public static UInt16 GetBytes_UInt16(Byte[] ab_, ref int i_Ofs)
		{
			UInt16 ui16 = BitConverter.ToUInt16(ab_, i_Ofs) ;
			i_Ofs += Marshal.SizeOf(ui16);
			return ui16;
		}
	    /// <summary>
	    /// получение UInt32 из массива байтов с поправкой смещения, 
	    /// которое относится к полученного UInt32
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
		public static UInt32 GetBytes_UInt32(Byte[] ab_, ref int i_Ofs)
		{
			UInt32 ui32 = BitConverter.ToUInt32(ab_, i_Ofs);
			i_Ofs += Marshal.SizeOf(ui32);
			return ui32;
		}
		/// <summary>
		/// UInt16 наобоброт
		/// </summary>
		/// <param name="ab_"></param>
		/// <param name="i_Ofs"></param>
		/// <returns></returns>
		public static UInt16 GetBytes_UInt16_Inverse(Byte[] ab_, ref int i_Ofs)
		{
			// The two bytes are copied before swapping so the source buffer is left unchanged.
			Byte[] ab = new Byte[2];
			Array.Copy(ab_, i_Ofs, ab, 0, 2);


			InverseBytes_B2(0, ref ab);

			UInt16 ui16 = BitConverter.ToUInt16(ab, 0);
			i_Ofs += Marshal.SizeOf(ui16);
			return ui16;
		}
		/// <summary>
		/// Int16 наобоброт
		/// </summary>
		/// <param name="ab_"></param>
		/// <param name="i_Ofs"></param>
		/// <returns></returns>
		public static Int16 GetBytes_Int16_Inverse(Byte[] ab_, ref int i_Ofs)
		{
			Byte[] ab = new Byte[2];
			Array.Copy(ab_, i_Ofs, ab, 0, 2);


			InverseBytes_B2(0, ref ab);

			Int16 i16 = BitConverter.ToInt16(ab, 0);
			i_Ofs += Marshal.SizeOf(i16);
			return i16;
		}
        #endregion UInt16
        #region P_OP
        /// <summary>
        /// получение P_OP из массива байтов с поправкой смещения, 
        /// которое относится к полученному P_OP
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
        public static P_OP GetBytes_OP(Byte[] ab_, ref int i_Ofs)
		{
			// The operation code is 4 bytes in reversed byte order.
			UInt32 ui32 = GetBytes_UInt32_Inverse(ab_, ref i_Ofs);
			return (P_OP)ui32;
		}
		/// <summary>
		/// получение P_OP из массива байтов с поправкой смещения, 
		/// которое относится к полученному P_OP
		/// </summary>
		/// <param name="ab_"></param>
		/// <param name="i_Ofs"></param>
		/// <returns></returns>
		public static P_OP GetBytes_OP(Byte[] ab_, Int32 i_Ofs)
		{
			// This overload reads at a copy of the offset, so the caller's position stays the
			// same, for peeking at the next operation.
			Int32 i_Ofs_ = i_Ofs;
			return GetBytes_OP(ab_, ref i_Ofs_);
		}
        #endregion P_OP
        #region UInt32
	    /// <summary>
	    /// получение UInt32 из массива байтов с поправкой смещения, 
	    /// которое относится к полученного UInt32
        /// Inverse - значит, что для представления используется порядок байтов в противоположную сторону
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
		public static UInt32 GetBytes_UInt32_Inverse(Byte[] ab_, ref int i_Ofs)
		{
			Byte[] ab = new Byte[4];
			// Array.Copy throws when fewer than 4 bytes are left after i_Ofs, and the offset is
			// not moved then.
			Array.Copy(ab_, i_Ofs, ab, 0, 4);


			InverseBytes_B4(0, ref ab);

			UInt32 ui32 = BitConverter.ToUInt32(ab, 0);
			i_Ofs += Marshal.SizeOf(ui32);
			return ui32;
		}
        #endregion UInt32
        #region Int32
	    /// <summary>
	    /// получение UInt32 из массива байтов с поправкой смещения, 
	    /// которое относится к полученного UInt32
        /// Inverse - значит, что для представления используется порядок байтов в противоположную сторону
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
		public static Int32 GetBytes_Int32_Inverse(Byte[] ab_, ref int i_Ofs)
		{
			Byte[] ab = new Byte[4];
			Array.Copy(ab_, i_Ofs, ab, 0, 4);


			InverseBytes_B4(0, ref ab);

			Int32 i32 = BitConverter.ToInt32(ab, 0);
			i_Ofs += Marshal.SizeOf(i32);
			return i32;
		}
        #endregion Int32
        #region Byte
	    /// <summary>
	    /// получение Byte из массива байтов с поправкой смещения, 
	    /// которое относится к полученного Byte
            /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
		public static Byte GetBytes_Byte(Byte[] ab_, ref int i_Ofs)
		{
			Byte b = ab_[i_Ofs];
			i_Ofs++;
			return b;
		}
        #endregion Byte
        #region Char
        /// <summary>
        /// получение Char из массива байтов с поправкой смещения, 
        /// которое относится к полученного Char
        /// так его еще заигрывают, потому, что он не равияетмя Int16 в смысле ёмкости
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
        public static Char GetBytes_Char(Byte[] ab_, ref int i_Ofs)
		{
			// One byte becomes one character by its numeric value; no code page is applied.
			Char c = (Char)ab_[i_Ofs];
			i_Ofs ++;
			return c;
		}
		/// <summary>
		/// получение char из массива байтов
		/// </summary>
		/// <param name="ab_"></param>
		/// <param name="i_Ofs"></param>
		/// <returns></returns>
		public static Char GetBytes_char(Byte[] ab_, ref int i_Ofs)
		{
			// Reads a 2-byte UTF-16 unit, unlike GetBytes_Char which reads a single byte.
			Char c = BitConverter.ToChar(ab_, i_Ofs);
			Marshal.SizeOf(c);
			i_Ofs += 2;
			return c;
		}
        #endregion Char
        #region Byte[]
	    /// <summary>
	    /// сравнивание массивов байтов
	    /// </summary>
	    /// <param name="ab_Left"></param>
	    /// <param name="ab_Right"></param>
	    /// <returns></returns>
        public static bool Compare(Byte[] ab_Left, Byte[] ab_Right)
        {
            // Two null arrays are equal; null and non-null are not.
            if (ab_Left == null)
                return ab_Right == null;

            if (ab_Right == null)
                return false;


            if (ab_Left.Length != ab_Right.Length)
                return false;

            for (int i = 0; i < ab_Left.Length; i ++)
                if (ab_Left[i] != ab_Right[i])
                    return false;

            return true;

        }//Compare
	    /// <summary>
	    /// сравнивание массивов Int32
	    /// </summary>
	    /// <param name="ai_Left"></param>
	    /// <param name="ai_Right"></param>
	    /// <returns></returns>
        public static bool Compare(Int32[] ai_Left, Int32[] ai_Right)
        {
            if (ai_Left == null)
                return ai_Right == null;

            if (ai_Right == null)
                return false;

            if (ai_Left.Length != ai_Right.Length)
                return false;

            for (int i = 0; i < ai_Left.Length; i ++)
                if (ai_Left[i] != ai_Right[i])
                    return false;

            return true;
        }//Compare
	    /// <summary>
	    /// получение массива байтов из массива даннтых с поправкой смещения, 
	    /// которое относится к полученному массиву байтов
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
        public static Byte[] GetBytes(Byte[] ab_, ref int i_Ofs)
        {
            // Reads a 4-byte little-endian length prefix and then that many bytes.
            Int32 i32 = BitConverter.ToInt32(ab_, i_Ofs);
			i_Ofs += Marshal.SizeOf(i32);

            return GetBytes(ab_, i32, ref i_Ofs);
        }//GetBytes_Bytes
        /// <summary>
        /// получение массива байтов из массива даннтых с поправкой смещения, 
        /// которое относится к полученному массиву байтов
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Count"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
        public static Byte[] GetBytes(Byte[] ab_, Int32 i_Count, ref Int32 i_Ofs)
        {
            // Checks are done before copying, so on bad input the offset is unchanged; the
            // subtraction form avoids the overflow that i_Ofs + i_Count could reach.
            if (i_Count < 0 || i_Ofs < 0 || ab_.Length - i_Ofs < i_Count)
                throw new ArgumentException("MyHelper.GetBytes(byte[] ab_, Int32 i_Count,  ref int i_Ofs). Out of range.");


            Byte[] ab = new Byte[i_Count];
            Array.Copy(ab_, i_Ofs, ab, 0, i_Count);

            i_Ofs += i_Count;

            return ab;
        }//GetBytes_Bytes
        #endregion Byte[]
        #region InverseBytes
        /// <summary>
        /// переворачивание байтов
        /// </summary>
        /// <param name="i_"></param>
        /// <returns></returns>
        public static Int32 InverseBytes_Int32(Int32 i_)
        {
            // Widening to Int64 lets the masks work on the value without sign extension getting in
            // the way; for example, 0x11223344 becomes 0x44332211.
            Int64 i64 = i_;

            return (Int32)(
               ((i64 & 0xFF000000) >> 0x18) |
               ((i64 & 0x00FF0000) >> 0x08) |
               ((i64 & 0x0000FF00) << 0x08) |
               ((i64 & 0x000000FF) << 0x18)
               );
        }
        /// <summary>
        /// переворачивание байтов
        /// </summary>
        /// <param name="i_"></param>
        /// <returns></returns>
        public static UInt32 InverseBytes_UInt32(UInt32 i_)
        {
            Int64 i64 = i_;

            return (UInt32)(
                ((i64 & 0xFF000000) >> 0x18) |
                ((i64 & 0x00FF0000) >> 0x08) |
                ((i64 & 0x0000FF00) << 0x08) |
                ((i64 & 0x000000FF) << 0x18)
                );
        }
        /// <summary>
        /// переворачивание байтов
        /// </summary>
        /// <param name="i_"></param>
        /// <returns></returns>
        public static Int16 InverseBytes_Int16(Int16 i_)
        {
            // A negative Int16 is sign-extended in i64, but only the two low bytes are masked, so
            // the upper bits do not reach the result.
            Int64 i64 = i_;

            return (Int16)(
                ((i64 & 0x0000FF00) >> 0x08) |
                ((i64 & 0x000000FF) << 0x08)
                );
        }
        /// <summary>
        /// переворачивание байтов
        /// </summary>
        /// <param name="ab_"></param>
        public static void InverseBytes_B2(Int32	i_Ofs, ref Byte[] ab_)
        {
            // Swaps in place; needs i_Ofs + 1 inside the array.
            Byte b = ab_[i_Ofs];
            ab_[i_Ofs] = ab_[i_Ofs + 1];
            ab_[i_Ofs + 1] = b;
        }//InverseBytes_B2
        /// <summary>
        /// переворачивание байтов
        /// </summary>
        /// <param name="ab_"></param>
        public static void InverseBytes_B4(Int32	i_Ofs, ref Byte[] ab_)
        {
            // Reverses 4 bytes in place: outer pair first, then the inner pair.
            Byte b = ab_[i_Ofs];
            ab_[i_Ofs] = ab_[i_Ofs + 3];
            ab_[i_Ofs + 3] = b;

            b = ab_[i_Ofs + 1];
            ab_[i_Ofs + 1] = ab_[i_Ofs + 2];
            ab_[i_Ofs + 2] = b;
        }//InverseBytes_B4
        /// <summary>
        /// переворачивание байтов
        /// </summary>
        /// <param name="ab_"></param>
        public static void InverseBytes_B8(Int32	i_Ofs, ref Byte[] ab_)
        {
            Byte b = ab_[i_Ofs];
            ab_[i_Ofs] = ab_[i_Ofs + 7];
            ab_[i_Ofs + 7] = b;

            b = ab_[i_Ofs + 1];
            ab_[i_Ofs + 1] = ab_[i_Ofs + 6];
            ab_[i_Ofs + 6] = b;

            b = ab_[i_Ofs + 2];
            ab_[i_Ofs + 2] = ab_[i_Ofs + 5];
            ab_[i_Ofs + 5] = b;

            b = ab_[i_Ofs + 3];
            ab_[i_Ofs + 3] = ab_[i_Ofs + 4];
            ab_[i_Ofs + 4] = b;
        }//InverseBytes_B8
        /// <summary>
        /// перевесить байты и получить значение
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
        public static Int32 GetInt16_InverseBytes(Byte[] ab_, Int32 i_Ofs)
        {
            Byte[] ab = new Byte[2];
            Array.Copy(ab_, i_Ofs, ab, 0, 2);

            InverseBytes_B2(0, ref ab);

            return (Int32)BitConverter.ToInt16(ab, 0) ;
        }
        /// <summary>
        /// перевесить байты и получить значение
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
        public static Int32 GetUInt16_InverseBytes(Byte[] ab_, Int32 i_Ofs)
        {
            Byte[] ab = new Byte[2];
            Array.Copy(ab_, i_Ofs, ab, 0, 2);


            InverseBytes_B2(0, ref ab);

            return (Int32)BitConverter.ToUInt16(ab, 0) ;
        }
        /// <summary>
        /// перевесить байты и получить значение
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
        public static Int32 GetInt32_InverseBytes(Byte[] ab_, Int32 i_Ofs)
        {
            Byte[] ab = new Byte[4];
            Array.Copy(ab_, i_Ofs, ab, 0, 4);


            InverseBytes_B4(0, ref ab);

            return BitConverter.ToInt32(ab, 0);
        }
        /// <summary>
        /// перевесить байты и получить значение
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
        public static UInt32 GetUInt32_InverseBytes(Byte[] ab_, Int32 i_Ofs)
        {
            Byte[] ab = new Byte[4];
            Array.Copy(ab_, i_Ofs, ab, 0, 4);


            InverseBytes_B4(0, ref ab);

            return BitConverter.ToUInt32(ab, 0);
        }
		/// <summary>
		/// Reads in machine order without moving any offset, unlike the GetBytes_ readers.
		/// </summary>
		public static UInt32 GetUInt32(Byte[] ab_, Int32 i_Ofs)
		{
			Byte[] ab = new Byte[4];
			Array.Copy(ab_, i_Ofs, ab, 0, 4);

			
			return BitConverter.ToUInt32(ab, 0);
		}
		public static Int32 GetInt32(Byte[] ab_, Int32 i_Ofs)
		{
			Byte[] ab = new Byte[4];
			Array.Copy(ab_, i_Ofs, ab, 0, 4);

			
			return BitConverter.ToInt32(ab, 0);
		}
        #endregion InverseBytes
        #endregion set/get_Bytes[]

        #region GetBytes_Stuff
        /// <summary>
        /// Получение массива байтов с учетом, что перед данными стоит осмиволно размера массива байтов
        /// Для пустого массива Byte[] он равен 0
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
        public static Byte[] GetBytes_Bytes(Byte[] ab_, ref int i_Ofs)
        {
            // Length prefix in machine order; zero gives null, not an empty array, so callers must
            // check for null.
            Int32 i_Len = GetBytes_Int32(ab_, ref i_Ofs);
            if (i_Len == 0)
                return null;

            // A negative length or one past the end of the buffer throws; the offset has already
            // moved past the length prefix.
            if (i_Len < 0 || ab_.Length - i_Ofs < i_Len)
                throw new ArgumentException("MyHelper.GetBytes_Bytes(byte[] ab_, ref int i_Ofs). Out of range.");

            Byte[] ab = new Byte[i_Len];
            if (i_Len > 0)
                Array.Copy(ab_, i_Ofs, ab, 0, i_Len);

            i_Ofs += i_Len;

            return ab;
        }
        #region String
	    /// <summary>
	    /// получение строки из массива данных с учетом, что перед строкой длина строки
	    /// в символах, а не байтах
	    /// если длина строки = 0, то она не имеет помещений
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <returns></returns>
		public static String GetBytes_String(Byte[] ab_)
		{
			Int32 i_Ofs = 0;
			return GetBytes_String(ab_, ref i_Ofs);
		}
        /// <summary>
        /// получение строки из массива данных с учетом, что перед строкой длина строки
        /// в символах, а не байтах
        /// если длина строки = 0, то она не имеет помещений
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
        public static String GetBytes_String(Byte[] ab_, ref int i_Ofs)
        {
            // The prefix counts characters, and each takes 2 bytes, hence the division by 2 in the
            // range check.
            Int32 i32_Count = GetBytes_Int32(ab_, ref i_Ofs);
            // A zero count gives an empty string, while GetBytes_Bytes gives null for zero.
            if (i32_Count == 0)
                return "";

            if (i32_Count < 0 || (ab_.Length - i_Ofs) / 2 < i32_Count)
                throw new ArgumentException("MyHelper.GetBytes_String(byte[] ab_, ref int i_Ofs). Out of range.");

            StringBuilder oSB = new StringBuilder(i32_Count);
            // Setting Length fills the builder with that many characters so indexed writes are
            // allowed.
            oSB.Length = i32_Count;

			for (int i = 0; i < i32_Count; i++)
				oSB[i] = GetBytes_char(ab_, ref i_Ofs);

            return oSB.ToString();
        }//GetBytes_String
        /// <summary>
        /// получение строки из массива байтов с учетом того, что перед строкой стоит байт длины строки
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
		public static string GetBytes_String16_1(Byte[] ab_, ref int i_Ofs)
		{
			// The 16-bit count is in machine order and each character is one byte; this variant
			// does no range check, so a short buffer throws IndexOutOfRangeException mid-way.
			UInt16 u16_Count = GetBytes_UInt16(ab_, ref i_Ofs);
			if (u16_Count == 0)
				return "";

			StringBuilder oSB = new StringBuilder((Int32)u16_Count);
			oSB.Length = (Int32)u16_Count;

			for (int i = 0; i < u16_Count; i++)
				oSB[i] = GetBytes_Char(ab_, ref i_Ofs);

			return oSB.ToString();
		}
		/// <summary>
		/// получение строки из массива байтов с учетом того, что перед строкой стоит байт длины строки
		/// </summary>
		/// <param name="ab_"></param>
		/// <param name="i_Ofs"></param>
		/// <returns></returns>
		public static string GetBytes_String8_1(Byte[] ab_, ref int i_Ofs)
		{
			Byte b_Count = GetBytes_Byte (ab_, ref i_Ofs);
			if (b_Count == 0)
				return "";

			StringBuilder oSB = new StringBuilder((Int32) b_Count);
			oSB.Length = (Int32) b_Count;

			// A byte counter is enough here because b_Count is at most 255.
			for (byte i = 0; i < b_Count; i++)
				oSB[i] = GetBytes_Char(ab_, ref i_Ofs);

			return oSB.ToString();
		}
        #endregion String
        #region AInt32
	    /// <summary>
	    /// получение масива Int
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
        public static Int32[] GetBytes_AInt32(Byte[] ab_, ref int i_Ofs)
        {
            // A zero count gives null, matching GetBytes_Bytes.
            Int32 i32 = GetBytes_Int32(ab_, ref i_Ofs);
            if (i32 == 0)
                return null;

            // The count is checked against the bytes left divided by 4, so the loop cannot run off
            // the end.
            if (i32 < 0 || (ab_.Length - i_Ofs) / 4 < i32)
                throw new ArgumentException("MyHelper.GetBytes_AInt32(byte[] ab_, ref int i_Ofs). Out of range.");

            Int32[] ai = new Int32[i32];
			for (int i = 0; i < i32; i++)
				ai[i] = GetBytes_Int32(ab_, ref i_Ofs);
            return ai;
        }
        #endregion AInt32
        #region DateTime
	    /// <summary>
	    /// получение даты из массива данных
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
        public static DateTime GetBytes_DateTime(Byte[] ab_, ref int i_Ofs)
        {
            // The 8 bytes hold DateTime ticks, 100 ns units, with no Kind.
            return new DateTime(GetBytes_Int64(ab_, ref i_Ofs));
        }//GetBytes_DateTime
        #endregion DateTime
        #region TimeSpan
	    /// <summary>
	    /// получение даты из массива данных
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
        public static TimeSpan GetBytes_TimeSpan(Byte[] ab_, ref int i_Ofs)
        {
            return new TimeSpan(GetBytes_Int64(ab_, ref i_Ofs));
        }//GetBytes_DateTime
        #endregion TimeSpan
        //------------------------------------------------------------------
        #region GetBytes
        #region char
	    /// <summary>
	    /// получение массива байтов из стиволы
	    /// </summary>
	    /// <param name="c_"></param>
	    /// <returns></returns>
        public static Byte[] GetBytes(Char c_)
        {
            Byte[] ab = new Byte[1];
            ab[0] = (Byte)c_;

            return ab;
        }//GetBytes
        #endregion char
        #region Byte
	    /// <summary>
	    /// получение массива байтов из байта
	    /// </summary>
	    /// <param name="b_"></param>
	    /// <returns></returns>
        public static Byte[] GetBytes(Byte b_)
        {
			Byte[] ab = new Byte[1];
            ab[0] = (Byte)b_;

            return ab;
        }
        /// <summary>
        /// безопасные GetBytes для указанных типов
        /// </summary>
        /// <param name="ai_"></param>
        public static Byte[] GetBytesWithSize(Int32[] ai_)
        {
            // A null array is written as a count of 0 alone, the same bytes as an empty array, so
            // a reader cannot tell the two apart.
            if (ai_ == null)
                return BitConverter.GetBytes(0);

            Int32 i32_Count = ai_.Length;

            Int32 i_Size = Marshal.SizeOf(i32_Count);
            
            // One Int32 count followed by the elements; for 3 elements, (3 + 1) * 4 = 16 bytes.
            Byte[] ab_Result = new Byte[(i32_Count + 1) * i_Size];

            Int32 i_Ofs = 0;
            Byte[] ab = BitConverter.GetBytes(i32_Count);
            ab.CopyTo(ab_Result, i_Ofs);
            i_Ofs += i_Size;

            foreach (Int32 i in ai_)
            {
                ab = BitConverter.GetBytes(i);
                ab.CopyTo(ab_Result, i_Ofs);
                i_Ofs += i_Size;
            }

            return ab_Result;

        }//GetBytes
        /// <summary>
        /// безопасные GetBytes для указанных типов
        /// </summary>
        /// <param name="ab_"></param>
        public static Byte[] GetBytesWithSize(Byte[] ab_)
        {
            if (ab_ == null)
                return BitConverter.GetBytes(0);

            // Layout is a 4-byte length followed by the bytes, the form GetBytes_Bytes reads.
            Byte[] ab_Result = new Byte[ab_.Length + Marshal.SizeOf(ab_.Length)];

            Byte[] ab = BitConverter.GetBytes(ab_.Length);
            ab.CopyTo(ab_Result, 0);

            Array.Copy(ab_, 0, ab_Result, ab.Length, ab_.Length);

            return ab_Result;
        }//GetBytes
        /// <summary>
        /// безопасные GetBytes для указанных типов
        /// </summary>
        public static Byte[] GetBytesWithSize(String s_)
        {
            if (s_ == null)
                return BitConverter.GetBytes(0);

            // Sized for a 4-byte character count plus 2 bytes per UTF-16 unit, the form
            // GetBytes_String reads.
            Byte[] ab_Result = new Byte[s_.Length * 2 + Marshal.SizeOf(s_.Length)];

            Int32 i_Count = 0,
                i_Ofs = 0;

            Int32 i32_Count = s_.Length;
            Byte[] ab = BitConverter.GetBytes(i32_Count);
            ab.CopyTo(ab_Result, i_Ofs);
            i_Ofs += ab.Length;

            for (i_Count = 0; i_Count < s_.Length; i_Count++)
            {
                ab = BitConverter.GetBytes(s_[i_Count]);
                // With the size above, the grow path is not reached; it only doubles the buffer
                // when a character does not fit.
                if (ab_Result.Length < i_Ofs + ab.Length)
                {
                    Int32 i_Size = ab_Result.Length * 2;
                    for (; i_Size < i_Ofs + ab.Length; i_Size *= 2) ;

                    Byte[] ab_Temp = new Byte[i_Size];
                    ab_Result.CopyTo(ab_Temp, 0);
                    ab_Result = ab_Temp;
                }
                ab.CopyTo(ab_Result, i_Ofs);
                i_Ofs += ab.Length;
            }

            // Trims any unused tail left after growing.
            if (i_Ofs < ab_Result.Length)
            {
                Byte[] ab_Temp = new Byte[i_Ofs];
                Array.Copy(ab_Result, 0, ab_Temp, 0, i_Ofs);
                ab_Result = ab_Temp;
            }

            return ab_Result;
        }//GetBytes
        #endregion Byte[]
        #endregion GetBytes
        #endregion GetBytes_Stuff
        //------------------------------------------------------------------
        #region (de)serialize
        #region String
	    /// <summary>
	    /// получить строку java из массива байтов все
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <returns></returns>
        public static String GetString(Byte[] ab_)
        {
            if (ab_ == null)
                return null;

            return GetString(ab_, 0, ab_.Length);
        }//getString
	    /// <summary>
	    /// получить строку java жз массива байтов в заданных пределах
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <param name="i_Index"></param>
	    /// <param name="i_Count"></param>
	    /// <returns></returns>
		public static String GetString(Byte[] ab_, Int32 i_Index, Int32 i_Count)
		{
			if (ab_ == null)
				return null;
            // Decoded with the code page set through iCodePage, not UTF-16.
            Char[] ac = m_oEncoding.GetChars(ab_, i_Index, i_Count);

			String s = new String(ac);
            return s;

		}//GetString
        /// <summary>
        /// получить массив байтов из строки java
        /// </summary>
        /// <param name="s_"></param>
        /// <returns></returns>
        public static Byte[] GetBytes(String s_)
        {
            if (s_ == null)
                return null;

            Byte[] ab = m_oEncoding.GetBytes(s_);
            return ab;
        }//GetBytes
	    /// <summary>
	    /// GetBytes для C-строки с укздателем длины в начале в виде Int32
	    /// </summary>
	    /// <param name="s_"></param>
	    /// <param name="ab_"></param>
	    /// <param name="i_Ofs"></param>
	    /// <returns></returns>
		public static Int32 PutCString(String s_, Byte[] ab_, ref int i_Ofs)
		{
            if (s_ == null)
                return 0;

			// Bytes are encoded straight into ab_ after a 4-byte gap kept for the length; ab_ must
			// have room for both, or the encoder throws.
			Int32 i32_Result = m_oEncoding.GetBytes(s_, 0, s_.Length, ab_, i_Ofs + 4);

			// The length is written big-endian by hand, reversing BitConverter's little-endian
			// bytes.
			Byte[] ab = BitConverter.GetBytes(i32_Result);
			ab_[i_Ofs] = ab[3];
			ab_[i_Ofs + 1] = ab[2];
			ab_[i_Ofs + 2] = ab[1];
			ab_[i_Ofs + 3] = ab[0];

			i_Ofs += 4 + i32_Result;

			// Returns bytes written including the prefix; for "ab" in code page 1251, 2 + 4 = 6,
			// and i_Ofs also moves by 6.
			return i32_Result + 4;
		}//PutCString
        #endregion String
	    /// <summary>
	    /// слияние массивов данных
	    /// </summary>
	    /// <param name="ab_1"></param>
	    /// <param name="ab_2"></param>
	    /// <param name="b_AddTailSize"></param>
	    /// <returns></returns>
        public static Byte[] Merge(Byte[] ab_1, Byte[] ab_2, bool b_AddTailSize)
        {
            // With b_AddTailSize, a 4-byte length of ab_2 is put between the two arrays.
            if (b_AddTailSize)
            {
                Byte[] ab_T = BitConverter.GetBytes(ab_2.Length);
                Byte[] ab = new Byte[ab_1.Length + ab_T.Length + ab_2.Length];
                ab_1.CopyTo(ab, 0);
                ab_T.CopyTo(ab, ab_1.Length);
                ab_2.CopyTo(ab, ab_1.Length + ab_T.Length);
                return ab;
            }

            Byte[] ab_result = new Byte[ab_1.Length + ab_2.Length];
            ab_1.CopyTo(ab_result, 0);
            ab_2.CopyTo(ab_result, ab_1.Length);
            return ab_result;
            
        }//Merge
        /// <summary>
        /// загатовляемся для помещения полученных данных с приращением
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <param name="ab_Res"></param>
        public static void GetBytes(Byte[] ab_, ref int i_Ofs, ref Byte[] ab_Res)
        {
            // The buffer grows by doubling until the data fits, and ab_Res is swapped for the new
            // array, so callers must use the ref result, not an older reference.
            if (ab_Res.Length < i_Ofs + ab_.Length)
            {
                // A zero-length ab_Res doubles to 0 forever here, so the buffer must start
                // non-empty.
                Int32 i_Size = ab_Res.Length * 2;
                for (; i_Size < i_Ofs + ab_.Length; i_Size *= 2);

                Byte[] ab = new Byte[i_Size];
                ab_Res.CopyTo(ab, 0);
                ab_Res = ab;
            }

            ab_.CopyTo(ab_Res, i_Ofs);
            i_Ofs += ab_.Length;
        }//GetBytes
        #endregion serial
        /// <summary>
		/// выравнивание по битам
		/// </summary>
		/// <param name="i_Ofs"></param>
		public static Int32 AlignMod(Int32 i_Ofs, Int32 i_Mod)
		{
			// Rounds i_Ofs up to the next multiple of i_Mod; for example 5 with 4 gives 8, and 8
			// stays 8; i_Mod must not be 0.
			Int32 i_Dif = (i_Mod - (i_Ofs % i_Mod)) % i_Mod;
			Int32 i32_Result = i_Ofs + i_Dif;
			return i32_Result;
		}//AlignMod
		public static void Test()
		{
			MyHelper.AlignMod(0,4);
			MyHelper.AlignMod(1,4);
			MyHelper.AlignMod(2,4);
			MyHelper.AlignMod(3,4);
			MyHelper.AlignMod(4,4);
			MyHelper.AlignMod(5,4);
		}
	    #region TBP
	    /// <summary>
	    /// получить текстовое сообщение для TBP
	    /// </summary>
	    /// <param name="b_TPB"></param>
	    /// <param name="i_Idx"></param>
	    /// <returns></returns>
		public static string TBP_GetString(byte b_TPB, Int32 i_Idx)
		{
			// At index 0 the byte is the block version, so version codes are named as such; after
			// that the same numbers name other flags.
			if (i_Idx == 0)
			{
				switch (b_TPB)
				{
					case (Byte) ISC_TPB.isc_tpb_version1:
						return "isc_tpb_version1";
					case (Byte) ISC_TPB.isc_tpb_version3:
						return "";
				}
			}

			// Some flags share numbers with the version codes, so those cases return the flag name
			// for that value.
			switch ((ISC_TPB) b_TPB)
			{
				case ISC_TPB.isc_tpb_version1:
					return "isc_tpb_consistency";
				case ISC_TPB.isc_tpb_concurrency:
					return "isc_tpb_concurrency";
				case ISC_TPB.isc_tpb_version3: 
					return "isc_tpb_shared";
				case ISC_TPB.isc_tpb_protected:
					return "isc_tpb_protected";
				case ISC_TPB.isc_tpb_exclusive:
					return "isc_tpb_exclusive";
				case ISC_TPB.isc_tpb_wait:
					return "isc_tpb_wait";
				case ISC_TPB.isc_tpb_nowait:
					return "isc_tpb_nowait";
				case ISC_TPB.isc_tpb_read:
					return "isc_tpb_read";
				case ISC_TPB.isc_tpb_write:
					return "isc_tpb_write";
				case ISC_TPB.isc_tpb_lock_read:
					return "isc_tpb_lock_read";
				case ISC_TPB.isc_tpb_lock_write:
					return "isc_tpb_lock_write";
				case ISC_TPB.isc_tpb_verb_time:
					return "isc_tpb_verb_time";
				case ISC_TPB.isc_tpb_commit_time:
					return "isc_tpb_commit_time";
				case ISC_TPB.isc_tpb_ignore_limbo:
					return "isc_tpb_ignore_limbo";
				case ISC_TPB.isc_tpb_read_committed:
					return "isc_tpb_read_committed";
				case ISC_TPB.isc_tpb_autocommit:
					return "isc_tpb_autocommit";
				case ISC_TPB.isc_tpb_rec_version: 
					return "isc_tpb_rec_version"; 
				case ISC_TPB.isc_tpb_no_rec_version: 
					return "isc_tpb_no_rec_version"; 
				case ISC_TPB.isc_tpb_restart_requests: 
					return "isc_tpb_restart_requests"; 
				case ISC_TPB.isc_tpb_no_auto_undo: 
					return "isc_tpb_no_auto_undo"; 
				case ISC_TPB.isc_tpb_lock_timeout: 
					return "isc_tpb_lock_timeout"; 
			}

			// Unknown values are shown as the decimal number.
			return b_TPB.ToString();

		}
        /// <summary>
        /// получить текстовое сообщение для масива TBP
        /// </summary>
        /// <param name="ab_TPB"></param>
        /// <returns></returns>
		public static string TBP_GetString(byte[] ab_TPB)
		{
			if (ab_TPB == null)
				return "";

			string s = "";
			for (int i = 0; i < ab_TPB.Length; i ++)
			{
				if (s.Length > 0)
					s += "," + " ";
				// The index is passed so the first byte is read as the version byte.
				s += TBP_GetString(ab_TPB[i], i);
			}

			return s;
		}
            #endregion TBP

        //------------------------------------------------------------------
        #region byte[]
	    /// <summary>
	    /// приведение строки в массив байтов
	    /// </summary>
	    /// <param name="s_"></param>
	    /// <returns></returns>
        public static Byte[] ToByte(string s_)
        {
            // Each character keeps only its low 8 bits; characters above 255 are cut.
            Byte[] ab = new Byte[s_.Length];

            for (int i = 0; i < s_.Length; i++)
                ab[i] = (Byte)s_[i];

            return ab;
        }//ToByte
	    /// <summary>
	    /// приведения массива байтов в строку HEX-строка
	    /// </summary>
	    /// <param name="ab_"></param>
	    /// <returns></returns>
		public static String Bytes2String(Byte[] ab_)
		{
			if (ab_ == null)
				return "";

			String s = "";
			foreach (Byte b in ab_)
			{
				// Two lower-case hex digits per byte, with no separators; for example {0x0A, 0xFF}
				// gives "0aff".
				String ss = Convert.ToString(b, 16);
				if (ss.Length < 2)
					ss = "0" + ss;
				s += ss;
			}

			return s;
		}
	    /// <summary>
	    /// приведения массива байтов из строки HEX-строка
	    /// </summary>
	    /// <param name="s_"></param>
	    /// <returns></returns>
        public static Byte[] String2Bytes(String s_)
        {
            // An odd-length string gives null; a bad hex digit makes Convert.ToByte throw.
            if (s_.Length % 2 != 0)
                return null;

            Byte[] ab = new Byte[s_.Length / 2];
            for (int i = 0; i < s_.Length - 1; i += 2)
                ab[i / 2] = Convert.ToByte(s_.Substring(i, 2) , 16);

            return ab;
        }
        #endregion

        #region vaste

        #region GetString
	    /// <summary>
	    /// приведение строки в массив байтов
	    /// </summary>
	    /// <param name="s"></param>
	    /// <returns></returns>
        public static Byte[] StringToByte(string s)
        {
            Byte[] ab = new Byte[s.Length];
            for (int i = 0; i < s.Length; i++)
                ab[i] = (Byte) s[i];
            return ab;
        }
        #endregion GetSTring
        #region CString
        /// <summary>
        /// Получение длины CString с помещением его в массив байтов, если он есть
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
        public static Int32 GetBytes_CString(Byte[] ab_, ref Int32 i_Ofs)
        {
            Byte[] ab_Result = null;
            return GetBytes_CString(ab_, ref i_Ofs, ref ab_Result);
        }
        /// <summary>
        /// Получение длины CString с помещением его в массив байтов, если он есть
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
        public static Int32 GetBytes_CString(Byte[] ab_, ref Int32 i_Ofs, ref Byte[] ab_Result)
        {
            // The first 16-bit value is skipped; the length is the next 16 bits in reversed byte
            // order.
            GetBytes_Int16(ab_, ref i_Ofs);
            UInt16 ui16 = GetBytes_UInt16_Inverse(ab_, ref i_Ofs);
            if (ui16 == 0)
                return 0;

            if (ab_Result != null)
            {
                // A buffer that is too small is replaced by one of exactly the data length; a
                // bigger buffer is kept, with its tail left alone.
                if (ab_Result.Length < ui16)
                    ab_Result = new Byte[ui16];
                Array.Copy(ab_, i_Ofs, ab_Result, 0, ui16);
            }

            //align
            i_Ofs += ui16;
            // Moves past padding to the next 4-byte boundary; a length of 5 gives (4 - 5) & 3 = 3,
            // so 8 bytes in all.
            int i32_Align = (4 - ui16) & 3;
            if (i32_Align != 0)
                i_Ofs += i32_Align;

            return ui16;
        }
        #endregion CString

        #region StatusVector
        /// <summary>
        /// Получение вектора статуса с сервера в клиентском формате - т.е.
        /// с потерей определенной информации
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <returns></returns>
        public static bool GetBytes_StatusVector(Byte[] ab_, ref Int32 i_Ofs)
        {
            while (true)
            {
                // Returns false when fewer than 4 bytes are left, before any read.
                if (ab_.Length - i_Ofs - 4 < 0)
                    return false;

                // Each entry is a reversed-order Int32 tag; only isc_arg_end stops the loop with
                // true.
                ISC_STATUS isc_status = (ISC_STATUS)GetBytes_Int32_Inverse(ab_, ref i_Ofs);
                switch (isc_status)
                {
                    case ISC_STATUS.isc_arg_end:
                        {
                            return true;
                        }
                    case ISC_STATUS.isc_arg_interpreted:
                        // These tags are logged and their string payload (length, text and
                        // padding) is skipped.
                        MyError.ErrorLog("[BUGCHECK] GetBytes_StatusVector.isc_arg_interpreted");
                        GetBytes_CString(ab_, ref i_Ofs);
                        break;
                    case ISC_STATUS.isc_arg_string:
                        MyError.ErrorLog("[BUGCHECK] GetBytes_StatusVector.isc_arg_string");
                        GetBytes_CString(ab_, ref i_Ofs);
                        break;
                    case ISC_STATUS.isc_arg_cstring:
                        MyError.ErrorLog("[BUGCHECK] GetBytes_StatusVector.isc_arg_cstring");
                        GetBytes_CString(ab_, ref i_Ofs);
                        break;

                    default:
                        // Any other tag is followed by one Int32 value, which is skipped.
                        GetBytes_Int32_Inverse(ab_, ref i_Ofs);
                        break;
                }
            }
        }//GetBytes_StatusVector
        #endregion StatusVector
        #endregion vaste

        #region Timer
        /// <summary>
        /// существующая точка во времени
        /// </summary>
        private static DateTime m_dtStart = DateTime.Now;
        /// <summary>
        /// последниц засечка "сейчас"
        /// </summary>
        private static DateTime m_dtNow = m_dtStart;
        /// <summary>
        /// синхронизация часов
        /// </summary>
        private static System.Threading.Timer m_timerClock = new System.Threading.Timer(OnTimer_Clock, null, 100, 100);
        /// <summary>
        /// класс небольшого объекта для перепрыгивания 32-битового тика на 64-битный
        /// </summary>
        private class MyTickCount
        {
            /// <summary>
            /// смещение счета при перепрыгивании
            /// </summary>
            private Int64 m_iClockOffset = 0;
            /// <summary>
            /// получить счет
            /// </summary>
            /// <returns></returns>
			public Int64 GetTickCount()
			{
	            // Environment.TickCount wraps from Int32.MaxValue to negative after about 24.9
	            // days; this widens it to a 64-bit count by adding 2^32 to a running offset when a
	            // wrap is seen.
	            lock(this)
	            {
		            Int32 i32_Now = Environment.TickCount;
		            // A wrap is counted only when the previous sample was positive and the current
		            // one is negative, so calls must come often enough that one wrap is never
		            // missed between two samples; the 100 ms clock timer keeps calling it.
		            if (m_iGetTickCount_Prev > 0)
		            {
			            if (i32_Now < 0)
				            m_iClockOffset += 0x100000000;
		            }
		            m_iGetTickCount_Prev = i32_Now;

		            // Example: previous sample 2147483000, current sample -2147483000 after the
		            // wrap; the offset becomes 4294967296 and the result is 2147484296, still
		            // rising.
		            Int64 iRes = m_iClockOffset + i32_Now;
				return iRes;
	            }
			}//GetTickCount
            /// <summary>
            /// запомненный предыдущий счет
            /// </summary>
	        Int32 m_iGetTickCount_Prev = Environment.TickCount;
        }//MyTickCount
        /// <summary>
        /// объект небольшого класса
        /// </summary>
        private static MyTickCount m_oMyTickCount = new MyTickCount();
        /// <summary>
        /// окончание перескока тика
        /// </summary>
        private static Int64 m_iClockStart = GetTickCount();
        /// <summary>
        /// получить текущий 64-битный счет
        /// </summary>
        /// <returns></returns>
        private static Int64 GetTickCount()
        {
            return m_oMyTickCount.GetTickCount();
        }//GetTickCount
        /// <summary>
        /// получить текущую дату-время
        /// </summary>
        public static DateTime Now
        {
            get
            {
                // The value is refreshed by the timer roughly every 100 ms, so two reads close
                // together can return the same time.
                return m_dtNow;
            }
        }
        /// <summary>
        /// получить текущий tick
        /// </summary>
        public static Int64 ClockNow64
        {
            get
            {
                // Unlike Now, this is sampled on each call, in milliseconds on the widened 64-bit
                // scale.
                return GetTickCount();
            }
        }
        /// <summary>
        /// Внутренний обработчик для синхронизации времени
        /// </summary>
        /// <param name="state"></param>
        private static void OnTimer_Clock(Object state)
        {
            // Now is advanced from the tick count rather than read from DateTime.Now each time, so
            // reading Now costs only a field read.
            Int64 i64_Now = GetTickCount();
            Int64 i64_Dif = i64_Now - m_iClockStart;
            // Within 0 to 10 s of the last anchor, Now is the anchor time plus the elapsed ticks
            // in milliseconds.
            if (0 < i64_Dif)
                if (i64_Dif < 10000)
                    //если разница начала и окончания в пределах допустимого
                {
                    m_dtNow = m_dtStart.AddMilliseconds(i64_Now - m_iClockStart);
                    return;
                }

            // When the elapsed ticks are negative or 10 s or more, the anchor is taken again from
            // DateTime.Now, so wall-clock changes show up within about 10 s; with no elapsed ticks
            // nothing changes.
            if (0 != i64_Dif)
            {
                m_dtStart = DateTime.Now;
                m_dtNow = m_dtStart;
                m_iClockStart = i64_Now;
            }
        }//OnTimer_Clock
        #endregion Timer

        #region Convert_ToBLR_CODE
        /// <summary>
        /// перевод SQL_TYPE в BLR_CODE
        /// </summary>
        /// <param name="e_SQLType"></param>
        /// <returns></returns>
        public static BLR_CODE Convert_ToBLR_CODE(SQL_TYPE e_SQLType)
        {
            switch (e_SQLType)
            {
                case SQL_TYPE.SQL_TEXT:
                case SQL_TYPE.SQL_TEXT_NULLABLE:
                    return BLR_CODE.blr_text;

                case SQL_TYPE.SQL_VARYING:
                case SQL_TYPE.SQL_VARYING_NULLABLE:
                    return BLR_CODE.blr_varying;

                case SQL_TYPE.SQL_SHORT:
                case SQL_TYPE.SQL_SHORT_NULLABLE:
                    return BLR_CODE.blr_short;

                case SQL_TYPE.SQL_LONG:
                case SQL_TYPE.SQL_LONG_NULLABLE:
                    return BLR_CODE.blr_long;

                case SQL_TYPE.SQL_FLOAT:
                case SQL_TYPE.SQL_FLOAT_NULLABLE:
                    return BLR_CODE.blr_float;

                case SQL_TYPE.SQL_DOUBLE:
                case SQL_TYPE.SQL_DOUBLE_NULLABLE:
                    return BLR_CODE.blr_double;

                case SQL_TYPE.SQL_D_FLOAT:
                case SQL_TYPE.SQL_D_FLOAT_NULLABLE:
                    return BLR_CODE.blr_d_float;

                case SQL_TYPE.SQL_TIMESTAMP:
                case SQL_TYPE.SQL_TIMESTAMP_NULLABLE:
                    return BLR_CODE.blr_timestamp; //blr_timestamp

                case SQL_TYPE.SQL_BLOB:
                case SQL_TYPE.SQL_BLOB_NULLABLE:
                    return BLR_CODE.blr_blob_id; //blr_blob_id

                case SQL_TYPE.SQL_QUAD:
                case SQL_TYPE.SQL_QUAD_NULLABLE:
                    return BLR_CODE.blr_quad; //blr_quad

                case SQL_TYPE.SQL_TYPE_TIME:
                case SQL_TYPE.SQL_TYPE_TIME_NULLABLE:
                    return BLR_CODE.blr_sql_time; //blr_sql_time

                case SQL_TYPE.SQL_TYPE_DATE:
                case SQL_TYPE.SQL_TYPE_DATE_NULLABLE:
                    return BLR_CODE.blr_sql_date; //blr_sql_date

                case SQL_TYPE.SQL_INT64:
                case SQL_TYPE.SQL_INT64_NULLABLE:
                    return BLR_CODE.blr_int64; 

            }

            MyError.ErrorLog("[BUGCHECK] Convert_ToBLR_CODE(" + e_SQLType.ToString() + ")");
            // An unmapped type is logged and 0 is returned, so Compare then gives false unless
            // right is also 0.
            return (BLR_CODE)0;
        }//Convert_ToBLR_CODE
        /// <summary>
        /// сравнение соответствия SQL_TYPE и BLR_CODE
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool Compare(SQL_TYPE left, BLR_CODE right)
        {
            return Convert_ToBLR_CODE(left) == right;
        }//Compare
        #endregion Convert_ToBLR_CODE

        #region DateTimeWms2String
        /// <summary>
        /// отображение даты-времени dd.MM.yyyy HH:mm:ss.xxx
        /// </summary>
        /// <param name="dt_"></param>
        /// <param name="i_Digits"></param>
        /// <returns></returns>
        public static String DateTimeWms2String(DateTime dt_, Int32 i_Digits)
        {
            String s = dt_.ToString("dd.MM.yyyy HH:mm:ss");

            //дополнительные разряды
            if (i_Digits <= 0)
                return s;

            // Milliseconds are left-padded to i_Digits but never cut, so 123 with 2 digits stays
            // "123".
            String s_Temp = dt_.Millisecond.ToString();
            for (; s_Temp.Length < i_Digits; s_Temp = "0" + s_Temp);

            return s + "." + s_Temp;
        }//DateTimeWms2String
        /// <summary>
        /// отображение времени HH:mm:ss(.xxx)
        /// </summary>
        /// <param name="dt_"></param>
        /// <param name="i_Digits"></param>
        /// <returns></returns>
        public static String TimeWms2String(DateTime dt_, Int32 i_Digits)
        {
            String s = dt_.ToString("HH:mm:ss");

            //дополнительные разряды
            if (i_Digits <= 0)
                return s;

            String s_Temp = dt_.Millisecond.ToString();
            for (; s_Temp.Length < i_Digits; s_Temp = "0" + s_Temp);

            return s + "." + s_Temp;
        }//TimeWms2String
        /// <summary>
        /// отображение времени TimeSpan hH:mm:ss(.xxx)
        /// </summary>
        /// <param name="ts_"></param>
        /// <param name="i_Digits"></param>
        /// <returns></returns>
        public static String TimeSpanWms2String(TimeSpan ts_, Int32 i_Digits)
        {
            String s_Result = ts_.ToString();

            // The fraction separator may be '.' or ',', depending on what TimeSpan.ToString
            // writes.
            int i_Ofs = s_Result.IndexOfAny(new char[] { '.', ',' }, s_Result.LastIndexOf(':') + 1);
            if (i_Ofs < 0)
            {
                if (i_Digits <= 0)
                    return s_Result;

                s_Result += ".";
                for (i_Ofs = 0; i_Ofs < i_Digits; i_Ofs++)
                    s_Result += "0";

                return s_Result;
            }

            //количество реальных
            i_Ofs = s_Result.Length - i_Ofs - 1;

            // Extra fraction digits are cut from the end to leave i_Digits.
            if (i_Ofs > i_Digits)
                return s_Result.Substring(0, s_Result.Length - (i_Ofs - i_Digits));
            for (; i_Ofs < i_Digits; i_Ofs++)
                s_Result.Insert(i_Ofs + 1, "0");

            return s_Result;
        }//TimeSpanWms2String
        #endregion DateTimeWms2String

        #region Date2String
        /// <summary>
        /// отображение даты-времени dd.MM.yyyy
        /// </summary>
        /// <param name="dt_"></param>
        /// <returns></returns>
        public static String Date2String(DateTime dt_)
        {
            String s = dt_.ToString("dd.MM.yyyy");
            return s;
        }//Date2String
        #endregion Date2String

        public static void GetBytes_Buffer(Byte[] ab_, ref int i_Ofs, ref Byte[] ab_Res)
        {
            if (ab_Res.Length < i_Ofs + ab_.Length)
            {
                Int32 i_Size = ab_Res.Length * 2;
                for (; i_Size < i_Ofs + ab_.Length; i_Size *= 2) ;

                Byte[] ab = new Byte[i_Size];
                ab_Res.CopyTo(ab, 0);
                ab_Res = ab;
            }//if (ab_Dest.Length < i_Ofs + ab_.Length)

            ab_.CopyTo(ab_Res, i_Ofs);
            i_Ofs += ab_.Length;
        }//GetBytes_Buffer
        public static String SaveCFG_ParamName_Grow(String s_Param)
        {
            // Names shorter than 36 are padded to 40 columns, longer ones to 50, so values line up
            // in the file.
            if (s_Param.Length < 36)
                return s_Param.PadRight(40, ' ');
            else
                return s_Param.PadRight(50, ' ');
        }//

        #region MD5
        /// <summary>
        /// Подсчет хэш-кода по MD5
        /// </summary>
        /// <param name="ab_"></param>
        /// <returns></returns>
        public static Byte[] MD5_ComputeHash(Byte[] ab_)
        {
            if (ab_ == null)
                return null;
            return m_md5.ComputeHash(ab_);

        }//MD5_GetBytes

        /// <summary>
        /// Подсчет хэш-кода по MD5 с разделением на 4 части
        /// </summary>
        /// <param name="ab_"></param>
        /// <returns></returns>
        public static UInt32[] MD5_ComputeHash32(Byte[] ab_)
        {
            if (ab_ == null)
                return null;

            Byte[] ab = m_md5.ComputeHash(ab_);
            int i_32Count = ab.Length / 4;
            // MD5 gives 16 bytes, so this is four UInt32 values in machine order.
            if ((ab.Length & 0x03) != 0)
                throw new Exception("MD5.ComputeHash().Length=" + ab.Length);

            UInt32[] aui = new UInt32[ab.Length / 4];
            for (int i = 0; i < i_32Count; i++)
                aui[i] = BitConverter.ToUInt32(ab, i * 4);

            return aui;
        }//MD5_GetBytes
        /// <summary>
        /// сравнение двух массивов по 4 байта
        /// </summary>
        /// <param name="aui_Left"></param>
        /// <param name="aui_Right"></param>
        /// <returns></returns>
        public static bool Compare(UInt32[] aui_Left, UInt32[] aui_Right)
        {
            if (aui_Left == null)
                return aui_Right == null;
            if (aui_Right == null)
                return false;

            if (aui_Left.Length != aui_Right.Length)
                return false;

            for (int i = 0; i < aui_Left.Length; i++)
                if (aui_Left[i] != aui_Right[i])
                    return false;

            return true;
        }//Compare
        #endregion MD5

        /// <summary>
        /// Копирование массива байтов
        /// </summary>
        /// <param name="ab_"></param>
        /// <returns></returns>
        public static Byte[] CopyArray(Byte[] ab_)
        {
            if (ab_ == null)
                return null;

            Byte[] ab = new Byte[ab_.Length];
            Array.Copy(ab_, ab, ab_.Length);

            return ab;
        }//CopyArray(Byte[] ab_)
        /// <summary>
        /// Копирование массива байтов
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Size"></param>
        /// <returns></returns>
        public static Byte[] CopyArray(Byte[] ab_, Int32 i_Size)
        {
            if (ab_ == null)
                return null;

            Byte[] ab = new Byte[i_Size];
            // i_Size may be smaller than ab_; a larger one throws.
            Array.Copy(ab_, ab, i_Size);

            return ab;
        }//CopyArray
        /// <summary>
        /// Копирование массива байтов
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Size"></param>
        /// <param name="i_Offset"></param>
        /// <returns></returns>
        public static Byte[] CopyArray(Byte[] ab_, Int32 i_Size, Int32 i_Offset)
        {
            if (ab_ == null)
                return null;

            Byte[] ab = new Byte[i_Size];
            Array.Copy(ab_, i_Offset, ab, 0, i_Size);

            return ab;
        }//CopyArray
        /// <summary>
        /// Копирование массива байтов
        /// </summary>
        /// <param name="aui_"></param>
        /// <returns></returns>
        public static UInt32[] CopyArray(UInt32[] aui_)
        {
            if (aui_ == null)
                return null;

            UInt32[] aui = new UInt32[aui_.Length];
            Array.Copy(aui_, aui, aui_.Length);

            return aui;
        }//CopyArray
        /// <summary>
        /// Копирование массива байтов
        /// </summary>
        /// <param name="ai_"></param>
        /// <returns></returns>
        public static Int32[] CopyArray(Int32[] ai_)
        {
            if (ai_ == null)
                return null;

            Int32[] ai = new Int32[ai_.Length];
            Array.Copy(ai_, ai, ai_.Length);

            return ai;
        }//CopyArray


        /// <summary>
        /// Получить массив байтов определенной длины
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <param name="i_Size"></param>
        /// <param name="ab_Res"></param>
        public static void GetBytes(Byte[] ab_, ref Int32 i_Ofs, Int32 i_Size, ref Byte[] ab_Res)
        {
            // ab_Res is not grown; it must already hold i_Size bytes.
            Array.Copy(ab_, i_Ofs, ab_Res, 0, i_Size);
            i_Ofs += i_Size;
        }//GetBytes
        /// <summary>
        /// Получить массив байтов определенной длины
        /// </summary>
        /// <param name="ab_"></param>
        /// <param name="i_Ofs"></param>
        /// <param name="i_Size"></param>
        /// <param name="ab_Res"></param>
        public static void GetBytes_Inverse(Byte[] ab_, ref Int32 i_Ofs, Int32 i_Size, ref Byte[] ab_Res)
        {
            // Copies i_Size bytes reversed; for example bytes 01 02 03 are written as 03 02 01.
            for (int i = 0; i < i_Size; i ++)
                ab_Res[i] = ab_[i_Ofs + i_Size - i - 1];

            i_Ofs += i_Size;
        }//GetBytes

        /// <summary>
        /// абра-кадабра
        /// </summary>
        public static Int32	iTraceShort = 0;
        /// <summary>
        /// абра-кадабра
        /// </summary>
        public static String sCurrentPath = "";
        public static void AddTrace(String s_Prefix, Int32 i_Type, Byte[] ab_, Int32 i_Size, Int32 i_Offset, String s_FilePath, Mutex	mutex_)
        {
            if (ab_ == null)
                return;

            StreamWriter oSW = null;

            // The mutex, when given, serialises appends to one trace file across threads or
            // processes; it is released in finally even when writing fails.
            if (mutex_ != null)
                mutex_.WaitOne();

            try
            {
                oSW = File.AppendText(s_FilePath);

                String s = "";
                if (s_Prefix.Length > 0)
                    s = s_Prefix + " ";

                switch (i_Type)
                {
                    case -1:
                        s = s + "" + "";
                        break;
                    case 0:
                        s = s + "    IN " + "";
                        break;
                    case 1:
                        s = s + "    OUT" + "";
                        break;
                    case 2:
                        s = s + "EMU_IN " + "";
                        break;
                    case 3:
                        s = s + "EMU_OUT" + "";
                        break;
                    default:
                        s = s + i_Type + "";
                        break;
                }

                // The size shown is the full size before any cut by iTraceShort.
                s = s + " [" + i_Size.ToString().PadLeft(5, '0') + "] ";

                // iTraceShort above 0 caps how far the dump goes; 0 or less means no cap.
                if (iTraceShort > 0)
                    if (i_Size > iTraceShort)
                        i_Size = iTraceShort;

                int i = i_Offset;
                // i_Size acts as an end index, not a count, when i_Offset is not 0, and it is also
                // kept below the array length.
                for (; i < i_Size && i < ab_.Length; i++)
                {
                    // A bar starts each group of 4 bytes; bytes are in decimal, zero shown as "."
                    // and right-aligned to 3 columns.
                    if (i % 4 == 0)
                        s = s + @"|";
                    else
                        s = s + " ";

                    if (ab_[i] == 0)
                        s = s + "  .";
                    else if (ab_[i] < 10)
                        s = s + "  " + ab_[i];
                    else if (ab_[i] < 100)
                        s = s + " " + ab_[i];
                    else
                        s = s + ab_[i];
                }

                oSW.WriteLine(s);

            }
            catch (IOException e)
            {
                MyError.ErrorLog("IOException: " + e);
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
            finally
            {
                if (oSW != null)
                    oSW.Close();

                if (mutex_ != null)
                    mutex_.ReleaseMutex();
            }
        }//AddTrace
        private static String m_sRealtimeConfigPath = @"RealtimeConfig";
        /// <summary>
        /// получить строку-имя файла пути
        /// </summary>
        /// <param name="s_FileName"></param>
        /// <returns></returns>
        public static String RealtimeConfigPathGet(String s_FileName)
        {
            if (m_sRealtimeConfigPath == null || m_sRealtimeConfigPath.Length == 0)
                return s_FileName;

            return m_sRealtimeConfigPath + @"\" + s_FileName;
        }

        /// <summary>
        /// проверка и установка штатного ("кругового") файла пути
        /// </summary>
        /// <param name="s_FileName"></param>
        /// <returns></returns>
        public static String RealtimeConfigPathCheck(String s_FileName)
        {
            if (m_sRealtimeConfigPath == null || m_sRealtimeConfigPath.Length == 0)
                return s_FileName;



            // Looks under sCurrentPath for the folder; if it is missing, it is created there, and
            // the process current directory is changed so the relative path is resolved against
            // it.
            String[] as_ = Directory.GetDirectories(sCurrentPath, m_sRealtimeConfigPath);
            if (as_.Length > 0)
                return m_sRealtimeConfigPath + @"\" + s_FileName;

            Directory.SetCurrentDirectory(sCurrentPath);
            Directory.CreateDirectory(m_sRealtimeConfigPath);
            return m_sRealtimeConfigPath + @"\" + s_FileName;

        }//RealtimeConfigPathCheck
        /// <summary>
        /// получить полный путь для текущего "кругового" файла
        /// </summary>
        /// <returns></returns>
        public static String RealtimeConfigDirectoryGet()
        {
            if (m_sRealtimeConfigPath == null || m_sRealtimeConfigPath.Length == 0)
                return sCurrentPath;

            if (sCurrentPath.Length == 0)
                return sCurrentPath;

            return Path.Combine(sCurrentPath, m_sRealtimeConfigPath);
        }//

        #region WorkWithIITs
        /// <summary>
        /// Получить массив байтов из строки IP-адреса
        /// </summary>
        /// <param name="s_"></param>
        /// <returns></returns>
        public static Byte[] String2IP(String s_)
        {
            String[] as_ = s_.Split('.');
            Byte[] ab = new Byte[as_.Length];

            for (int i = 0; i < as_.Length; i++)
            {
                String s = as_[i];
                try
                {
                    // A part that is not a number from 0 to 255 becomes 0, and the part count is
                    // not checked to be 4.
                    ab[i] = Convert.ToByte(s);
                }
                catch
                {
                    ab[i] = 0;
                }
            }
            return ab;
        }//String2IP
        #endregion WorkWithIITs
        #region StatusVector
        /// <summary>
        /// Добавление вектора статуса в массив байтов
        /// </summary>
        /// <param name="lo_StatusVector"></param>
        /// <returns></returns>
        public static byte[] GetBytes_StatusVector(System.Collections.Generic.List<Object> lo_StatusVector)
        {
            int i_StatusVectorLength = 0;
            // Each string entry takes a 4-byte length, the bytes and a 2-byte zero tail; the
            // length counts the bytes plus that tail.
            int i_SVLLength = 2;

            foreach (Object o in lo_StatusVector)
            {
                if (o.GetType() == typeof(Byte[]))
                {
                    Byte[] ab = (Byte[])o;
                    i_StatusVectorLength += ab.Length;
                    i_StatusVectorLength += 4; //размер длип строки
                    i_StatusVectorLength += i_SVLLength;
                    continue;
                }
                if (o.GetType() == typeof(Int32))
                {
                    i_StatusVectorLength += 4; //размер данных
                    continue;
                }
                // Other types are logged and take no space, and the second loop also skips them,
                // so the size stays in step.
                MyError.ErrorLog("недопустимый тип " + o.GetType().ToString());
            }


            Byte[] ab_StatusVector = new Byte[i_StatusVectorLength];

            {
                Int32 i_Ofs = 0;
                foreach (Object o in lo_StatusVector)
                {
                    if (o.GetType() == typeof(Byte[]))
                    {
                        Byte[] ab = (Byte[])o;
                        // The buffer is sized exactly in the first loop, so GetBytes_Buffer never
                        // grows it here.
                        GetBytes_Buffer(BitConverter.GetBytes(ab.Length + i_SVLLength), ref i_Ofs, ref ab_StatusVector);
                        GetBytes_Buffer(ab, ref i_Ofs, ref ab_StatusVector);
                        GetBytes_Buffer(BitConverter.GetBytes((Int16)0), ref i_Ofs, ref ab_StatusVector);
                        continue;
                    }
                    if (o.GetType() == typeof(Int32))
                    {
                        GetBytes_Buffer(BitConverter.GetBytes((Int32)o), ref i_Ofs, ref ab_StatusVector);
                        continue;
                    }

                }

                return ab_StatusVector;


            }
        }//GetBytes_StatusVector
        #endregion StatusVector
        #region CompareStringAsInt32
        /// <summary>
        /// Метод сравнивает к Int32
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int CompareStringAsInt32(String x, String y)
        {
            if (x == null)
                if (y == null)
                    return 0;
                else
                    return -1;
            if (y == null)
                return 1;

            Int32 i_x, i_y;
            try
            {
                i_x = Convert.ToInt32(x);
            }
            catch
            {
                // Text that is not a number sorts as Int32.MinValue, before every number and level
                // with another non-number, while null sorts before that.
                i_x = Int32.MinValue;
            }
            try
            {
                i_y = Convert.ToInt32(y);
            }
            catch
            {
                i_y = Int32.MinValue;
            }
            return i_x.CompareTo(i_y);
        }//CompareStringAsInt16
        #endregion CompareStringAsInt32
        static System.Security.Cryptography.MD5 m_md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();


        /// <summary>
        /// массив в текст
        /// </summary>
        /// <param name="ab_"></param>
        /// <returns></returns>
        public static String AB2HEX(byte[] ab_)
        {
            String s_ = "";
            for (int i = 0; i < ab_.Length; i++)
            {
                Byte b = ab_[i];
                // Hex form of the trace layout: a bar every 4 bytes and each byte right-aligned to
                // 3 columns.
                s_ += ((i % 4 == 0) ? "|" : " ") + b.ToString("X2").PadLeft(3, ' ');
            }
            return s_;
        }
        /// <summary>
        /// выравнивание
        /// </summary>
        /// <param name="i_Offset"></param>
        /// <param name="i_DataSize"></param>
        /// <returns></returns>
        public static int DataAlign(int i_Offset, int i_DataSize)
        {
            // Rounds up to a multiple of i_DataSize, which must be a power of two; for example 5
            // with 4 gives 8.
            return (i_Offset + i_DataSize - 1) & ~(i_DataSize - 1);
        }


        #region конструктор
        /// <summary>
        /// конструктор
        /// </summary>
        public MyHelper()
        {
        }
        #endregion конструктор
    }
}
