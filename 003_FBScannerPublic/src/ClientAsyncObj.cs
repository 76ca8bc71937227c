/*
 * Wraps an accepted socket and reads it asynchronously through a nested StateObject that holds the
 * receive buffer, a read cursor and optional hooks. Run calls OnConnect and OnRun_Before,
 * StartStreamIn creates the StateObject and issues the first BeginReceive, and each completion
 * lands in the static Read_Callback, which records the byte count, hands the buffer to OnStream
 * and re-arms the receive while that returns true. A handler can pull typed values with the Read*
 * methods; when the buffer runs dry, ReadBuffer forwards what it holds, issues a receive and
 * blocks on m_whRead until a later completion signals it. Zero-length reads and socket errors
 * release any blocked reader and end in Close, which does its teardown at most once under a mutex.
 */
using System;

namespace FBScannerPublic
{
	public class ClientAsyncObj
	{
		public ClientAsyncObj(System.Net.Sockets.Socket socket_Client)
		{
			m_socketClient = socket_Client;
		}

		/// <summary>
		/// Hooks that subclasses override to act around the socket teardown in Close; b_In is the
		/// direction flag of the StateObject whose read ended.
		/// </summary>
		protected virtual void OnClose_Before(bool b_In)
		{
		}
		protected virtual void OnClose_After(bool b_In)
		{
		}

		/// <summary>
		/// Serialises Close; a Mutex is owned by the acquiring thread, so ReleaseMutex must run on
		/// the same thread that won WaitOne.
		/// </summary>
		System.Threading.Mutex mutexClose = new System.Threading.Mutex();
		public virtual void Close(bool b_In)
		{
			// Fast exit without touching the mutex when an earlier Close already finished.
			if (m_bIsDone) return;
			// On a 10 ms timeout the call returns while another thread's Close may still be
			// running, so a caller cannot rely on the socket being closed yet.
			if (false == mutexClose.WaitOne(10, false))
			{
				// This prevent simultanous calls, while closing (closing can stuck and hang process)
				return;
			}
			// Re-checked under the mutex because another thread may have completed Close between
			// the first check and the acquire.
			if (m_bIsDone)
			{
				mutexClose.ReleaseMutex();
				return;
			}
			OnClose_Before(b_In);
			// Shutdown and Close errors are swallowed so OnClose_After still runs and m_bIsDone is
			// still set, for example when Disconnect already disposed the socket.
			try
			{
				if (m_socketClient != null)
					m_socketClient.Shutdown(System.Net.Sockets.SocketShutdown.Both);
			}
			catch
			{
			}
			try
			{
				// Close(1) gives the socket up to one second to send queued data before it is
				// released.
				if (m_socketClient != null) m_socketClient.Close(1);
			}
			catch
			{
			}
			OnClose_After(b_In);
			// Set after the hooks, so bIsDone reads true only once OnClose_After has returned.
			m_bIsDone = true;
			mutexClose.ReleaseMutex();
		}

		public virtual bool OnStreamIn(StateObject so_)
		{
			return false;
		}

		/// <summary>
		/// Matches OnStream_Delegate so it can be set as dOnStream to forward each received buffer;
		/// returning true tells Read_Callback to re-arm the receive.
		/// </summary>
		public virtual bool Send(StateObject so_)
		{
			so_.Send();
			return true;
		}
		
