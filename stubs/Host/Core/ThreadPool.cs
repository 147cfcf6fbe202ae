// Stand-in for the Atlas host's thread pool (CALBEREL.Atlas): a small pool of named worker threads over one request queue.
using System;
using System.Collections.Generic;
using System.Threading;

namespace CALBEREL.Atlas
{
    public delegate void ATWorkRequestDelegate(object a_state, DateTime a_requestEnqueueTime);

    public class ATThreadPool
    {
        private readonly int m_minThreads;
        private readonly int m_maxThreads;
        private readonly string m_name;
        private readonly Queue<(ATWorkRequestDelegate Work, object State, DateTime Time)> m_queue = new Queue<(ATWorkRequestDelegate, object, DateTime)>();
        private readonly List<Thread> m_threads = new List<Thread>();
        private int m_idle;
        private bool m_started;
        private bool m_stopping;

        public ATThreadPool(int a_minThreads, int a_maxThreads, string a_name)
        {
            m_minThreads = Math.Max(1, a_minThreads);
            m_maxThreads = Math.Max(m_minThreads, a_maxThreads);
            m_name = a_name;
        }

        public bool IsStarted
        {
            get { lock (m_queue) return m_started; }
        }

        // Threads not servicing a request: idle ones plus those the pool may still start.
        public int AvailableThreads
        {
            get { lock (m_queue) return m_idle + m_maxThreads - m_threads.Count; }
        }

        public void Start()
        {
            lock (m_queue)
            {
                m_started = true;
                m_stopping = false;
                while (m_threads.Count < m_minThreads)
                    AddThread();
            }
        }

        public bool PostRequest(ATWorkRequestDelegate a_work, object a_state)
        {
            lock (m_queue)
            {
                if (!m_started || m_stopping)
                    return false;
                m_queue.Enqueue((a_work, a_state, DateTime.Now));
                if (m_idle < m_queue.Count && m_threads.Count < m_maxThreads)
                    AddThread();
                Monitor.Pulse(m_queue);
                return true;
            }
        }

        // Lets the threads finish the queued requests, waits up to a_timeoutMs; returns true when all ended.
        public bool StopAndWait(int a_timeoutMs)
        {
            Thread[] threads;
            lock (m_queue)
            {
                m_stopping = true;
                Monitor.PulseAll(m_queue);
                threads = m_threads.ToArray();
            }
            DateTime end = DateTime.UtcNow.AddMilliseconds(a_timeoutMs);
            bool all = true;
            foreach (Thread t in threads)
                all &= t.Join(TimeSpan.FromTicks(Math.Max(0, (end - DateTime.UtcNow).Ticks)));
            lock (m_queue)
            {
                m_started = false;
            }
            return all;
        }

        private void AddThread()
        {
            Thread t = new Thread(ThreadProc) { IsBackground = true, Name = m_name + "#" + m_threads.Count };
            m_threads.Add(t);
            m_idle++;
            t.Start();
        }

        private void ThreadProc()
        {
            while (true)
            {
                (ATWorkRequestDelegate Work, object State, DateTime Time) request;
                lock (m_queue)
                {
                    while (m_queue.Count == 0 && !m_stopping)
                        Monitor.Wait(m_queue);
                    if (m_queue.Count == 0)
                    {
                        m_idle--;
                        m_threads.Remove(Thread.CurrentThread);
                        return;
                    }
                    request = m_queue.Dequeue();
                    m_idle--;
                }
                try
                {
                    request.Work(request.State, request.Time);
                }
                catch (Exception ex)
                {
                    Log.ATLogger.Write(Log.ATLogLevel.Error, "Host", m_name, ex.ToString());
                }
                lock (m_queue)
                {
                    m_idle++;
                }
            }
        }
    }
}
