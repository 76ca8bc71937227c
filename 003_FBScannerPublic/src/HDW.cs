/*
 * Builds a machine fingerprint from processor data and WMI properties, hashes it with MD5, and
 * wraps one shared RSA key for signing, encryption and verification. GetInfo joins the kernel32
 * processor fields with selected WMI values for processor, baseboard, BIOS and operating system,
 * and GetID hashes that text into 16 bytes. Every RSA method uses the static m_oRSA field, so one
 * of the Load methods must have succeeded before Sign, Encrypt, Decrypt, HashAndSign,
 * VerifySignedHash or Verify is called. TrOut decrypts a registry "Key" value with the embedded
 * key and returns the whole days left until the date it holds, when that count is between 1 and 7.
 */
using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;

namespace FBScannerPublic
{
    public class HDW
    {
		#region my_install

		static public string sInstallerRegKeyRoot = @"SOFTWARE\GardaVex";
		static public string sInstallerMySubKey = @"FBScanner";
		/// <summary>
		/// Full local-machine subkey path that TrOut reads the "Key" value from.
		/// </summary>
		static public string sInstallerRegKeyMy = sInstallerRegKeyRoot + @"\" + sInstallerMySubKey;

		#endregion my_install

		#region Определение идентификатора устройства
		#region Definitions

		/// <summary>
		/// Explicit layout overlays the fields: dwOemId spans bytes 0-3, wProcessorArchitecture
		/// shares bytes 0-1 and wReserved bytes 2-3. For example, architecture 9 with reserved 0
		/// reads back as dwOemId 9 on little-endian.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
        private struct _PROCESSOR_INFO_UNION
        {
            [FieldOffset(0)]
            internal uint dwOemId;
            [FieldOffset(0)]
            internal ushort wProcessorArchitecture;
            [FieldOffset(2)]
            internal ushort wReserved;
        }

        // wrapper 'SYSTEM_INFO' includes '_PROCESSOR_INFO_UNION'
        private struct SYSTEM_INFO
        {
            /// <summary>
            /// Fields are marshalled in declaration order, so this order and these sizes must match
            /// the native SYSTEM_INFO or later fields read wrong values.
            /// </summary>
            internal _PROCESSOR_INFO_UNION uProcessorInfo;
            public uint dwPageSize;
            public System.IntPtr lpMinimumApplicationAddress;
            public System.IntPtr lpMaximumApplicationAddress;
            public System.IntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort dwProcessorLevel;
            public ushort dwProcessorRevision;
        }