		/// <summary>
		/// Completion routine for every BeginReceive issued by StateObject; the StateObject arrives
		/// as AsyncState.
		/// </summary>
		public static void Read_Callback(
			System.IAsyncResult ar
			)
		{
			StateObject so = null;
			int iRead = 0;
			try
			{
				so = (StateObject)ar.AsyncState;
				// EndReceive returns the byte count; 0 means the peer closed its side.
				iRead = so.socketRead.EndReceive(ar);
				// Resets the cursor to 0 and records the size before any handler reads the new
				// data.
				so.OnAfterRead(iRead);
				if (iRead > 0)
				{
					// OnStream returns false when it only woke a blocked ReadBuffer, which issues
					// its own next receive, or when the handler asks to stop; only true re-arms
					// here.
					if (so.OnStream())
						so.BeginReceive();
				}
				else
				{
					// Peer closed: the waiting ReadBuffer, if any, is woken first; it then sees
					// iBufferSize 0 and returns before the connection is closed.
					ReleaseWaitingReader(so);
					so.oClient.Close(so.bIn);
				}
			}
			catch (System.ArgumentNullException ee)
			{
				// After a manual Disconnect the error is expected and the connection is closed;
				// otherwise the error is only logged and Close is not called.
				ReleaseWaitingReader(so);
				if (so != null && so.oClient != null && false == so.oClient.m_bManualDisconnect)
					MyError.ErrorLog("ArgumentNullException: " + ee);
				else if (so.oClient != null)
					so.oClient.Close(so.bIn);
			}
			catch (System.Net.Sockets.SocketException)
			{
				// Socket errors end the connection without logging, after waking any blocked
				// reader.
				ReleaseWaitingReader(so);
				if (so.oClient != null)
					so.oClient.Close(so.bIn);
			}
			catch (System.ObjectDisposedException)
			{
				// happend when socket was closed by so_Read.Close()
				ReleaseWaitingReader(so);
				if (so.oClient != null)
					so.oClient.Close(so.bIn);
			}
			catch (System.IO.IOException)
			{
				ReleaseWaitingReader(so);
				if (so.oClient != null)
					so.oClient.Close(so.bIn);
			}
			catch (System.Exception ee)
			{
				ReleaseWaitingReader(so);
				if (so != null && so.oClient != null && false == so.oClient.m_bManualDisconnect)
					MyError.ErrorLog("Exception: " + ee);
				else if (so.oClient != null)
					so.oClient.Close(so.bIn);
			}
		}
		/// <summary>
		/// Acts only when a ReadBuffer call is parked waiting: clears the flag, marks the buffer
		/// empty so that reader's 0 == iBufferSize check returns, then sets the event.
		/// </summary>
		private static void ReleaseWaitingReader(StateObject so_)
		{
			if (so_ == null || false == so_.bWaitAdditionalData) return;
			so_.bWaitAdditionalData = false;
			so_.OnAfterRead(0);
			so_.m_whRead.Set();
		}
		/// <summary>
		/// Per-direction read state: one fixed buffer, the socket it is filled from, the socket
		/// data is forwarded to, the read cursor and the operation cursor.
		/// </summary>
		public class StateObject
		{
			/// <summary>
			/// Receive size; each BeginReceive asks for at most this many bytes, and Inject inserts
			/// in place only within this capacity.
			/// </summary>
			public const int BUFFER_SIZE = 8 * 1024;
			/// <summary>
			/// Starting capacity of the replacement-inject send buffer, which then grows in 32 KB
			/// steps.
			/// </summary>
			private const int iReplacementInject_SendBuffer_InitialSize = 40 * 1024;
			byte[] m_abBuffer = new byte[BUFFER_SIZE];
			public System.Net.Sockets.Socket socketRead;
			public System.Net.Sockets.Socket socketWrite;
			public int iBufferSize;
			int m_iBufferOffset;
			/// <summary>
			/// Set equal to m_iBufferOffset by ReadOP and advanced by the same amounts, but not
			/// reset by OnAfterRead, so it keeps counting across refills: ReadOP at 8000 in an
			/// 8192-byte buffer and a 500-byte read leave offset 308 and this at 8500.
			/// </summary>
			int m_iBufferOffsetOP;
			// kostyl!!
			public bool bIn = true;

			public TCPDump oTCPDump;
			public ClientAsyncObj oClient;
			/// <summary>
			/// Called by OnStream for each received buffer unless a ReadBuffer is waiting; its
			/// result decides whether Read_Callback re-arms.
			/// </summary>
			public OnStream_Delegate dOnStream;
			/// <summary>
			/// Set by ReadBuffer before it waits for a refill; OnStream and ReleaseWaitingReader
			/// clear it and signal m_whRead.
			/// </summary>
			public bool bWaitAdditionalData;
			public bool bOPNotCompletted;
			/// <summary>
			/// Used by ReadBuffer instead of a socket when socketRead is null; it must refill the
			/// buffer, and returning false ends the read.
			/// </summary>
			public ReadBufferDelegate dReadDelegate;
			public bool bTrace = true;

			public int BufferOffsetGet()
			{
				return m_iBufferOffset;
			}

			public int iBufferOffsetOP
			{
				get
				{
					return m_iBufferOffsetOP;
				}
			}

			public byte[] abBuffer
			{
				get
				{
					return m_abBuffer;
				}
				set
				{
					// Copies into the fixed buffer, so value must be no longer than BUFFER_SIZE;
					// the cursor resets and the size becomes value.Length.
					System.Array.Copy(value, m_abBuffer, value.Length);
					OnAfterRead(value.Length);
				}
			}

