/*
 * Wraps the Simple MAPI functions of MAPI32.DLL and uses them in Test to send one message to one
 * resolved recipient. Test logs on with the logon UI allowed and resolves a name into a recipient
 * that MAPI allocates. It copies that recipient into a managed MAPIRecipDesc, then packs it and an
 * originator descriptor into unmanaged memory with MAPIRecipDesc2IntPtr. A MAPIMessage pointing at
 * both goes to MAPISendMail. Every exit after a successful logon calls MAPILogoff and restores the
 * working directory captured at the start.
 */
using System;
using System.Runtime.InteropServices;

namespace FBScannerPublic
{
	public class MAPI32Wrapper
	{
		/// <summary>
		/// String parameters are marked LPStr, and the StructLayout classes below use the default
		/// ANSI char set for their string fields, so all text crosses as ANSI.
		/// </summary>
		[DllImport("MAPI32.DLL")]
		private static extern uint MAPILogon(
		   IntPtr ulUIParam,
		   [MarshalAs(UnmanagedType.LPStr)] string lpszProfileName,
		   [MarshalAs(UnmanagedType.LPStr)] string lpszPassword,
		   uint flFlags,
		   uint ulReserved,
		   ref IntPtr lplhSession);

		[DllImport("MAPI32.DLL")]
		private static extern uint MAPILogoff(
		   IntPtr lhSession,
		   IntPtr ulUIParam,
		   uint flFlags,
		   uint ulReserved);

		/// <summary>
		/// MAPIMessage is a class, so it is passed as a pointer to its sequential layout without a
		/// ref keyword.
		/// </summary>
		[DllImport("MAPI32.DLL")]
		private static extern uint MAPISendMail(
		   IntPtr lhSession,
		   IntPtr ulUIParam,
		   MAPIMessage lpMessage,
		   uint flFlags,
		   uint ulReserved);


		[DllImport("MAPI32.DLL")]
		private static extern uint MAPIResolveName(
		   IntPtr lhSession,
		   IntPtr ulUIParam,
		   [MarshalAs(UnmanagedType.LPStr)] string lpszName,
		   uint flFlags,
		   uint ulReserved,
		   ref IntPtr lppRecip);

		/// <summary>
		/// MAPIFreeBuffer is for memory MAPI allocated itself, such as the recipient from
		/// MAPIResolveName; blocks from MAPIRecipDesc2IntPtr come from AllocHGlobal and pair with
		/// Marshal.FreeHGlobal instead.
		/// </summary>
		[DllImport("MAPI32.DLL")]
		private static extern uint MAPIFreeBuffer(
		 IntPtr pv);

		[DllImport("MAPI32.DLL")]
		private static extern uint MAPISaveMail(
		   IntPtr lhSession,
		   IntPtr ulUIParam,
		   MAPIMessage lpMessage,
		   uint flFlags,
		   uint ulReserved,
		   [MarshalAs(UnmanagedType.LPStr)] string lpszMessageID);

		/// <summary>
		/// Copies a descriptor into a fresh AllocHGlobal block sized by Marshal.SizeOf, with its
		/// string fields marshalled into native strings the block points to. fDeleteOld is false
		/// because the new block holds nothing to release. The caller owns the returned pointer.
		/// </summary>
		public static IntPtr MAPIRecipDesc2IntPtr(MAPIRecipDesc o_Desc)
		{
			int iSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(MAPIRecipDesc));
			IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(iSize);
			System.Runtime.InteropServices.Marshal.StructureToPtr(o_Desc, ptr, false);
			return ptr;
		}

		public static uint SUCCESS_SUCCESS = 0;
		/// <summary>
		/// Test passes MAPI_LOGON_UI to both MAPILogon and MAPISendMail.
		/// </summary>
		public static uint MAPI_LOGON_UI = 0x00000001;     /* Display logon UI */
		public static uint MAPI_PASSWORD_UI = 0x00020000;
		public static uint MAPI_NEW_SESSION = 0x00000002;
		public static uint MAPI_FORCE_DOWNLOAD = 0x00001000;       /* Download new messages. */
		public static uint MAPI_EXTENDED = 0x00000020;       /* Extended comment section of dialog */
		public static uint MAPI_DIALOG = 0x00000008;       /* For address list dialog*/

		/// <summary>
		/// Recipient class values for MAPIRecipDesc.ulRecipClass; Test uses MAPI_ORIG for the
		/// originator and MAPI_TO for the resolved recipient.
		/// </summary>
		public static uint MAPI_ORIG = 0;          /* The originator of the message. */
		public static uint MAPI_TO = 1;            /* A primary message recipient*/
		public static uint MAPI_CC = 2;            /* A copy recipient. */
		public static uint MAPI_BCC = 3;           /* A blind copy recipient. */


