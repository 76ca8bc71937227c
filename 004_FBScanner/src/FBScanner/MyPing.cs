/*
 * Pings hosts on background threads, with a cap on how many run at once, and also offers a
 * blocking one-shot ping. PingAsync queues a MyPingItem in m_loItem. CheckItems moves items from
 * that queue to m_loItemStarted and starts their threads while fewer than m_iThreadCount are
 * running. Each item thread pings its host several times and reports every round-trip time to its
 * per-host callback. It then calls ItemComplette, which drops it from the started list and calls
 * CheckItems to start the next queued host. Both lists are shared by callers and worker threads
 * and are touched only under m_mutexItem.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.NetworkInformation;
using System.Threading;

namespace FBScanner
{
    public class MyPing
    {
        #region Delegates
        /// <summary>
        /// Per-ping callback: it receives the host and the round-trip time in milliseconds, or -1
        /// when that ping failed; its return value is ignored.
        /// </summary>
        public delegate long OnComltetteItemDelegate(string s_Host, long i_Ping);
        /// <summary>
        /// Batch-finished callback; CheckItems always passes 0 and ignores the return value.
        /// </summary>
        public delegate int OnComltetteAllDelegate(int i_Temp);
        #endregion Delegates
        /// <summary>
        /// Класс определяет элемент для пинга
        /// </summary>
        private class MyPingItem
        {
            #region Variables
            private MyPing m_oOwner = null;
            private OnComltetteItemDelegate m_dOnComplette = null;
            private string m_sHost = "127.0.0.1";
            /// <summary>
            /// Number of pings per host; items created by PingAsync keep this default of 8.
            /// </summary>
            private int m_iTryCount = 8;
            #endregion

            // Конструкторы
            public MyPingItem(MyPing o_Owner, string s_Host, OnComltetteItemDelegate o_dOnComplette)
            {
                m_oOwner = o_Owner;
                m_sHost = s_Host;
                m_dOnComplette = o_dOnComplette;
            }

            public MyPingItem(MyPing o_Owner, string s_Host, OnComltetteItemDelegate o_dOnComplette, int i_TryCount)
            {
                m_oOwner = o_Owner;
                m_sHost = s_Host;
                m_dOnComplette = o_dOnComplette;
                m_iTryCount = i_TryCount;
            }

            /// <summary>
            /// Runs on the item's own thread, so per-ping callbacks fire on worker threads;
            /// ItemComplette is called last so the slot is freed only after every ping has been
            /// reported.
            /// </summary>
            private void RunThread()
            {
                for (int i = 0; i < m_iTryCount; i++)
                {
                    long t_ping = PingSync(m_sHost);
                    if (m_dOnComplette != null)
                    {
                        m_dOnComplette(m_sHost, t_ping);
                    }
                }

                if (m_oOwner != null)
                {
                    m_oOwner.ItemComplette(this);
                }
            }


            /// <summary>
            /// Sends one echo with a 32-byte payload, a 4000 ms timeout and no fragmentation; any
            /// non-success status or any exception gives -1.
            /// </summary>
            private long PingSync(string s_Host)
            {
                try
                {
                    Ping t_ping = new Ping();
                    PingOptions t_op = new PingOptions();
                    t_op.DontFragment = true;
                    string t_data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                    byte[] t_buf = Encoding.ASCII.GetBytes(t_data);
                    int i_Timeout = 4000;
                    PingReply t_reply = t_ping.Send(s_Host, i_Timeout, t_buf, t_op);

                    if (t_reply.Status == IPStatus.Success)
                    {
                        return t_reply.RoundtripTime;
                    }
                }
                catch (Exception)
                {
                    return -1;
                }

                return -1;
            }

            public void StartThread()
            {
                // 131072 is the maximum stack size in bytes for the new thread.
                Thread ti = new Thread(new ThreadStart(this.RunThread), 131072);
                ti.Start();
            }

        };// End of MyPingItem

        #region Variables
        /// <summary>
        /// Maximum number of item threads running at once.
        /// </summary>
        private int m_iThreadCount = 4;
        private OnComltetteAllDelegate m_dOnComplette = null;
        private List<MyPingItem> m_loItem = new List<MyPingItem>();
        private List<MyPingItem> m_loItemStarted = new List<MyPingItem>();
        private Mutex m_mutexItem = new Mutex();
        #endregion

        public MyPing()
        {
        }

        public MyPing(int i_ThreadCount)
        {
            m_iThreadCount = i_ThreadCount;
        }

        public void SetOnComplette(OnComltetteAllDelegate d_OnComplette)
        {
            m_dOnComplette = d_OnComplette;
        }

        public void PingAsync(string s_Host, OnComltetteItemDelegate o_dOnComplette)
        {
            m_mutexItem.WaitOne();
            {
                m_loItem.Add(new MyPingItem(this, s_Host, o_dOnComplette));
            }
            m_mutexItem.ReleaseMutex();

            CheckItems();
        }

        // Обработка методов
        private void ItemComplette(MyPingItem o_Item)
        {
            m_mutexItem.WaitOne();
            {
                m_loItemStarted.Remove(o_Item);
            }
            m_mutexItem.ReleaseMutex();

            CheckItems();
        }

        private void CheckItems()
        {
            m_mutexItem.WaitOne();
            {
                // Example with the default limit of 4: six PingAsync calls start threads for hosts
                // 1 to 4 and leave hosts 5 and 6 queued; when one item finishes, ItemComplette
                // frees its slot and this loop starts host 5.
                while (m_loItemStarted.Count < m_iThreadCount && m_loItem.Count > 0)
                {
                    MyPingItem o_Item = m_loItem[0];
                    m_loItem.RemoveAt(0);
                    m_loItemStarted.Add(o_Item);
                    o_Item.StartThread();
                }
            }
            // Completion is decided under the lock, but the callback runs after release; it fires
            // whenever both lists are empty, which can happen again if hosts are added after a
            // batch has drained.
            bool b_Complette = false;
            if (m_loItem.Count == 0 && m_loItemStarted.Count == 0)
            {
                b_Complette = true;
            }
            m_mutexItem.ReleaseMutex();

            if (b_Complette && m_dOnComplette != null)
            {
                m_dOnComplette(0);
            }
        }

        /// <summary>
        /// Blocking ping with the same settings as the item version but without its try/catch, so
        /// exceptions from Ping.Send reach the caller; it returns -1 only for a non-success reply.
        /// </summary>
        public static long PingSync(string s_Host)
        {
            Ping t_ping = new Ping();
            PingOptions t_op = new PingOptions();
            t_op.DontFragment = true;
            string t_data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] t_buf = Encoding.ASCII.GetBytes(t_data);
            int i_Timeout = 4000;
            PingReply t_reply = t_ping.Send(s_Host, i_Timeout, t_buf, t_op);

            if (t_reply.Status == IPStatus.Success)
            {
                return t_reply.RoundtripTime;
            }

            return -1;
        }
    }
}