			public void OnAfterRead(int i_Read)
			{
				m_iBufferOffset = 0;
				iBufferSize = i_Read;
			}
			public bool OnStream()
			{
				// Dump and trace come first so every received buffer is recorded, even one
				// consumed by a waiting reader.
				TCPDump_Add();
				if (oClient != null) oClient.OnTrace(this, "R", abBuffer, iBufferSize);
				if (bWaitAdditionalData)
				{
					// clear this at top (since we have recursion here)
					bWaitAdditionalData = false;
					m_whRead.Set();
					// False stops Read_Callback from issuing another receive, since the woken
					// ReadBuffer issues its own.
					return false;
				}
				if (dOnStream != null) return dOnStream(this);
				return true;
			}
			public void TCPDump_Add()
			{
				if (iBufferSize <= 0) return;
				if (oTCPDump == null) return;
				oTCPDump.Add(bIn, abBuffer, iBufferSize);
			}
			/// <summary>
			/// Always receives into the start of the buffer at full size, overwriting any unread
			/// bytes; socket errors and a disposed socket wake any waiting reader instead of
			/// propagating.
			/// </summary>
			public void BeginReceive()
			{
				try
				{
					if (socketRead != null) socketRead.BeginReceive(
						abBuffer, 0, BUFFER_SIZE, System.Net.Sockets.SocketFlags.None
						, new System.AsyncCallback(ClientAsyncObj.Read_Callback), this);
				}
				catch (System.Net.Sockets.SocketException)
				{
					ClientAsyncObj.ReleaseWaitingReader(this);
				}
				catch (System.ObjectDisposedException)
				{
					ClientAsyncObj.ReleaseWaitingReader(this);
				}
			}
			/// <summary>
			/// Consumes i_Size bytes from the cursor, copying them into ab_ (grown if too short) or
			/// just skipping them when ab_ is null. Example: size 100, offset 96, i_Size 8: 4 bytes
			/// are copied, the buffer is forwarded and refilled, then 4 more are copied from offset
			/// 0.
			/// </summary>
			public void ReadBuffer(int i_Size, ref byte[] ab_)
			{
				int iTail;
				int iResultOffset = 0;
				while (i_Size > 0)
				{
					if (null != ab_)
					{
						if (ab_.Length < i_Size)
							ab_ = new byte[i_Size];
					}
					// Bytes left unread in the current buffer.
					iTail = iBufferSize - m_iBufferOffset;
					if (i_Size > iTail)
					{
						if (ab_ != null)
						{
							System.Array.Copy(abBuffer, m_iBufferOffset, ab_, iResultOffset, iTail);
						}
						m_iBufferOffset += iTail;
						m_iBufferOffsetOP += iTail;
						iResultOffset += iTail;
						i_Size -= iTail;
						// Counts the consumed bytes into an open exclusion range before Send cuts
						// it out.
						ExcludeTransferCheck(iTail);
						// The whole buffer is forwarded before the refill overwrites it; Send
						// first removes the excluded range.
						if (bTransfer) Send();
						// Set before the receive is issued so OnStream routes that completion to
						// this waiter rather than to dOnStream.
						bWaitAdditionalData = true;
						if (socketRead == null)
						{
							if (dReadDelegate != null)
							{
								// Without a socket the delegate refills the buffer; false from it,
								// or no delegate at all, ends the read with the remaining bytes
								// unread.
								if (false == dReadDelegate(this))
									return;
							}
							else
								return;
						}
						else
						{
							BeginReceive();
							// Blocks the calling thread until OnStream sees bWaitAdditionalData
							// and sets m_whRead, or the stream ends. This must not run on the only
							// thread that completes receives, or it never wakes.
							m_whRead.WaitOne();
							// Manual-reset event, so it is reset after waking to make the next
							// wait block again.
							m_whRead.Reset();
							// Zero size means end of stream or a receive error released the wait;
							// the caller gets a partial result.
							if (0 == iBufferSize) return;
						}
					}
					else
					{
						if (ab_ != null)
						{
							System.Array.Copy(abBuffer, m_iBufferOffset, ab_, iResultOffset, i_Size);
						}
						m_iBufferOffset += i_Size;
						m_iBufferOffsetOP += i_Size;
						ExcludeTransferCheck(i_Size);
						break;
					}
				}
			}
			public void Send()
			{
				// Cut the excluded bytes first, so the size sent is the size left.
				ExcludeTransferExctract();
				Send(abBuffer, iBufferSize);
			}
			/// <summary>
			/// While a replacement range is open, ReplacementInjectSend buffers the current
			/// abBuffer and returns true so nothing reaches the socket; otherwise it flushes
			/// pending replaced data first and these bytes follow it.
			/// </summary>
			public void Send(byte[] ab_, int i_Count)
			{
				ExcludeTransferExctract();
				if (ReplacementInjectSend()) return;
				SendIndirect(ab_, i_Count);
			}

