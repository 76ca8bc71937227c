/*
 * Hands blocking TcpListener.AcceptSocket calls to one worker thread and returns each accepted
 * socket through a callback. A caller queues one request at a time with BeginAcceptSocket, which
 * passes a delegate and a data object to the thread through two shared fields. Two
 * ManualResetEvents form a handshake: m_handlerBegin gates new requests and m_handlerRun wakes the
 * worker. The order of calls is construct, Start, any number of BeginAcceptSocket, Stop, then
 * Dispose.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using FBScannerPublic;

namespace FBScanner
{
    /// <summary>
    /// FBTCP_Transfer から TcpListener に接続ソケットを返してくるようにするために使うクラス
    /// </summary>
    public class EventListener : IDisposable
    {
        #region メンバ

        #region メンバー変数
        private Thread m_thread;                                // 動作スレッド
        /// <summary>
        /// Set by BeginAcceptSocket to wake Run; Run resets it after each request.
        /// </summary>
        private ManualResetEvent m_handlerRun;                  // 個別に任意のタイミングで動作をさせるためのシグナル
        /// <summary>
        /// Stays unset while Run holds or serves a request, so a second BeginAcceptSocket blocks
        /// until the callback has returned.
        /// </summary>
        private ManualResetEvent m_handlerBegin;                // m_handlerRun の後始末をしているかのシグナル

        private OnAccept_Socket m_dRespone;                     // コールバック関数
        /// <summary>
        /// Written by the caller's thread and read by the worker thread; both fields being null is
        /// the stop request.
        /// </summary>
        private EventListener_Data m_oData;                     // パラメ－タ
        #endregion

        #region Dispose
        // 2重に呼ばれないためのフラグ
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Run waits on these events, so call Dispose only after Stop has joined the
                    // thread.
                    m_handlerRun.Close();
                    m_handlerRun = null;

                    m_handlerBegin.Close();
                    m_handlerBegin = null;
                }
                disposed = true;
            }
        }

        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタです
        /// </summary>
        public EventListener()
        {
            m_handlerRun = new ManualResetEvent(false);
            m_handlerBegin = new ManualResetEvent(false);
            // The thread is created but not started, and Thread.Start throws if called twice, so
            // Start works once per instance.
            m_thread = new Thread(this.Run);
        }
        #endregion

        #region 開始・終了
        /// <summary>
        /// スレッドを開始（スレッドが所定の場所で待ち状態になるのではいません）
        /// </summary>
        public void Start()
        {
            m_handlerRun.Reset();
            m_handlerBegin.Reset();
            // Opens the gate so the first BeginAcceptSocket does not wait forever; before Start it
            // would block, because the event starts unset.
            m_handlerBegin.Set();                               // 始めはハンドラのリセットを待っている必要がないので
            m_thread.Start();
        }

        /// <summary>
        /// スレッドを終りたいときに呼びます
        /// </summary>
        public void Stop()
        {
            // 初期の値がＮｕｌｌなので止めるときは、これらの値をＮｕｌｌ化
            BeginAcceptSocket(null, null);
            // Returns once Run sees the null fields and leaves its loop; it also waits behind any
            // pending accept, because the BeginAcceptSocket call above waits on m_handlerBegin
            // first.
            m_thread.Join();
        }
        #endregion
        #endregion


        #region パブリック
        /// <summary>
        /// スレッドの動作
        /// </summary>
        /// <param name="d_Respone">引数はソケット</param>
        /// <param name="o_Data">EventListener_Data</param>
        public void BeginAcceptSocket(OnAccept_Socket d_Respone, EventListener_Data o_Data)
        {
            // Serializes callers so only one of them at a time waits on the gate and stores its
            // request.
            lock (this)
            {
                m_handlerBegin.WaitOne();                       // アクセプト・ソケット開始を待つ
                try
                {
                    // 他でアクセス中か（実際、例外が発生したときはこのようにケアしていかないとダメ）
                    m_handlerBegin.Reset();
                    // A non-null value here means the worker has not yet taken the previous
                    // request, so it is logged before being overwritten.
                    if (m_dRespone != null)
                    {
                        MyError.ErrorLog("BUGCHECK BeginAcceptSocket m_dRespone != null");
                    }

                    if (m_oData != null)
                    {
                        MyError.ErrorLog("BUGCHECK BeginAcceptSocket m_oData != null");
                    }

                    m_dRespone = d_Respone;
                    m_oData = o_Data;
                }
                catch (Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }
                finally
                {
                    // 動作を開始
                    m_handlerRun.Set();
                }
            }
        }
        #endregion


        #region プライベート
        /// <summary>
        /// 実際の処理
        /// </summary>
        private void Run()
        {
            for (; ; )
            {
                m_handlerRun.WaitOne();                         // 開始指令が来るまで待つ
                try
                {
                    try
                    {
                        // Breaking still runs the outer finally, which sets m_handlerBegin, so
                        // later callers are not left blocked.
                        if ((m_dRespone == null) || (m_oData == null))
                        {
                            break;                              // 止めます
                        }

                        // 前もって値を持っておく
                        OnAccept_Socket dResult = m_dRespone;
                        EventListener_Data oData = m_oData;

                        // 以降を処理中には他の接続受付処理ができないライブラリなので、直ぐにフラグを戻す
                        m_dRespone = null;
                        m_oData = null;

                        // Blocks the worker until a client connects; the socket is returned inside
                        // the caller's own data object.
                        oData.socketClient = oData.listener.AcceptSocket();

                        // The callback runs on the worker thread. No new request is accepted until
                        // it returns.
                        dResult(oData);

                    }
                    catch (Exception e)
                    {
                        MyError.ErrorLog("Exception: " + e);
                    }
                }
                catch (Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }
                finally
                {
                    // 終り
                    m_handlerRun.Reset();
                    // Reopens the gate for the next BeginAcceptSocket, including after an
                    // exception or a stop.
                    m_handlerBegin.Set();
                }
            }
        }
        #endregion


        #region 入れ物クラス
        /// <summary>
        /// 引数を一固めにして渡してやるクラスです
        /// </summary>
        public class EventListener_Data
        {
            public TcpListener listener;                        // TcpListener
            public ushort iPort_FBServer;                       // FBServer のポート番号
            public Socket socketClient;                         // 接続ソケット
        }
        #endregion


        #region デリゲート
        /// <summary>
        /// AcceptSocket の後の処理
        /// </summary>
        public delegate void OnAccept_Socket(EventListener_Data o_Data);
        #endregion
    }

}
