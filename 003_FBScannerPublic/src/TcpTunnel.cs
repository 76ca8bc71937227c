/*
 * Relays bytes both ways between two sockets: StartStreamIn reads socket_1 and writes each
 * received buffer to socket_2, and StartStreamOut, started from OnRun_After, does the reverse,
 * each through its own StateObject whose dOnStream is the base Send. When a read ends, the base
 * Close shuts socket_1 and OnClose_After closes socket_2.
 */
namespace FBScannerPublic
{
	public class TcpTunnel : ClientAsyncObj
	{
		public TcpTunnel(System.Net.Sockets.Socket socket_1, System.Net.Sockets.Socket socket_2) : base(socket_1)
		{
			m_socket2 = socket_2;
		}
		public override void StartStreamIn()
		{
			m_oStateObjectIn = new ClientAsyncObj.StateObject();
			m_oStateObjectIn.socketRead = m_socketClient;
			m_oStateObjectIn.socketWrite = m_socket2;
			m_oStateObjectIn.oClient = this;
			m_oStateObjectIn.bIn = true;
			m_oStateObjectIn.dOnStream = new StateObject.OnStream_Delegate(this.Send);
			m_oStateObjectIn.socketRead.ReceiveBufferSize = StateObject.BUFFER_SIZE;
			m_oStateObjectIn.socketWrite.SendBufferSize = StateObject.BUFFER_SIZE;
			try
			{
				m_oStateObjectIn.BeginReceive();
			}
			catch (System.Net.Sockets.SocketException)
			{
			}
		}
		public override void StartStreamOut()
		{
			m_oStateObjectOut = new ClientAsyncObj.StateObject();
			m_oStateObjectOut.socketRead = m_socket2;
			m_oStateObjectOut.socketWrite = m_socketClient;
			m_oStateObjectOut.oClient = this;
			m_oStateObjectOut.bIn = false;
			m_oStateObjectOut.dOnStream = new StateObject.OnStream_Delegate(this.Send);
			m_oStateObjectOut.socketRead.ReceiveBufferSize = StateObject.BUFFER_SIZE;
			m_oStateObjectOut.socketWrite.SendBufferSize = StateObject.BUFFER_SIZE;
			try
			{
				m_oStateObjectOut.BeginReceive();
			}
			catch (System.Net.Sockets.SocketException)
			{
			}
		}
		public override void OnRun_After()
		{
			StartStreamOut();
		}

		protected override void OnClose_After(bool b_In)
		{
			CloseSockets();
		}

		public void CloseSockets()
		{
			CloseSocket(m_socket2);
		}

		protected System.Net.Sockets.Socket m_socket2;
		protected ClientAsyncObj.StateObject m_oStateObjectOut;

		public string sLogName;

		/// <summary>
		/// Tracing stays off until sLogName is set; one mutex serialises trace writes from both
		/// directions, tagged 0 for inbound and 1 for outbound.
		/// </summary>
		public override void OnTrace(ClientAsyncObj.StateObject so_, string s_, byte[] ab_, int i_Size)
		{
			if(null==sLogName) return;
			MyHelper.AddTrace("EV_" + s_, so_.bIn ? 0 : 1, ab_, i_Size, 0, sLogName, m_mutexTrace);
		}
		protected System.Threading.Mutex m_mutexTrace = new System.Threading.Mutex();
	} // class TcpTunnel
} //namespace FBScannerPublic