			/// <summary>
			/// Traces, then writes synchronously to socketWrite; a socket error drops the data
			/// silently.
			/// </summary>
			private void SendIndirect(byte[] ab_, int i_Size)
			{
				// Nothing to send when the given data is empty.
				if (0 == i_Size) return;
				if (oClient != null)
					oClient.OnTrace(this, "S", ab_, i_Size);
				if (socketWrite != null)
				{
					try
					{
						socketWrite.Send(ab_, 0, i_Size, System.Net.Sockets.SocketFlags.None);
					}
					catch (System.Net.Sockets.SocketException)
					{
					}
				}
			}
			public void ReadBuffer(int i_Size)
			{
				byte[] ab = null;
				ReadBuffer(i_Size, ref ab);
			}
			/// <summary>
			/// Reads 4 bytes in machine byte order via BitConverter; the _Inverse variants pass the
			/// bytes through MyHelper.InverseBytes_B4 or _B2 before converting.
			/// </summary>
			public uint ReadUInt32()
			{
				UInt32 i_Result = 0;
				int iSize = System.Runtime.InteropServices.Marshal.SizeOf(i_Result);
				byte[] abValue = new byte[iSize];
				ReadBuffer(iSize, ref abValue);
				i_Result = BitConverter.ToUInt32(abValue, 0);
				return i_Result;
			}
			public uint ReadUInt32_Inverse()
			{
				UInt32 i_Result = 0;
				int iSize = System.Runtime.InteropServices.Marshal.SizeOf(i_Result);
				byte[] abValue = new byte[iSize];
				ReadBuffer(iSize, ref abValue);
				MyHelper.InverseBytes_B4(0, ref abValue);
				i_Result = BitConverter.ToUInt32(abValue, 0);
				return i_Result;
			}
			public int ReadInt32()
			{
				Int32 i_Result = 0;
				int iSize = System.Runtime.InteropServices.Marshal.SizeOf(i_Result);
				byte[] abValue = new byte[iSize];
				ReadBuffer(iSize, ref abValue);
				i_Result = BitConverter.ToInt32(abValue, 0);
				return i_Result;
			}
			public int ReadInt32_Inverse()
			{
				Int32 i_Result = 0;
				int iSize = System.Runtime.InteropServices.Marshal.SizeOf(i_Result);
				byte[] abValue = new byte[iSize];
				ReadBuffer(iSize, ref abValue);
				MyHelper.InverseBytes_B4(0, ref abValue);
				i_Result = BitConverter.ToInt32(abValue, 0);
				return i_Result;
			}
			/// <summary>
			/// Consumes a full 4-byte slot and converts only its first two bytes after the 4-byte
			/// InverseBytes_B4 step.
			/// </summary>
			public short Read_XDRShort_Inverse()
			{
				Int16 i_Result = 0;
				int iSize = 4; // allways 4?
				byte[] abValue = new byte[iSize];
				ReadBuffer(iSize, ref abValue);
				MyHelper.InverseBytes_B4(0, ref abValue);
				i_Result = BitConverter.ToInt16(abValue, 0);
				return i_Result;
			}
			public UInt16 Read_XDRUShort_Inverse()
			{
				UInt16 i_Result = 0;
				int iSize = 4; // allways 4?
				byte[] abValue = new byte[iSize];
				ReadBuffer(iSize, ref abValue);
				MyHelper.InverseBytes_B4(0, ref abValue);
				i_Result = BitConverter.ToUInt16(abValue, 0);
				return i_Result;
			}
			public UInt16 ReadUInt16()
			{
				UInt16 i_Result = 0;
				int iSize = System.Runtime.InteropServices.Marshal.SizeOf(i_Result);
				byte[] abValue = new byte[iSize];
				ReadBuffer(iSize, ref abValue);
				i_Result = BitConverter.ToUInt16(abValue, 0);
				return i_Result;
			}
			public UInt16 ReadUInt16_Inverse()
			{
				UInt16 i_Result = 0;
				int iSize = System.Runtime.InteropServices.Marshal.SizeOf(i_Result);
				byte[] abValue = new byte[iSize];
				ReadBuffer(iSize, ref abValue);
				MyHelper.InverseBytes_B2(0, ref abValue);
				i_Result = BitConverter.ToUInt16(abValue, 0);
				return i_Result;
			}
			public Int16 ReadInt16()
			{
				Int16 i_Result = 0;
				int iSize = System.Runtime.InteropServices.Marshal.SizeOf(i_Result);
				byte[] abValue = new byte[iSize];
				ReadBuffer(iSize, ref abValue);
				i_Result = BitConverter.ToInt16(abValue, 0);
				return i_Result;
			}
			public Int16 ReadInt16_Inverse()
			{
				Int16 i_Result = 0;
				int iSize = System.Runtime.InteropServices.Marshal.SizeOf(i_Result);
				byte[] abValue = new byte[iSize];
				ReadBuffer(iSize, ref abValue);
				MyHelper.InverseBytes_B2(0, ref abValue);
				i_Result = BitConverter.ToInt16(abValue, 0);
				return i_Result;
			}
			/// <summary>
			/// Marks the operation start in m_iBufferOffsetOP, then reads the 4-byte code through
			/// ReadUInt32_Inverse and casts it to P_OP.
			/// </summary>
			public P_OP ReadOP()
			{
				m_iBufferOffsetOP = m_iBufferOffset;
				return (P_OP)(UInt32)ReadUInt32_Inverse();
			}
			/// <summary>
			/// Consumes what is left in the current buffer without refilling and returns that
			/// count.
			/// </summary>
			public int ReadToEnd()
			{
				int i = iBufferSize - m_iBufferOffset;
				m_iBufferOffset += i;
				m_iBufferOffsetOP += i;
				return i;
			}
			public int iTail
			{
				get
				{
					return iBufferSize - m_iBufferOffset;
				}
			}

