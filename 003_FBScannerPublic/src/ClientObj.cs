/*
 * Wraps a TcpClient and runs a reader thread that passes each received chunk to a virtual handler.
 * Run calls OnConnect and then starts RunStreamIn on its own thread with a 128 KB stack.
 * RunStreamIn reads into bufferIn until the stream ends or fails. After an unexpected failure it
 * calls Reconnect, and otherwise it calls Close. Disconnect sets m_bManualDisconnect before
 * closing the socket, so the exception this raises in the reader is not treated as a failure.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace FBScannerPublic
{
	public class	ClientObj
	{
		//---------------------------------------------------
		protected	TcpClient		tcpclientClient=null;
		protected	NetworkStream	streamClient   =null;
		protected	Thread			oThreadIn      =null;
		/// <summary>
		/// Tells RunStreamIn whether a read exception came from Disconnect or from a real network
		/// failure.
		/// </summary>
		protected	bool			m_bManualDisconnect=false;
		private bool m_bIsDone=false;
		private int m_iConnectID=0;


		/// <summary>
		/// Makes sure only one thread runs the closing hooks and the close calls.
		/// </summary>
		private	Mutex			mutexClose=new Mutex();

		//---------------------------------------------------
		protected	byte[]	bufferIn;
			/// <summary>
			/// The number of bytes from the last Read that are valid in bufferIn.
			/// </summary>
			protected	int		bufferInSize;
			/// <summary>
			/// OnStreamIn overrides can use this to track how far into the current chunk they have
			/// consumed. It is reset to 0 for each chunk.
			/// </summary>
			protected	int		bufferInOffset;

			protected	int		m_iBufferIn_InitSize = 8192;
		//---------------------------------------------------
		public ClientObj( )
		{
		}
		//---------------------------------------------------
		public ClientObj	( TcpClient tcpclient_Client )
		{
			SetTcpClient( tcpclient_Client);
		}
		//---------------------------------------------------
		public void SetTcpClient	( TcpClient tcpclient_Client )
		{
			// A null client clears both the client and its stream, and the read loop then exits at
			// once.
			if (tcpclient_Client==null)
			{
				tcpclientClient  = null;
				streamClient    = null;

				return;
			}

			tcpclientClient = tcpclient_Client;
			streamClient = tcpclientClient.GetStream();
		}
		//---------------------------------------------------
		public string	sClientAddress	
		{
			get
			{
				// Returns an empty string when there is no client or the socket is no longer
				// connected.
				if ( tcpclientClient == null  || !tcpclientClient.Connected )
					return "";

				return tcpclientClient.Client.RemoteEndPoint.ToString();
			}
		}
		//---------------------------------------------------
		public bool	bIsDone			
			{ get { return m_bIsDone; } }

		//---------------------------------------------------
		public virtual int ConnectID	
		{ 
			get { return m_iConnectID; } 
		}

		//---------------------------------------------------
		protected virtual void OnClose_Before( )
		{
		}

		//---------------------------------------------------
		protected virtual void OnClose_After( )
		{
		}
		//---------------------------------------------------
		protected virtual void Close()
		{
			if (m_bIsDone == true)
				return;

			// If another thread holds the mutex for more than 10 ms, this call returns without
			// closing and leaves that thread to finish.
			if ( mutexClose.WaitOne(10,false) == false )
				return;

			// The flag is checked again after the mutex is taken, because another thread may have
			// finished closing while this one waited.
			if (m_bIsDone == true)
			{
				mutexClose.ReleaseMutex();
				return;
			}

			OnClose_Before();

			if (streamClient != null)
			{
				streamClient.Close();
			}
			if (tcpclientClient != null)
			{
				tcpclientClient.Close();
			}

			OnClose_After();

			m_bIsDone = true;

			mutexClose.ReleaseMutex();
		}

		//---------------------------------------------------
		public virtual void OnStreamIn	( )
		{

		}
		//---------------------------------------------------
		public virtual void RunStreamIn	( )
		{
			bool bReconnect=false;

			bufferIn = new byte[m_iBufferIn_InitSize];
			bufferInSize = 0;

			try
			{
				// Read returns 0 when the remote side closes the connection. The loop then ends
				// without an exception, and Close is called instead of Reconnect.
				while	(
						 (streamClient != null) &&
						 (( bufferInSize = streamClient.Read( bufferIn, 0, bufferIn.Length )) != 0)
						 )
				{
					if ( bufferInSize <= 0 )
						throw new Exception("bufferInSize<0");

					bufferInOffset = 0;

					OnStreamIn	( );
				}

			}
			catch( ArgumentNullException e)
			{
				if ( m_bManualDisconnect == false )
				{
					MyError.ErrorLog("ArgumentNullException: " + e);
					bReconnect = true;
				}
			}
			catch( SocketException e)
			{
				if ( m_bManualDisconnect == false )
				{
					MyError.ErrorLog("SocketException: " + e);

					bReconnect = true;
				}
			}
			catch( System.ObjectDisposedException)
			{
				if ( m_bManualDisconnect == false )
				{
					bReconnect = true;
				}
			}
			catch( System.IO.IOException)
			{
				if ( m_bManualDisconnect == false )
				{
					bReconnect = true;
				}
			}
			catch( Exception e)
			{
				if ( m_bManualDisconnect == false )
				{
					MyError.ErrorLog("Exception: " + e);
					bReconnect = true;
				}
			}

			// Reconnect is called only for exceptions that were not caused by a manual Disconnect.
			// A normal end of stream, or any error after Disconnect, calls Close.
			if ( bReconnect )
				Reconnect();
			else
				Close();
		}

		//---------------------------------------------------
		public virtual void Reconnect( )
		{
		}

		//---------------------------------------------------
		public virtual void OnRun_Before( )
		{

		}
		//---------------------------------------------------
		public virtual void OnRun_After	( )
		{

		}
		//---------------------------------------------------
		public virtual bool OnConnect( )
		{
			return true;
		}
		//---------------------------------------------------
		public virtual	bool Run( )
		{
			// Clearing the flag means that a Disconnect from an earlier run does not stop
			// reconnects in this one.
			m_bManualDisconnect = false;

			if ( OnConnect() == false )
				return false;

			oThreadIn = new Thread(new ThreadStart(RunStreamIn), 128*1024);

			// This hook runs before the thread starts. OnRun_After may run at the same time as the
			// reader thread.
			OnRun_Before() ;

			oThreadIn.Start();

			OnRun_After() ;

			return true;
		}
		//---------------------------------------------------
		public virtual void Disconnect_Before	( )
		{

		}
		//---------------------------------------------------
		public virtual void Disconnect_After	( )
		{

		}
		//---------------------------------------------------
		public virtual	void Disconnect( )
		{
			// The flag must be set before the stream is closed, so that the reader thread's
			// exception takes the Close path rather than Reconnect.
			m_bManualDisconnect=true;

			Disconnect_Before() ;

			if (streamClient != null)
				streamClient.Close();

			if (tcpclientClient != null)
				tcpclientClient.Close();

			Disconnect_After() ;
		}
		//---------------------------------------------------
		public virtual void OnStreamOut	( )
		{

		}
		//---------------------------------------------------
		public virtual void RunStreamOut( )
		{

		}
		//---------------------------------------------------
		//---------------------------------------------------
	}
}
