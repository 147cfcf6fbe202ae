/*
 * Runs callbacks on a private ATThreadPool that is created by Start and released by Shutdown.
 * Immediate work is wrapped in a PoolInfo and posted to that pool. Delayed work first waits on a
 * caller-supplied ManualResetEvent through the system ThreadPool, then posts to the private pool.
 * Each posted callback is unwrapped and invoked by ThreadPoolProc, which logs any exception
 * instead of letting it escape. The m_muxPool lock guards m_pool, so Start must run before work
 * can be queued.
 */
using System;
using System.Threading;

#region Using CALBEREL
using CALBEREL.Atlas.Telephony;
#endregion
#region Using CALBEREL.Atlas
using CALBEREL.Atlas;
#endregion

namespace CALBEREL.Atlas.Telephony
{
  ///<summary>
  ///ThreadPool-Klasse für die Services der ATTServices-Assembly.
  ///</summary>
  public class ClientThreadPool
  {
    public static readonly ClientThreadPool Instance = new ClientThreadPool();

    /// <summary>
    /// These delegates are created once and reused for every request, so queuing does not allocate
    /// a new delegate each time.
    /// </summary>
    private static ATWorkRequestDelegate m_ThreadPoolProc = new ATWorkRequestDelegate(ThreadPoolProc);
    private static WaitOrTimerCallback m_ThreadPoolTimerProc = new WaitOrTimerCallback(ThreadPoolTimerProc);

    private TelephonyModuleInfo m_root = null;
    /// <summary>
    /// A boxed value used only as a lock object for m_pool.
    /// </summary>
    private readonly object m_muxPool = 0;
    private ATThreadPool m_pool = null;

    ///<summary>
    ///Initializes a new instance of the <see cref="ClientThreadPool"/> class.
    ///</summary>
    private ClientThreadPool() { }

    ///<summary>
    ///Starts the pool.
    ///</summary>
    public void Start(TelephonyModuleInfo a_root)
    {
      m_root = a_root;

      lock (m_muxPool)
      {
        m_pool = new ATThreadPool(3, 10, "ATTClientThreadPool");
        m_pool.Start();
      }
    }

    ///<summary>
    ///Shutdowns the pool.
    ///</summary>
    public void Shutdown()
    {
      try
      {
        ATThreadPool pool = null;
        lock (m_muxPool)
        {
          // The field is swapped to null under the lock, so new requests are refused at once,
          // while the pool is stopped outside the lock.
          pool = m_pool;
          m_pool = null;
        }

        if (pool != null && pool.IsStarted)
        {
          pool.StopAndWait(5000);
        }
      }
      catch { } // shutdown

      m_root = null;
    }

    ///<summary>
    ///Contains the number of threads in the pool that are not currently servicing requests.
    ///</summary>
    public int AvailableThreads
    {
      get
      {
        try
        {
          // Returns 0 before Start or after Shutdown, and -1 if reading the pool's count throws.
          if (m_pool == null)
          {
            return 0;
          }

          return m_pool.AvailableThreads;
        }
        catch
        {
          return -1;
        }
      }
    }
    #region Thread Pool
    ///<remarks>Der Aufruf der Ausführungslogik erfolgt auf dem Pool-Thread.</remarks>
    private static void ThreadPoolProc(object state, DateTime requestEnqueueTime)
    {
      try
      {
        // State is always a PoolInfo because both queue methods post only PoolInfo instances.
        PoolInfo pi = (PoolInfo)state;
        pi.m_callBack(pi.m_state);
      }
      catch (Exception ex)
      {
        Log.Module.LOG_ERROR("CALBEREL.Atlas.Telephony.ClientThreadPool.ThreadPoolProc", ex);
      }
    }