        [DllImport("kernel32.dll")]
        static extern void GetSystemInfo([MarshalAs(UnmanagedType.Struct)] ref SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// Produces newline-separated processor values with a leading "\n" and no trailing one. The
        /// WMI text appended after it starts each value with "\n", so the joined string stays one
        /// value per line.
        /// </summary>
        static string GetSystemInfo()
        {
            SYSTEM_INFO si = new SYSTEM_INFO();
            GetSystemInfo(ref si);
            
            string   _s = "\n";
            _s += si.dwProcessorType + "\n";
			_s += si.dwProcessorLevel + "\n";
			_s += si.dwProcessorRevision + "\n";
			_s += si.dwNumberOfProcessors+ "\n";
			_s += si.uProcessorInfo.wProcessorArchitecture+ "\n";
			_s += si.uProcessorInfo.dwOemId;
			return _s;
		      
        }
        /// <summary>
        /// Enumerates every instance of the Win32_ class and appends "\n" plus each requested
        /// property that is a string, or each element of a string array. Values of any other type,
        /// such as numbers, add nothing.
        /// </summary>
        private static string GetWMIInfo(string s_Object, string[] as_Items)
        {
            try
            {
                string _s_Result = "";
                SelectQuery query = new SelectQuery("Win32_" + s_Object);

                ManagementObjectSearcher searcher =	new ManagementObjectSearcher(query);

                // Get the object from the ManagmentObjectSearcher's Get() method
				foreach (ManagementObject mObject in searcher.Get())
                    {
                        // Add the value of each item to the result string
					
	                foreach (string item in as_Items)
	                {
                        try
                        {
                        // A null value makes GetType throw, and an unknown property name throws
                        // too. Both land in the empty catch, so that item is skipped without
                        // error.
                        object _o = mObject[item];
                        if (_o.GetType() == typeof(string))
                        {
							_s_Result += "\n" + _o.ToString();
	                    }

                        if (_o.GetType() == typeof(string[]))
                        {
                            string[] _as = (string[])_o;
                            foreach (string s in _as)
                            {
								_s_Result += "\n" + s.ToString();
                            }
                        }
                        }
                        catch {}
                    }
                }
                return _s_Result;
            }
			catch (ManagementException ex)
			{
				// On NotFound the literal text "NotFound" is returned, and it then becomes part of
				// the fingerprint.
				if (ex.ErrorCode == ManagementStatus.NotFound)
				{
					return "NotFound";
				}
				else
				{
					MyError.ErrorLog("GetWMIInfo.ManagementException: " + ex + "\nErrorCode=" + ex.ErrorCode.ToString() +
						"\ns_Object=" + s_Object +
						"\nas_Items[]=" + as_Items.Length.ToString());
						
					// Any other WMI failure is logged with its error code and rethrown as a plain
					// Exception that carries only the class name.
					throw new Exception("GetWMIInfo.ManagementException (" + s_Object + ")");
				}
			}
            catch(Exception ex)
            {
					MyError.ErrorLog("GetWMIInfo.Exception: " + ex +
						"\ns_Object=" + s_Object +
						"\nas_Items[]=" + as_Items.Length.ToString());
				throw new Exception("GetWMIInfo.Exception (" + s_Object + ")");
			}
        }
        

        #endregion Definitions


        /// <summary>
        /// Возвращает текстовую строку с параметрами всех устройств компьютера,
        /// из которой уже можно путем хэширования получить ИД. 
        /// </summary>
        public static string GetInfo()
        {
			// The order and choice of classes and properties decide the resulting text, so any
			// change here changes every ID produced by GetID.
			string _GetInfo = "";
			_GetInfo += GetSystemInfo();
            _GetInfo += GetWMIInfo("Processor", new String[] { "Manufacturer", "ProcessorId", "DeviceID" , "ProcessorType" });
            _GetInfo += GetWMIInfo("BaseBoard", new String[] { "Manufacturer", "SerialNumber" });
            _GetInfo += GetWMIInfo("BIOS", new String[] { "Manufacturer", "SerialNumber", "BIOSVersion" });
            _GetInfo += GetWMIInfo("OperatingSystem", new String[] { "Caption" });
         	return _GetInfo;
        }

        /// <summary>
        /// Исторически первый, переходник на GetInfo()
        /// Возвращает 128-битный идентификатор устройства. 
        /// </summary>
        /// <remarks>Он должен быть уникальным для каждого устройства, но всегда один и тот же для данного компьютера.</remarks>
        public static byte[] GetID()
        {
            // Hashes the GetInfo text as UTF-16 little-endian bytes with MD5, giving 16 bytes (128
            // bits). Any differing character in the gathered text yields a different ID.
            UnicodeEncoding ByteConverter = new UnicodeEncoding();
            MD5 MD5Hash = new MD5CryptoServiceProvider(); 

			string GetInfoString = GetInfo();
			
            byte[] DataToHash = ByteConverter.GetBytes(GetInfoString);
            byte[] HashResult = MD5Hash.ComputeHash(DataToHash);

            return HashResult;
        }

		/// <summary>
		/// Хэширует строку. Возвращает результат в байтах.
		/// </summary>
		/// <returns>Результат хэширования в байтах.</returns>
		public static byte[] ComputeHash(string s_)
		{
			// Uses the same encoding and hash as GetID, so ComputeHash(GetInfo()) returns the same
			// bytes as GetID() on the same machine state.
			UnicodeEncoding ByteConverter = new UnicodeEncoding();
			MD5 MD5Hash = new MD5CryptoServiceProvider(); 

			byte[] DataToHash = ByteConverter.GetBytes(s_);
			byte[] HashResult = MD5Hash.ComputeHash(DataToHash);

			return HashResult;
		}
		
        #endregion Определение идентификатора

		#region Операции с RSA: шифрование, цифровая подпись (RSA)

        #region Ключи для работы с RSA

		/// <summary>
		/// The key shared by all RSA methods; each Load call replaces it. The provider is created
		/// before the XML is parsed, so after a parse failure the field holds that new provider
		/// rather than the previous key.
		/// </summary>
		private static RSACryptoServiceProvider m_oRSA = null;

		public static bool LoadRSAKeysFromFile(string s_FileName)
		{
			#region Чтение из файла
            try
            {
                // A missing file returns false without logging. Other read or parse failures are
                // logged and also return false.
                using (StreamReader _sr = new StreamReader(s_FileName))
                {
                    string _xs = _sr.ReadToEnd();
                    m_oRSA = new RSACryptoServiceProvider();
                    m_oRSA.FromXmlString(_xs);
                    _sr.Close();
                }
            }
            catch(FileNotFoundException)
            {
                return false;
            }
            catch(System.Security.Cryptography.CryptographicException _cEx)
            {
				MyError.ErrorLog("CryptographicException: " + _cEx);
                return false;
            }
            catch(Exception _Ex)
            {
				MyError.ErrorLog("Exception: " + _Ex);
                return false;
            }
			#endregion Чтение из файла
			return true;
		}
		
		public static bool LoadRSAKeysFromString(string s_Data)
		{
			#region Чтение из переменной
            try
            {
                m_oRSA = new RSACryptoServiceProvider(); 
                m_oRSA.FromXmlString(s_Data);
            }
            catch(System.Security.Cryptography.CryptographicException _cEx)
            {
				MyError.ErrorLog("CryptographicException: " + _cEx);
                return false;
            }
            catch(Exception _Ex)
            {
				MyError.ErrorLog("Exception: " + _Ex);
                return false;
            }
			#endregion Чтение из переменной
			return true;
		}

		public static bool LoadRSAKeys_Self()
		{
			// Loads the key XML kept in the embedded resource named Self.
			return LoadRSAKeysFromString(FBScannerPublic.Properties.Resources.Self);
		}
 
        #endregion Ключи для работы с RSA
            
        #region Цифровая подпись (rsa)
        /// <summary>
        /// Signs the UTF-16 bytes of the string with a SHA-1 hash and needs the private key. A
        /// CryptographicException yields null.
        /// </summary>
        public static byte[] Sign(string s_Data)
        {
			UnicodeEncoding ByteConverter = new UnicodeEncoding();
			byte[] b_Data = ByteConverter.GetBytes(s_Data);

			try
			{
				return m_oRSA.SignData(b_Data, (object)new SHA1CryptoServiceProvider());
			}
			catch (CryptographicException)
			{
				return null;
			}
        }

        /// <summary>
        /// Passing false selects PKCS#1 v1.5 padding, so input is limited to the key size minus 11
        /// bytes; with a 1024-bit key that is 117 bytes. Longer input throws and returns null.
        /// </summary>
        public static byte[] Encrypt(byte[] ab_Data)
        {
			try
			{
				return m_oRSA.Encrypt(ab_Data, false);
			}
			catch (CryptographicException)
			{
				return null;
			}
        }

        /// <summary>
        /// Needs the private part of the loaded key. Wrong key or corrupt data returns null.
        /// </summary>
        public static byte[] Decrypt(byte[] ab_Data)
        {
			try
			{
				return m_oRSA.Decrypt(ab_Data, false);
			}
			catch (CryptographicException)
			{
				return null;
			}
        }

		/// <summary>
		/// Computes a 20-byte SHA-1 digest of the bytes and signs that digest under the SHA-1 OID.
		/// VerifySignedHash checks the result.
		/// </summary>
		public static byte[] HashAndSign(byte[] ab_EncryptedData)
		{
			try
			{
				SHA1Managed oHasher = new SHA1Managed();
				byte[] LastThreeHashBytes = oHasher.ComputeHash(ab_EncryptedData);
				return m_oRSA.SignHash(LastThreeHashBytes, CryptoConfig.MapNameToOID("SHA1"));
			}
			catch (CryptographicException)
			{
				return null;
			}
		}

		/// <summary>
		/// Null input returns null instead of throwing.
		/// </summary>
		public static byte[] Hash(byte[] ab_Data)
		{
			try
			{
				if (ab_Data == null)
				{
					return null;
				}
				SHA1Managed oHasher = new SHA1Managed();
				return oHasher.ComputeHash(ab_Data);
			}
			catch (CryptographicException)
			{
				return null;
			}
		}

		/// <summary>
		/// Checks a plain SHA-1 digest with no key: lengths must match, then every byte must match
		/// in order.
		/// </summary>
		public static bool VerifyHash(byte[] ab_Data, byte[] ab_Hash)
		{
			try
			{
				SHA1Managed oHasher = new SHA1Managed();
				byte[] HashResult = oHasher.ComputeHash(ab_Data);
				
				if (HashResult.Length != ab_Hash.Length)
				{
					return false;
				}

				for (int i = 0; i < HashResult.Length; i++)
				{
					if (HashResult[i] != ab_Hash[i])
						return false;
				}
				
				return true;
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

		/// <summary>
		/// Re-hashes the same bytes given to HashAndSign and checks the signature with the loaded
		/// key.
		/// </summary>
		public static bool VerifySignedHash(byte[] ab_EncryptedData, byte[] ab_Hash)
		{
			try
			{
				SHA1Managed oHasher = new SHA1Managed();
				byte[] HashResult = oHasher.ComputeHash(ab_EncryptedData);
				return m_oRSA.VerifyHash(HashResult, CryptoConfig.MapNameToOID("SHA1"), ab_Hash);
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

        /// <summary>
        /// Pairs with Sign, so the string must match exactly: both sides use UTF-16 bytes and
        /// SHA-1.
        /// </summary>
        public static bool Verify(string s_Data, byte[] ab_SignedData)
        {
			if (ab_SignedData == null)
			{
				return false;
			}

			UnicodeEncoding ByteConverter = new UnicodeEncoding();
			byte[] b_Data = ByteConverter.GetBytes(s_Data);

			try
			{
				return m_oRSA.VerifyData(b_Data, (object)new SHA1CryptoServiceProvider(), ab_SignedData);
			}
			catch (CryptographicException)
			{
				return false;
			}
        }
        #endregion Цифровая подпись (rsa)

        #endregion Операции с RSA: шифрование, цифровая подпись (RSA)
        
		/// <summary>
		/// Returns 0 when the value is missing, cannot be decrypted or parsed, or is out of range.
		/// TimeSpan.Days truncates toward zero: 3.5 days ahead returns 3, 0.5 days gives 0 and is
		/// rejected, and 8 days exceeds the limit of 1 + 6 = 7.
		/// </summary>
		public static int TrOut()
		{
			MyRegistry.RegKeyLM_CheckSubKey(sInstallerRegKeyMy, true);
			
			DateTime Dt = DateTime.Now;
			DateTime DtnNew;
			int days_left_to_show = 1;
			
			string s = null;
			bool aok = MyRegistry.ReadRegKeyLM_String(sInstallerRegKeyMy, "Key", ref s);
		
			if (aok)
			{
				int offs = 0;
				byte[] w1;
		    
				w1 = MyHelper.String2Bytes(s);
				// Replaces the shared key with the embedded one, and its result is ignored. If it
				// fails, Decrypt returns null and the method returns 0.
				HDW.LoadRSAKeys_Self();
				byte[] Data = HDW.Decrypt(w1);
				int days;
				if (Data != null)
				{
					try
					{
						offs = 0;
						// The decrypted bytes are read from offset 0 as a DateTime. A parse
						// failure is caught and returns 0.
						DtnNew = MyHelper.GetBytes_DateTime(Data, ref offs);
						days = (DtnNew - Dt).Days;
						if (days > days_left_to_show + 6 || days <= 0)
					    	aok = false;
						else
							return (DtnNew - Dt).Days;
					}
					catch
					{
					   aok = false;
					}
				}
				else
				{
					aok = false;
				}
			}
			
			return 0;
		}
    }
}