			public byte[] ReadCString_Alloc(bool b_SymmetricProtocol, UInt16 i_MaxSize)
			{
				return ReadCString_Alloc(b_SymmetricProtocol, i_MaxSize, !b_SymmetricProtocol);
			}
			/// <summary>
			/// In non-symmetric mode the first 2 bytes of a 4-byte length slot are skipped and the
			/// other 2 read through ReadUInt16_Inverse; the length is capped at i_MaxSize, and with
			/// b_ReadTail padding is skipped to the next multiple of 4.
			/// </summary>
			public byte[] ReadCString_Alloc(bool b_SymmetricProtocol, UInt16 i_MaxSize, Boolean b_ReadTail)
			{
				int iTail;
				if (false == b_SymmetricProtocol)
				{
					ReadBuffer(2);
				}
				UInt16 i_Length = b_SymmetricProtocol ? ReadUInt16() : ReadUInt16_Inverse();
				if (i_Length < 0) i_Length = i_MaxSize;
				if (i_Length > i_MaxSize) i_Length = i_MaxSize;
				if (i_Length == 0)
				{
					return new byte[0];
				}
				byte[] ab_Result = new byte[i_Length];
				ReadBuffer(i_Length, ref ab_Result);
				if (b_ReadTail)
				{
					// Padding to a 4-byte boundary is (4 - len) & 3: length 5 gives -1 & 3 = 3,
					// length 8 gives 0.
					iTail = (4 - (int)i_Length) & (4 - 1);
					if (iTail != 0)
					{
						ReadBuffer(iTail);
					}
				}
				return ab_Result;
			}
			/// <summary>
			/// Like the capped overload without a cap, so up to 65535 bytes are allocated; padding
			/// is skipped exactly when not symmetric.
			/// </summary>
			public byte[] ReadCString_Alloc(bool b_SymmetricProtocol)
			{
				int i_Tail;
				if (false == b_SymmetricProtocol)
				{
					ReadBuffer(2);
				}
				// get size of string
				UInt16 i_Length = b_SymmetricProtocol ? ReadUInt16() : ReadUInt16_Inverse();
				if (i_Length == 0)
				{
					return new byte[0];
				}
				byte[] ab_Result = new byte[i_Length];
				ReadBuffer(i_Length, ref ab_Result);
				if (false == b_SymmetricProtocol)
				{
					i_Tail = (4 - (int)i_Length) & (4 - 1);
					if (i_Tail != 0)
					{
						ReadBuffer(i_Tail);
					}
				}
				return ab_Result;
			}
			public int ReadCString(ref byte[] ab_Result, bool b_SymmetricProtocol)
			{
				return ReadCString(ref ab_Result, b_SymmetricProtocol, !b_SymmetricProtocol);
			}
			/// <summary>
			/// Reads into ab_Result, growing it only when too short, and returns the string length;
			/// a null ab_Result still consumes the bytes without keeping them.
			/// </summary>
			public int ReadCString(ref byte[] ab_Result, bool b_SymmetricProtocol, Boolean b_ReadTail)
			{
				int i_Tail;
				if (false == b_SymmetricProtocol)
				{
					ReadBuffer(2);
				}
				// get size of string
				UInt16 i_Length = b_SymmetricProtocol ? ReadUInt16() : ReadUInt16_Inverse();
				if (i_Length == 0)
				{
					return 0;
				}
				if (ab_Result != null && ab_Result.Length < i_Length)
					ab_Result = new byte[i_Length];
				ReadBuffer(i_Length, ref ab_Result);
				if (b_ReadTail)
				{
					i_Tail = (4 - (int)i_Length) & (4 - 1);
					if (i_Tail != 0)
					{
						ReadBuffer(i_Tail);
					}
				}
				return i_Length;
			}
			public int ReadCString(bool b_SymmetricProtocol)
			{
				byte[] ab = null;
				return ReadCString(ref ab, b_SymmetricProtocol);
			}
			public int ReadCString(bool b_SymmetricProtocol, Boolean b_ReadTail)
			{
				byte[] ab = null;
				return ReadCString(ref ab, b_SymmetricProtocol, b_ReadTail);
			}

			public bool ReadStatusVector()
			{
				System.Collections.Generic.List<int> ll = null;
				System.Collections.Generic.List<string> ls = null;
				return ReadStatusVector(ref ll, ref ls);
			}
			public bool ReadStatusVector(ref System.Collections.Generic.List<int> ll_StatusVector)
			{
				System.Collections.Generic.List<string> ls = null;
				return ReadStatusVector(ref ll_StatusVector, ref ls);
			}
			public bool ReadStatusVector(ref System.Collections.Generic.List<int> ll_StatusVector, ref System.Collections.Generic.List<string> ls_)
			{
				System.Collections.Generic.List<object> lo = null;
				return ReadStatusVector(ref ll_StatusVector, ref ls_, ref lo);
			}
			/// <summary>
			/// Reads 4-byte codes until isc_arg_end, appending each to the int list and lo_; string
			/// codes are followed by a padded string, any other code by one 4-byte value. Returns
			/// true only when the int list's first two entries are isc_arg_gds and FB_SUCCESS.
			/// </summary>
			public bool ReadStatusVector(ref System.Collections.Generic.List<int> ll_StatusVector, ref System.Collections.Generic.List<string> ls_, ref System.Collections.Generic.List<object> lo_)
			{
				int i;
				ISC_STATUS ss;
				byte[] ab;
				string sm;
				int iCount;

				System.Collections.Generic.List<int> ll;

				// A caller-supplied list is appended to, not cleared, so the success check reads
				// its earliest entries.
				if (ll_StatusVector != null)
					ll = ll_StatusVector;
				else
					ll = new System.Collections.Generic.List<int>();

				while (true)
				{
					i = this.ReadInt32_Inverse();
					ss = (ISC_STATUS)i;
					ll.Add(i);
					if (lo_ != null)
						lo_.Add(i);
					switch (ss)
					{
						case ISC_STATUS.isc_arg_end:
							// Example: codes isc_arg_gds, value FB_SUCCESS, then isc_arg_end give
							// three entries and return true.
							if (ll.Count >= 2)
							{
								if (ll[0] == (int)ISC_STATUS.isc_arg_gds && ll[1] == (int)ISC_STATUS.FB_SUCCESS)
									// Success!!
									return true;
							}
							return false;
						case ISC_STATUS.isc_arg_string:
						case ISC_STATUS.isc_arg_cstring:
						case ISC_STATUS.isc_arg_interpreted:
							ab = this.ReadCString_Alloc(false);
							if (lo_ != null)
								lo_.Add(ab);
							if (ls_ != null)
							{
								try
								{
									// A decoding failure records an empty string so ls_ keeps one
									// entry per string argument.
									sm = MyHelper.GetString(ab);
								}
								catch
								{
									sm = "";
								}
								ls_.Add(sm);
							}
							break;
						default:
							// Any other code is read as carrying exactly one 4-byte argument.
							iCount = this.ReadInt32_Inverse();
							ll.Add(iCount);
							if (lo_ != null)
								lo_.Add(iCount);
							break;
					}
				}
			}