    private static void ThreadPoolTimerProc(object state, bool timedOut)
    {
      try
      {
        PoolInfo pi = (PoolInfo)state;
        try
        {
          // The timedOut flag is ignored, so setting the event before the delay runs the work
          // early instead of cancelling it.
          if (!pi.m_this.m_pool.PostRequest(m_ThreadPoolProc, pi))
          {
            throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.ClientThreadPool.ThreadPoolTimerProc"));
          }
        }
        finally
        {
          // Dispose runs whether or not posting succeeded, so the wait registration is released
          // even when the pool is gone.
          pi.Dispose();
        }
      }
      catch (Exception ex)
      {
        Log.Module.LOG_ERROR("CALBEREL.Atlas.Telephony.ClientThreadPool.ThreadPoolTimerProc", ex);
      }
    }

    /// <summary>
    /// Carries the owning pool, the user's callback and state, and for delayed work the event and
    /// its registration.
    /// </summary>
    private class PoolInfo : IDisposable
    {
      internal ClientThreadPool m_this = null;
      internal WaitCallback m_callBack = null;
      internal object m_state = null;
      private readonly System.Threading.WaitHandle m_wait;
      public RegisteredWaitHandle RegisteredWait;

      internal PoolInfo(ClientThreadPool a_this, WaitHandle a_wait, WaitCallback a_callBack, object a_state)
      {
        m_this = a_this;

        m_wait = a_wait;
        m_callBack = a_callBack;
        m_state = a_state;
      }

      public void Dispose()
      {
        try
        {
          if (RegisteredWait != null)
          {
            // The registration is unregistered only when the event is already signaled; otherwise
            // only the reference is dropped.
            if (m_wait.WaitOne(0))
            {
              RegisteredWait.Unregister(m_wait);
            }
            RegisteredWait = null;
          }
        }
        catch { }
      }
    }
    #endregion Thread Pool
    #region Thread Pool methods
    ///<summary>
    ///The queue user work item.
    ///</summary>
    ///<param name="a_callBack">
    ///The callback.
    ///</param>
    ///<param name="a_state">
    ///The state.
    ///</param>
    public bool QueueUserWorkItem(WaitCallback a_callBack, object a_state)
    {
      try
      {
        lock (m_muxPool)
        {
          if (m_pool == null)
          {
            return false;
          }

          // Returns false when the pool has not been started or has been shut down, instead of
          // throwing.
          return m_pool.PostRequest(m_ThreadPoolProc, new PoolInfo(this, null, a_callBack, a_state));
        }
      }
      catch (Exception ex)
      {
        Log.Module.LOG_ERROR("CALBEREL.Atlas.Telephony.ClientThreadPool.QueueUserWorkItem", ex);
      }
      return false;
    }

    ///<summary>
    ///The queue user work item.
    ///</summary>
    ///<param name="a_callBack">
    ///The callback.
    ///</param>
    ///<param name="a_state">
    ///The state.
    ///</param>
    ///<param name="a_millisecondsDelay">
    ///The milliseconds delay.
    ///</param>
    public bool QueueDelayedUserWorkItem(WaitCallback a_callBack, object a_state, ManualResetEvent a_timerEvent, int a_millisecondsDelay)
    {
      try
      {
        lock (m_muxPool)
        {
          // The caller's event is reset first, so a previous signal cannot fire the new wait
          // immediately.
          a_timerEvent.Reset();
          if (a_millisecondsDelay > 0)
          {
            PoolInfo pi = new PoolInfo(this, a_timerEvent, a_callBack, a_state);
            // The final true makes the registration fire once, either after the delay or when the
            // event is set.
            pi.RegisteredWait = ThreadPool.UnsafeRegisterWaitForSingleObject(a_timerEvent, m_ThreadPoolTimerProc, pi, a_millisecondsDelay, true);
            return true;
          }

          // A zero or negative delay posts the work directly; if the pool is null, the exception
          // is logged and false is returned.
          return m_pool.PostRequest(m_ThreadPoolProc, new PoolInfo(this, null, a_callBack, a_state));
        }
      }
      catch (Exception ex)
      {
        Log.Module.LOG_ERROR("CALBEREL.Atlas.Telephony.ClientThreadPool.QueueDelayedUserWorkItem", ex);
      }
      return false;
    }
    #endregion Thread Pool methods
  }
}
