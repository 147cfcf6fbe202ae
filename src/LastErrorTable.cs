/*
 * Stores exceptions for a limited time under integer IDs that GetError later resolves. AddError
 * either throws a client-facing conversion of the exception or stores it. Storing starts a timer
 * that fires every ConfigServices.ErrorLifeTime. Each tick removes entries at least that old and
 * stops the timer once the table is empty. IDs come from a counter shared by all tables.
 */
using System;
using System.Collections;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Telephony.PBX;
using AuthenticationCallContext = CALBEREL.Atlas.Security.AuthenticationCallContext;
using System.Runtime.InteropServices;


namespace CALBEREL.Atlas.Telephony
{
    public class LastErrorTable
    {
        #region Helper
        // ***********************************************************************
        private System.Exception ConvertToClientException(System.Exception ex)
        {
            // TelException and COMException become ATTCommonException; a TelException keeps its
            // telephony error code, message and inner exception. Any other exception is returned
            // unchanged.
            if (ex is TelException)
            {
                return new ATTCommonException(((TelException)ex).TelErrorCode, ex.Message, ex.InnerException);
            }

            if (ex is COMException)
            {
                return new ATTCommonException((COMException)(object)ex);
            }

            return ex;
        }
        #endregion Helper

        #region Nested Types
        /// <summary>
        /// A stored entry holds the exception, the tick count at creation (used for expiry) and an
        /// ID. The ID comes from the static counter under a static lock, so IDs are unique across
        /// tables until the counter wraps.
        /// </summary>
        private class Error
        {
            public int m_nID;
            public System.Exception m_ex;
            public long m_ticks;
            public Error(System.Exception a_ex)
            {
                m_ex = a_ex;
                m_ticks = Services.TickCount;
                lock (m_csNextErrorID)
                {
                    m_nID = m_nNextErrorID;
                    // IDs run from 1 to int.MaxValue and then restart at 1, so 0 and negative
                    // values are never handed out. After int.MaxValue is assigned, the next error
                    // gets 1.
                    if (m_nNextErrorID < int.MaxValue)
                    {
                        m_nNextErrorID++;
                    }
                    else
                    {
                        m_nNextErrorID = 1;
                    }
                }
            }
        }
        #endregion Nested Types

        #region Member Variables
        /// <summary>
        /// The synchronized wrapper makes single Add and Remove calls thread safe. Enumeration
        /// still needs the SyncRoot lock, which GetError takes.
        /// </summary>
        System.Collections.ArrayList m_table = System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList());
        
        static readonly object m_csNextErrorID = new object();
        static int m_nNextErrorID = 1;

        System.Timers.Timer m_timer = new System.Timers.Timer();

        // if false exceptions will be thrown
        // otherwise they will be handled and optionally returned as error numbers
        bool m_bEnableException = true;
        #endregion Member Variables

        #region Constructors
        public LastErrorTable()
        {
            // The timer repeats every ErrorLifeTime while errors exist. An error added just after
            // a tick is still younger than the lifetime at the next tick, so it can live up to
            // about twice the lifetime before it is removed.
            m_timer.AutoReset = true;
            m_timer.Interval = ConfigServices.ErrorLifeTime.TotalMilliseconds;
            m_timer.Elapsed += new System.Timers.ElapsedEventHandler(EvtOnTimer);
        }
        #endregion

        #region Methods
        /// <summary>
        /// When true, AddError(Exception) throws instead of storing. AddError(Exception, bool)
        /// ignores this setting.
        /// </summary>
        public bool EnableException
        {
            get
            {
                return m_bEnableException;
            }
            set
            {
                m_bEnableException = value;
            }
        }

        // ***********************************************************************
        public int AddError(System.Exception a_ex)
        {
            if (true == m_bEnableException)
            {
                throw ConvertToClientException(a_ex);
            }

            return AddError(a_ex, false);
        }

        // ***********************************************************************
        public int AddError(System.Exception a_ex, bool a_bThrow)
        {
            if (a_bThrow)
            {
                throw ConvertToClientException(a_ex);
            }

            // Only stored entries get an ID. The timer is started only here and stopped only by
            // the tick that empties the table.
            Error err = new Error(a_ex);
            m_table.Add(err);            
            if (!m_timer.Enabled)
            {
                m_timer.Enabled = true;
            }
            return err.m_nID;
        }

        // ***********************************************************************
        public bool GetError(int a_nID, out System.Exception a_ex)
        {
            // a_ex stays null when no entry has the ID. That covers entries that have expired and
            // IDs never issued, such as 0.
            a_ex = null;
            lock (m_table.SyncRoot)
            {
                foreach (Error err in m_table)
                {
                    if (err.m_nID == a_nID)
                    {
                        a_ex = err.m_ex;
                        return true;
                    }
                }
            }
            return false;
        }

        // ***********************************************************************
        void EvtOnTimer(object source, System.Timers.ElapsedEventArgs e)
        {
            //Cannot use auth. context here, because during shutdown
            //it could probably already been removed by WCF server.
            AuthenticationCallContext.DeleteContext();

            try
            {
                // Iterates over a copy so entries can be removed from the live table during the
                // loop.
                ArrayList cloneList = (ArrayList)m_table.Clone();

                long currentTickCount = Services.TickCount;
                long nMaxLifeTime = System.Convert.ToInt32(ConfigServices.ErrorLifeTime.TotalMilliseconds);
                foreach (Error err in cloneList)
                {
                    // if tick count overflow occur, errors will be removed on the next timer tick!
                    if ((err.m_ticks + nMaxLifeTime) <= currentTickCount)
                    {
                        m_table.Remove(err);
                    }
                }
                // Once the timer stops here, the next AddError restarts it. A new error then gets
                // a full interval before its first check.
                if (m_table.Count == 0)
                {
                    m_timer.Enabled = false;
                }
            }
            catch
            {
                ;
            }

        }
        #endregion
    }
}