			#region InjectSend

			/// <summary>
			/// True between ReplacementInjectBegin and ReplacementInjectEnd; while true, Send
			/// buffers data instead of writing it.
			/// </summary>
			private bool m_bReplacementInjectStarted;
			private int m_iReplacementInjectByteCount;
			/// <summary>
			/// Cursor position when the range began; bytes before it are kept, bytes from it to the
			/// cursor at End are replaced.
			/// </summary>
			private int m_iReplacementInjectByteOffset;
			private byte[] m_abReplacementInject_SendBuffer;
			/// <summary>
			/// Count of pending outgoing bytes in m_abReplacementInject_SendBuffer; the next
			/// ReplacementInjectSend after the range closes flushes them.
			/// </summary>
			private int m_iReplacementInject_SendBuffer_Size;
			/// <summary>
			/// Appends i_Length bytes from the start of ab_, allocating 40 KB on first use and
			/// growing in 32 KB steps: capacity 40960 with 40000 used and 5000 added becomes 73728.
			/// </summary>
			private void ReplacementInject_SendBuffer_Put(byte[] ab_, int i_Length)
			{
				if (0 >= i_Length) return;
				if (null == m_abReplacementInject_SendBuffer)
				{
					m_abReplacementInject_SendBuffer = new byte[ClientAsyncObj.StateObject.iReplacementInject_SendBuffer_InitialSize];
				}
				else
				{
					int iNewCapacity = m_abReplacementInject_SendBuffer.Length;
					const int iIncrement = 32 * 1024;
					while (iNewCapacity < m_iReplacementInject_SendBuffer_Size + i_Length)
					{
						iNewCapacity += iIncrement;
					}
					if (iNewCapacity > m_abReplacementInject_SendBuffer.Length)
					{
						byte[] abTemp = new byte[iNewCapacity];
						System.Array.Copy(m_abReplacementInject_SendBuffer, abTemp, m_iReplacementInject_SendBuffer_Size);
						m_abReplacementInject_SendBuffer = abTemp;
					}
				}
				System.Array.Copy(ab_, 0, m_abReplacementInject_SendBuffer, m_iReplacementInject_SendBuffer_Size, i_Length);
				m_iReplacementInject_SendBuffer_Size += i_Length;
			}

			/// <summary>
			/// If an earlier range counted bytes, ReplacementInjectSend runs first; then the cursor
			/// is recorded as the start of the replaced part and the send buffer is emptied.
			/// </summary>
			public void ReplacementInjectBegin()
			{
				if (m_iReplacementInjectByteCount > 0) this.ReplacementInjectSend();
				m_bReplacementInjectStarted = true;
				m_iReplacementInjectByteCount = 0;
				m_iReplacementInjectByteOffset = m_iBufferOffset;
				m_iReplacementInject_SendBuffer_Size = 0;
			}

			/// <summary>
			/// Replaces the bytes from the start offset up to the cursor with ab_InjectInstead and
			/// closes the range; returns the bytes buffered while it was open.
			/// </summary>
			public int ReplacementInjectEnd(byte[] ab_InjectInstead)
			{
				this.ReplacementInjectReplace(ab_InjectInstead);
				m_bReplacementInjectStarted = false;
				return m_iReplacementInjectByteCount;
			}

			/// <summary>
			/// Closes the range without replacing; buffered data goes out with the next Send.
			/// </summary>
			public int ReplacementInjectEnd()
			{
				m_bReplacementInjectStarted = false;
				return m_iReplacementInjectByteCount;
			}

			/// <summary>
			/// Builds the outgoing data as the kept prefix plus the replacement, then slides the
			/// unread rest to index 0. Example: range began at 10, cursor 30, size 100, 5-byte
			/// replacement: send buffer holds bytes 0-9 plus 5, the buffer keeps 70 bytes with the
			/// cursor at 0.
			/// </summary>
			private void ReplacementInjectReplace(byte[] ab_InjectInstead)
			{
				if (m_iReplacementInject_SendBuffer_Size == 0)
				{
					this.ReplacementInject_SendBuffer_Put(this.abBuffer, m_iReplacementInjectByteOffset);
				}
				else
				{
					// When earlier buffers were captured, the send buffer is cut back to the start
					// offset, which counts from the first captured buffer.
					this.m_iReplacementInject_SendBuffer_Size = this.m_iReplacementInjectByteOffset;
				}
				this.ReplacementInject_SendBuffer_Put(ab_InjectInstead, ab_InjectInstead.Length);
				// remove part from buffer 
				int iRemoveOffset = this.m_iBufferOffset; // remove 'present'
				System.Array.Copy(this.m_abBuffer, iRemoveOffset, this.m_abBuffer, 0, this.iBufferSize - iRemoveOffset);
				this.iBufferSize -= iRemoveOffset;
				this.m_iBufferOffset -= iRemoveOffset;
				this.m_iBufferOffsetOP -= iRemoveOffset;
			}