		/// <summary>
		/// Sequential layout lets the fields be copied in order into the native record; Test sends
		/// no attachments, so it never fills this class.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class MAPIFileDesc
		{
			public uint ulReserved;  //ulReserved, must be 0
			public uint flFlags;    //flFlags
			public uint nPosition;   //nPosition
			public String lpszPathName;  //lpszPathName
			public String lpszFileName; //lpszFileName
			public IntPtr lpFileType;  //lpFileType;

		}

		[StructLayout(LayoutKind.Sequential)]
		public class MAPIRecipDesc
		{
			public uint ulReserved;  //ulReserved, must be 0
			public uint ulRecipClass;   //recipient class
			public string lpszName;   //lpszName
			public string lpszAddress;
			public uint ulEIDSize;
			public IntPtr lpEntryID;

		}


		/// <summary>
		/// Fields follow the native message record in order; lpOriginator, lpRecips and lpFiles are
		/// opaque pointers the marshaller does not follow, so the caller fills them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class MAPIMessage
		{
			public uint ulReserved;
			public string lpszSubject;
			public string lpszNoteText;
			public string lpszMessageType;
			public string lpszDateReceived;
			public string lpszConversationID;
			public uint flFlags;
			public IntPtr lpOriginator;
			/// <summary>
			/// nRecipCount must equal the number of entries at lpRecips, because MAPI reads that
			/// many. The runtime cannot marshal an array field as a pointer, so it is passed as one.
			/// </summary>
			public uint nRecipCount;
			public IntPtr lpRecips; // MAPIRecipDesc[]
			public uint nFileCount;
			/// <summary>
			/// nFileCount and lpFiles follow the same count-and-pointer rule as the recipients; 0
			/// and IntPtr.Zero mean no attachments.
			/// </summary>
			public IntPtr lpFiles; // MAPIFileDesc[]
		}

		public static bool Test()
		{
			// Captured so each return after logon can set the current directory back to this
			// value.
			string directory = System.Environment.CurrentDirectory;
			IntPtr lhSession = IntPtr.Zero;
		 
			if (MAPI32Wrapper.SUCCESS_SUCCESS != MAPI32Wrapper.MAPILogon(IntPtr.Zero, null, null, MAPI32Wrapper.MAPI_LOGON_UI, 0, ref lhSession))
			{
				return false;
			}

			string sTo = "test.recipient@mail.example";
			MAPIRecipDesc mapiRecipDesc = new MAPIRecipDesc();
			IntPtr pRecip = IntPtr.Zero;
			// On success pRecip points to a MAPI-allocated recipient; on failure the session is
			// closed and the directory restored before returning.
			if (MAPI32Wrapper.SUCCESS_SUCCESS != MAPI32Wrapper.MAPIResolveName(lhSession, IntPtr.Zero, sTo, 0, 0, ref pRecip))
			{
				MAPI32Wrapper.MAPILogoff(lhSession, IntPtr.Zero, 0, 0);
				System.Environment.CurrentDirectory = directory;
				return false;
			}
			// Copies the MAPI recipient into the managed object so its class can be set to MAPI_TO
			// and the object re-marshalled; pRecip itself stays MAPI-owned.
			System.Runtime.InteropServices.Marshal.PtrToStructure(pRecip, mapiRecipDesc);
			mapiRecipDesc.ulRecipClass = MAPI32Wrapper.MAPI_TO; //TO

			MAPIMessage mapiMsg = new MAPIMessage();
			mapiMsg.lpszSubject = "test subject";
			mapiMsg.lpszNoteText = "mail body";

			MAPIRecipDesc mapiOriginator = new MAPIRecipDesc();
			mapiOriginator.ulRecipClass = MAPI32Wrapper.MAPI_ORIG;
			// The originator is an otherwise empty descriptor whose only set field is the class
			// MAPI_ORIG.
			mapiMsg.lpOriginator = MAPI32Wrapper.MAPIRecipDesc2IntPtr(mapiOriginator);

			// A count of 1 matches the single descriptor that lpRecips points to.
			mapiMsg.nRecipCount = 1;
			mapiMsg.lpRecips = MAPI32Wrapper.MAPIRecipDesc2IntPtr(mapiRecipDesc);
			mapiMsg.nFileCount = 0;
			mapiMsg.lpFiles = IntPtr.Zero;

			uint nReturn;
			// MAPI_LOGON_UI again lets MAPI prompt, and any return other than 0 is handled as
			// failure.
			nReturn = MAPI32Wrapper.MAPISendMail(lhSession, IntPtr.Zero, mapiMsg, MAPI32Wrapper.MAPI_LOGON_UI, 0);
			if (MAPI32Wrapper.SUCCESS_SUCCESS != nReturn)
			{
				MAPI32Wrapper.MAPIFreeBuffer(pRecip);
			  MAPI32Wrapper.MAPILogoff(lhSession, IntPtr.Zero, 0, 0);
			  System.Environment.CurrentDirectory = directory;
			  return false;
			}

			MAPI32Wrapper.MAPILogoff(lhSession, IntPtr.Zero, 0, 0);
			System.Environment.CurrentDirectory = directory;
			return true;
		}
	}
}