			/// <summary>
			/// Returns true while a range is open, after appending the whole current buffer so Send
			/// skips the socket write; otherwise flushes anything pending and returns false.
			/// </summary>
			public bool ReplacementInjectSend()
			{
				if (m_bReplacementInjectStarted == false)
				{
					if (this.m_iReplacementInject_SendBuffer_Size > 0)
					{
						this.SendIndirect(m_abReplacementInject_SendBuffer, this.m_iReplacementInject_SendBuffer_Size);
						this.m_iReplacementInject_SendBuffer_Size = 0;
					}
					return false;
				}
				else
				{
					if (iBufferSize > 0)
					{
						this.ReplacementInject_SendBuffer_Put(this.abBuffer, this.iBufferSize);
						this.m_iReplacementInjectByteCount += iBufferSize;
					}
					return true;
				}
			}
			#endregion InjectSend

			/// <summary>
			/// Inserts ab_ at the cursor, shifting unread bytes right, when it fits in the fixed
			/// buffer; the cursor then advances by i_IncrementOffset, so 0 makes the inserted bytes
			/// the next ones read.
			/// </summary>
			public void Inject(byte[] ab_, int i_IncrementOffset)
			{
				if (null == ab_) return;
				if (0 == ab_.Length) return;
				if (this.iBufferSize + ab_.Length <= this.m_abBuffer.Length)
				{
					if (this.iBufferSize - this.m_iBufferOffset > 0)
						System.Array.Copy(abBuffer, m_iBufferOffset, abBuffer, m_iBufferOffset + ab_.Length, this.iBufferSize - this.m_iBufferOffset);
					System.Array.Copy(ab_, 0, this.m_abBuffer, this.m_iBufferOffset, ab_.Length);
					this.iBufferSize += ab_.Length;
					this.m_iBufferOffset += i_IncrementOffset;
					this.m_iBufferOffsetOP += i_IncrementOffset;
					return;
				}
				// Otherwise the old contents are forwarded if bTransfer, and the abBuffer setter
				// replaces them with ab_, setting the size to ab_.Length.
				if (this.bTransfer) Send();
				System.Array.Copy(ab_, 0, abBuffer, 0, ab_.Length);
				this.abBuffer = ab_;
				this.m_iBufferOffset = 0;
				this.m_iBufferOffsetOP = 0;
				this.m_iBufferOffset += i_IncrementOffset;
				this.m_iBufferOffsetOP += i_IncrementOffset;
			}

			#region ExcludeTransfer
			/// <summary>
			/// While started, ReadBuffer adds each consumed size to m_iExcludeByteCount;
			/// m_iExcludeByteOffset is where the cut begins.
			/// </summary>
			private bool m_bExcludeStarted;
			private int m_iExcludeByteCount;
			private int m_iExcludeByteOffset;
			/// <summary>
			/// Starts a cut at cursor + i_Offset with the count at -i_Offset: i_Offset -4 right
			/// after a 4-byte read sets the start 4 back and the count to 4, so those bytes are cut
			/// too.
			/// </summary>
			public void ExcludeTransferBegin(int i_Offset)
			{
				if (m_iExcludeByteCount > 0) ExcludeTransferExctract();
				m_bExcludeStarted = true;
				m_iExcludeByteCount = -i_Offset;
				m_iExcludeByteOffset = m_iBufferOffset + i_Offset;
			}
			public int ExcludeTransferEnd()
			{
				m_bExcludeStarted = false;
				return m_iExcludeByteCount;
			}
			private bool ExcludeTransferCheck(int i_Size)
			{
				if (false == m_bExcludeStarted) return false;
				m_iExcludeByteCount += i_Size;
				return true;
			}
			/// <summary>
			/// Slides the bytes after the cut left, pulls both cursors back by the count, shrinks
			/// iBufferSize and clears the range. Example: size 100, start 20, count 10, cursor 40:
			/// bytes 30-99 move to 20, cursor 30, size 90.
			/// </summary>
			private int ExcludeTransferExctract()
			{
				var ret = m_iExcludeByteCount;
				int iTail = (iBufferSize - (m_iExcludeByteOffset + m_iExcludeByteCount));
				if (m_iExcludeByteCount > 0 && iTail > 0)
				{
					System.Array.Copy(m_abBuffer, m_iExcludeByteOffset + m_iExcludeByteCount, m_abBuffer, m_iExcludeByteOffset, iTail);
					m_iBufferOffset -= m_iExcludeByteCount;
					m_iBufferOffsetOP -= m_iExcludeByteCount;
				}
				iBufferSize -= m_iExcludeByteCount;
				m_iExcludeByteCount = 0;
				m_iExcludeByteOffset = 0;
				return ret;
			}
			#endregion ExcludeTransfer

			/// <summary>
			/// Decides whether ReadBuffer and Inject forward the buffer before overwriting it;
			/// nothing in StateObject assigns it after initialisation.
			/// </summary>
			private bool bTransfer = true;
			/// <summary>
			/// Signalled by OnStream when the data a blocked ReadBuffer waits for has arrived, or
			/// when the stream ends.
			/// </summary>
			public System.Threading.ManualResetEvent m_whRead = new System.Threading.ManualResetEvent(false);

			/// <summary>
			/// Returning false stops: for OnStream_Delegate no further receive is issued, for
			/// ReadBufferDelegate the pending read ends.
			/// </summary>
			public delegate bool OnStream_Delegate(ClientAsyncObj.StateObject so_);
			public delegate bool ReadBufferDelegate(ClientAsyncObj.StateObject so_);
		} // StateObject

		protected System.Net.Sockets.Socket m_socketClient;
		/// <summary>
		/// Set by Disconnect and cleared by Run; Read_Callback checks it to close rather than log
		/// after a deliberate disconnect.
		/// </summary>
		protected bool m_bManualDisconnect = false;
		private bool m_bIsDone = false;
		/// <summary>
		/// Created by StartStreamIn; bufferIn and bufferInSize are usable only after that.
		/// </summary>
		protected StateObject m_oStateObjectIn;
		public string sClientAddress
		{
			get
			{
				// Empty when there is no socket or it is not connected.
				if (null == m_socketClient) return "";
				if (false == m_socketClient.Connected) return "";
				return m_socketClient.RemoteEndPoint.ToString();
			}
		}
		public virtual byte[] bufferIn
		{
			get
			{
				return m_oStateObjectIn.abBuffer;
			}
		}
		public virtual int bufferInSize
		{
			get
			{
				return m_oStateObjectIn.iBufferSize;
			}
		}
		public virtual bool bIsDone
		{
			get
			{
				return m_bIsDone;
			}
		}
		private int m_iConnectID;
		public virtual int ConnectID
		{
			get
			{
				return m_iConnectID;
			}
		}
		/// <summary>
		/// Builds the inbound state for m_socketClient, sizes its receive buffer to BUFFER_SIZE and
		/// starts the first receive; later receives are issued by Read_Callback.
		/// </summary>
		public virtual void StartStreamIn()
		{
			m_oStateObjectIn = new ClientAsyncObj.StateObject();
			m_oStateObjectIn.socketRead = m_socketClient;
			m_oStateObjectIn.oClient = this;
			m_oStateObjectIn.bIn = true;
			m_oStateObjectIn.socketRead.ReceiveBufferSize = StateObject.BUFFER_SIZE;
			if (m_oStateObjectIn.socketWrite != null)
				m_oStateObjectIn.socketWrite.SendBufferSize = StateObject.BUFFER_SIZE;

			m_oStateObjectIn.BeginReceive();
		}
		public virtual void OnRun_Before()
		{
		}
		public virtual void OnRun_After()
		{
		}
		public virtual void OnConnect()
		{
		}
		/// <summary>
		/// Order: clear the manual flag, OnConnect, OnRun_Before, start reading, OnRun_After, so a
		/// second stream started in OnRun_After begins after the inbound read is armed.
		/// </summary>
		public virtual void Run()
		{
			m_bManualDisconnect=false;
			OnConnect();
			OnRun_Before();
			StartStreamIn();
			OnRun_After();
		}
		public virtual void Disconnect_Before()
		{
		}
		public virtual void Disconnect_After()
		{
		}
		/// <summary>
		/// Marks the disconnect as manual before closing so Read_Callback treats the failing
		/// pending receive as expected; m_bIsDone is left for Close to set.
		/// </summary>
		public virtual void Disconnect()
		{
			m_bManualDisconnect = true;
			Disconnect_Before();
			try
			{
				m_socketClient.Shutdown(System.Net.Sockets.SocketShutdown.Both);
			}
			catch
			{
			}
			try
			{
				m_socketClient.Close(1);
			}
			catch
			{
			}
			Disconnect_After();
		}
		
		public virtual bool OnStreamOut(StateObject so)
		{
			return false;
		}
		public virtual void StartStreamOut()
		{
		}

		/// <summary>
		/// Called with "R" for each received buffer and "S" for each sent one; the base does
		/// nothing.
		/// </summary>
		public virtual void OnTrace(
			StateObject so_, 
			string s_, 
			byte[] ab_, 
			int i_Size)
		{
		}

		/// <summary>
		/// Shutdown then Close(1), ignoring errors, so a null or already closed socket passes
		/// through quietly.
		/// </summary>
		public virtual void CloseSocket(System.Net.Sockets.Socket s)
		{
			// dispose of existing connection
			try
			{
				if (s != null)
					s.Shutdown(System.Net.Sockets.SocketShutdown.Both);
			}
			catch (Exception)
			{
			}
			try
			{
				if (s != null)
					s.Close(1);
			}
			catch (Exception)
			{
			}
		}

	} // class ClientAsyncObj
} // namespace FBScannerPublic
