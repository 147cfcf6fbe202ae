/*
 * Keeps per-user authorisation snapshots for one virtual line, on top of the base single-lookup
 * class. Connections are added on the job thread. A remote client registers its user with the base
 * class. A local client instead gets one shared system group, which is created on first need.
 * Removal is moved onto the job queue, and a user or the system group is dropped only once no
 * other connection of the same kind is left. Lookup hands back the cast snapshot for remote
 * clients and the system group otherwise. In debug mode, add and remove times per user are
 * recorded and reported through DebugObjectInfo.
 */
namespace CALBEREL.Atlas.Telephony
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;

    using CALBEREL.Atlas;
    using CALBEREL.Atlas.Log;
    using CALBEREL.Atlas.Security;
    using CALBEREL.Atlas.User.AuthorisationLookup;
    
    using CALBEREL.Atlas.Telephony.Config;

    public class SecurityGroupLookup : ATAuthorisationSingleLookup, IDebugObject
    {
        /// <summary>
        /// The line whose name, connections and debug validity drive this lookup; it is also handed
        /// to every SecurityGroup built here.
        /// </summary>
        private VirtualLineProxy m_vline;
        /// <summary>
        /// Group used for non-remote clients. It is built with null rights on the first local add
        /// and cleared when the last local connection goes. It is kept outside the base class and
        /// appended in GetAuthorisationSnapshots.
        /// </summary>
        private SecurityGroup    m_grpSystem;

        /// <summary>
        /// Maps a user guid to "time," text. Both debug maps are created lazily only when DebugMode
        /// is above zero, so they may stay null and CollectDebugObjectInfo skips them then.
        /// </summary>
        private ATMapGuidToObject m_debugUserAdd;
        private ATMapGuidToObject m_debugUserRemove;
        /// <summary>
        /// Backing flag for DebugTrace, exposed as 0 or 1.
        /// </summary>
        private bool              m_debugTrace;

        /// <summary>
        /// Format whose {0} takes the function name in LogContext; the constructor replaces it with
        /// one that includes the line name.
        /// </summary>
        private string m_LogContextFmt = "CALBEREL.Atlas.Telephony.SecurityGroupLookup.{0}";

        //-- IDebuggerable -----------------------------------------------------
        private long   m_debugObjectID    = TelephonyDebug.NewDebugObjectID;
        private string m_debugObjectName  = "";


        //----------------------------------------------------------------------
        //-- public member functions -------------------------------------------
        public SecurityGroupLookup( VirtualLineProxy a_vline) : base(a_vline)
        {
            // Must be set before GetDebugId runs, since that method reads m_vline.
            m_vline = a_vline;

            //-- DEBUG -----------------------------
            m_debugObjectName = a_vline.Name;
            // The debug id prefers the primary PBX line address over the line name.
            base.DebugId = GetDebugId();
            m_LogContextFmt = @"CALBEREL.Atlas.Telephony.SecurityGroupLookup(" + a_vline.Name + @").{0}";
            // Registration comes last so the registered object already carries its name and debug
            // id.
            TelephonyDebug.RegisterDebugObject( this);
        }

        /// <summary>
        /// Any exception or a null line falls through to "-", so building the id never throws.
        /// </summary>
        private string GetDebugId()
        {
            try
            {
                if ( m_vline != null)
                {
                    if (m_vline.PrimaryPBXLine != null)
                        return m_vline.PrimaryPBXLine.LineAddress;
                    else
                        return m_vline.Name;
                }
            }
            catch
            {
            }

            return "-";
        }

        //----------------------------------------------------------------------
        //-- private member functions ------------------------------------------
        private string LogContext(string a_func)
            { return string.Format( m_LogContextFmt, a_func); }


        //----------------------------------------------------------------------
        //-- public member functions -------------------------------------------
        private static StringCollection m_rights = null;
        /// <summary>
        /// Guards the one-time build of the shared m_rights list.
        /// </summary>
        static readonly object m_rightsLock = new object();

        /// <summary>
        /// Double-checked lazy creation: the lock is taken only while m_rights is still null. Every
        /// caller gets the same collection, so a change made by one caller is seen by all later
        /// ones.
        /// </summary>
        public static StringCollection GetAllRightsConst()
        {
            if ( m_rights == null)
            {
                lock ( m_rightsLock)
                {
                    if ( m_rights == null)
                        m_rights = GetAllRights();
                }
            }
            return m_rights;
        }

        /// <summary>
        /// Builds a new list on each call. The order of the 20 entries fixes the character
        /// positions used by GetHashCodeRights.
        /// </summary>
        public static StringCollection GetAllRights()
        {
            StringCollection _rights = new StringCollection();
            _rights.Add( "VirtualLine.Monitor");
            _rights.Add( "VirtualLine.Owner");
            _rights.Add( "VirtualLine.DialExternal");
            _rights.Add( "VirtualLine.DialInternal");
            _rights.Add( "VirtualLine.Pickup");
            _rights.Add( "VirtualLine.Drop");
            _rights.Add( "VirtualLine.RedirectExternal");
            _rights.Add( "VirtualLine.RedirectInternal");
            _rights.Add( "VirtualLine.Transfer");
            _rights.Add( "VirtualLine.TeamPickup");
            _rights.Add( "VirtualLine.MonitorLineState");
            _rights.Add( "VirtualLine.MonitorCallState");
            _rights.Add( "VirtualLine.MonitorNumbers");
            _rights.Add( "VirtualLine.MonitorNumbersWhileSignalling");
            _rights.Add( "VirtualLine.MonitorNumbersAfterTeamPickup");
            _rights.Add( "VirtualLine.MonitorPartnerCalls");
            _rights.Add( "VirtualLine.MonitorForwardingState");
            _rights.Add( "VirtualLine.MonitorForwardingNumbers");
            _rights.Add( "VirtualLine.SetForwardingExternal");
            _rights.Add( "VirtualLine.SetForwardingInternal");
            return _rights;
        }

        /// <summary>
        /// Encodes two rights sets as one character per known right, at that right's index in
        /// GetAllRightsConst. Names not in the known list are ignored. Example: rights1 {Monitor,
        /// Pickup}, allowed1 {Pickup}, both second arguments null gives "0###X" followed by fifteen
        /// '#'. Monitor (index 0) becomes '0', Pickup (index 4) becomes '0', and then allowed1
        /// turns index 4 into 'X'.
        /// </summary>
        public static string GetHashCodeRights
        (
            StringCollection    a_rights1, 
            StringCollection    a_rightsAllowed1, 
            StringCollection    a_rights2,
            StringCollection    a_rightsAllowed2
        )
        {
            try
            {
                StringCollection _allRights = GetAllRightsConst();

                // The argument is only a capacity; the builder stays empty until the Append calls
                // give it its full length.
                System.Text.StringBuilder sb = new System.Text.StringBuilder(_allRights.Count);

                if ( a_rights1 != null)
                {
                    // '#' marks every known right that rights1 does not name.
                    sb.Append( new string('#', _allRights.Count));

                    foreach ( string right in a_rights1)
                    {
                        int pos = _allRights.IndexOf( right);
                        if ( pos >= 0)
                        {
                            // With no allowed list a named right counts as granted ('X');
                            // otherwise it starts as '0' until allowed1 grants it.
                            if ( a_rightsAllowed1 == null)
                                sb[pos] = 'X';
                            else
                                sb[pos] = '0';                           
                        }
                    }
                }
                else
                {
                    // A null rights1 stands for every known right, so the whole string starts as
                    // 'X' or '0'.
                    if ( a_rightsAllowed1 == null)
                        sb.Append( new string('X', _allRights.Count));
                    else
                        sb.Append( new string('0', _allRights.Count));
                }

                // Allowed entries always win over the '0' set above.
                if ( a_rightsAllowed1 != null)
                {
                    foreach ( string right in a_rightsAllowed1)
                    {
                        int pos = _allRights.IndexOf( right);
                        if ( pos >= 0)
                            sb[pos] = 'X';                           
                    }
                }

                // The second set is written over the first. When rights2 is null, positions not
                // named by allowed2 keep the first set's characters.
                if ( a_rights2 != null)
                {
                    foreach ( string right in a_rights2)
                    {
                        int pos = _allRights.IndexOf( right);
                        if ( pos >= 0)
                        {
                            if ( a_rightsAllowed2 == null)
                                sb[pos] = '+';
                            else
                                sb[pos] = '-';                           
                        }
                    }
                }

                // Rights allowed by the second set always end as '+', whatever was written before.
                if ( a_rightsAllowed2 != null)
                {
                    foreach ( string right in a_rightsAllowed2)
                    {
                        int pos = _allRights.IndexOf( right);
                        if ( pos >= 0)
                            sb[pos] = '+';                           
                    }
                }

                return sb.ToString();
            }
            catch {}

            // Any exception while building the string yields the fixed text "error" instead of a
            // partial code.
            return "error";
        }

        
        //----------------------------------------------------------------------
        protected override void InitRights( IATSecuredObject a_securedObject, ref StringCollection a_rights)
        {
            // Every secured object is given the full list of rights.
            a_rights = GetAllRights();
        }

        protected override ATAuthorisationSnapshot CreateAuthorisationSnapshot( StringCollection a_rights)
        {
            // Snapshots are always SecurityGroup objects, which is what lets Lookup cast them.
            return new SecurityGroup( m_vline, a_rights);
        }

        protected override void OnAuthorisationChanged( ATGuidCollection a_changedUser, ArrayList a_changedSnapShot)
        {
            // The change is handled later on the job queue, with the changed snapshots as the job
            // and the line as its data.
            Job _job = new Job_SecurityGroupChanged( a_changedSnapShot);
            _job.Data    = m_vline;

            JobQueue.Instance.AddJob( _job);
        }

        //----------------------------------------------------------------------
        public SecurityGroup  Lookup( VirtualLineConnection a_VLC)
        {
            SecurityGroup grp = null;
            if ( a_VLC.Client.IsRemoteClient)
            {
                // The snapshot is keyed by the client's user guid; it is null when that user was
                // never added, and grp then stays null.
                ATAuthorisationSnapshot snapShot = base.GetSnapshot(a_VLC.Client.ClientIdentity.UserGuid);
                if ( snapShot != null)
                {
                    grp = (SecurityGroup)snapShot;
                    if ( grp == null)
                        Log.Security.LOG_INFO( ATLogEventType.Warning, 
                            LogContext( @"Lookup"), 
                            "client({0}): user='{1}' has invalid snapshot-object",
                            a_VLC.Client.DebugObjectName,
                            a_VLC.Client.ClientIdentity.UserGuid);
                }
            }
            else
            {
                // Local clients share the system group, which is null until a local connection has
                // been added.
                grp = m_grpSystem;
            }

            return grp;
        }


        //----------------------------------------------------------------------
        public void  Job_SecurityGroupAddVLC( VirtualLineConnection a_VLC, bool a_disableQueue = false)
        {
            // Must run on the job thread unless the caller explicitly disables that check;
            // otherwise it logs and throws.
            if ( (! a_disableQueue) && (! JobQueue.Instance.IsJobThread()))
            {
                Log.Module.Fail( LogContext( @"Job_SecurityGroupAddVLC"), 
                    "invalid function call");
                throw new ATTSrvException();
            }

            if ( a_VLC.Client.IsRemoteClient)
            {
                ATClientIdentity identity = a_VLC.Client.ClientIdentity;
                Log.Security.LOG_DEBUG( ATLogEventType.Event, 
                    LogContext( @"Job_SecurityGroupAddVLC"), 
                    "adding client({0}): user='{1}'",
                    a_VLC.Client.DebugObjectName,
                    identity.UserGuid);

                // Adds the user to the base lookup, which builds that user's snapshot through
                // CreateAuthorisationSnapshot.
                base.AddUser( identity.UserGuid);


                //-- DEBUG -----------------------
                if ( ConfigServices.DebugMode > 0)
                {
                    if ( m_debugUserAdd == null)
                        m_debugUserAdd = new ATMapGuidToObject();
                    if ( m_debugUserRemove == null)
                        m_debugUserRemove = new ATMapGuidToObject();

                    // The trailing comma is the field separator that CollectDebugObjectInfo splits
                    // on.
                    m_debugUserAdd[identity.UserGuid] = DateTime.Now.ToString(@"T") + @",";
                    // If the recorded remove time equals this add time (both fall in the same
                    // second of "T" text), the remove entry is dropped and only the add remains.
                    if ( m_debugUserRemove.Contains( identity.UserGuid) 
                            && object.Equals( m_debugUserRemove[identity.UserGuid], m_debugUserAdd[identity.UserGuid])) 
                    {
                        m_debugUserRemove.Remove( identity.UserGuid);
                    }
                }
            }
            //-- creating m_grpSystem if not exists --------------------------------------------
            else if ( m_grpSystem == null)
            {
                // Only the first local add builds the group; later local adds change nothing while
                // it exists.
                Log.Security.LOG_DEBUG( LogContext( @"Job_SecurityGroupAddVLC"), 
                    "adding system");

                m_grpSystem = new SecurityGroup( m_vline, null);
            }                
        }

        /// <summary>
        /// Queues the removal as a job carrying this lookup as its data, and returns whether the
        /// queue accepted it.
        /// </summary>
        private bool DoJobSecurityGroupRemoveVLC( VirtualLineConnection a_VLC)
        {
            Job job = new Job_SecurityGroupRemoveVLC( a_VLC);
            job.Data = this;

            return JobQueue.Instance.AddJob( job);
        }

        /// <summary>
        /// A null connection is ignored. Off the job thread, the call only reposts itself to the
        /// queue and returns, and a failed post is logged.
        /// </summary>
        public void  Job_SecurityGroupRemoveVLC( VirtualLineConnection a_VLC)
        {
            if ( a_VLC == null)
                return;

            if ( ! JobQueue.Instance.IsJobThread())
            {
                if ( ! DoJobSecurityGroupRemoveVLC( a_VLC))
                {
                    Log.Module.Fail( LogContext( @"Job_SecurityGroupRemoveVLC"),
                        "failed");
                }
                return;
            }

            ArrayList checkEmtpyRoom;
            if ( a_VLC.Client.IsRemoteClient)
            {
                // Remote clients are matched by their identity and local clients by a query with a
                // null identity, so each kind counts only its own peers.
                checkEmtpyRoom = m_vline.QueryVLCs( a_VLC.Client.ClientIdentity, true, false);
            }
            else
            {
                checkEmtpyRoom = m_vline.QueryVLCs( null, false, true);
            }

            // The departing connection may still be listed; taking it out leaves only the other
            // connections of the same kind.
            checkEmtpyRoom.Remove( a_VLC);

            //-- step2: check for emty Security room and remove if possible
            if ( checkEmtpyRoom.Count == 0)
            {
                if ( a_VLC.Client.IsRemoteClient)
                {
                    ATClientIdentity    identity = a_VLC.Client.ClientIdentity;
                
                    Log.Security.LOG_DEBUG( ATLogEventType.Event, 
                        LogContext( @"Job_SecurityGroupRemoveVLC"), 
                        "removing client({0}): user='{1}'",
                        a_VLC.Client.DebugObjectName,
                        identity.UserGuid);

                    try 
                    {
                        // Exceptions from RemoveUser and the debug bookkeeping are logged here
                        // rather than rethrown, so the job itself does not fail.
                        base.RemoveUser( identity.UserGuid);

                        //-- DEBUG -----------------------
                        if ( ConfigServices.DebugMode > 0)
                        {
                            if ( m_debugUserAdd == null)
                                m_debugUserAdd = new ATMapGuidToObject();
                            if ( m_debugUserRemove == null)
                                m_debugUserRemove = new ATMapGuidToObject();

                            // Mirrors the add path: an add entry with the same time text as this
                            // removal is dropped, and only the removal remains.
                            m_debugUserRemove[identity.UserGuid] = DateTime.Now.ToString(@"T") + @",";

                            if ( m_debugUserAdd.Contains( identity.UserGuid) 
                                 && object.Equals( m_debugUserRemove[identity.UserGuid], m_debugUserAdd[identity.UserGuid])) 
                           {
                               m_debugUserAdd.Remove( identity.UserGuid);
                           }
                        }
                    }
                    catch( Exception exc)
                    { 
                        Log.Security.LOG_ERROR(
                            LogContext( "Job_SecurityGroupRemoveVLC.RemoveUser"), exc);
                    }
                }
                else
                {
                    Log.Security.LOG_DEBUG( LogContext( @"Job_SecurityGroupRemoveVLC"), 
                        "removing system");

                    // Clearing the system group makes the next local add build a new one.
                    m_grpSystem = null;
                }
            }
        }

        /// <summary>
        /// Returns the base snapshots with the system group appended when one exists.
        /// </summary>
        public ArrayList GetAuthorisationSnapshots()
        {
            ArrayList snapShots = base.GetAuthorisationSnapshots();
            if ( m_grpSystem != null)
                snapShots.Add( m_grpSystem);
            
            return snapShots;
        }


        //-- IDebugObject ------------------------------------------------------------
        public long   DebugObjectID     { get { return m_debugObjectID; } } 
        public string DebugObjectSource { get { return "SecurityGroupLookup"; } } 
        public string DebugObjectName   { get { return m_debugObjectName; } }
        public string DebugObjectInfo   
        {
            get
            {
                try
                {
                    ArrayList   info  = new ArrayList();

                    // Users currently known to the base lookup, used to label each history entry
                    // active or inactive.
                    ArrayList usr0 = new  ArrayList( this.GetUserList());
                    CollectDebugObjectInfo( m_debugUserAdd, "add", usr0, info);
                    CollectDebugObjectInfo( m_debugUserRemove, "remove", usr0, info);
                    // Entries begin with their time text, so sorting orders them by that text.
                    info.Sort();

                    string s = @"UserHistory:" + Environment.NewLine;
                    foreach ( string l in info)
                    {
                        s += Environment.NewLine + l;
                    }
                    return s;
                }
                catch( Exception exc)
                {
                    // Any failure is shown as the exception text instead of being thrown.
                    return exc.ToString();
                }
            }
        }

        /// <summary>
        /// Turns each map entry into "time:guid,action" text. The value is split once at the first
        /// comma. If the part after the comma does not parse as true, "-0," and active or inactive
        /// are added. Values written in this class end in a bare comma, so "12:30:05," becomes
        /// "12:30:05:&lt;guid&gt;,add-0,active" when the user is still listed.
        /// </summary>
        private void CollectDebugObjectInfo( CALBEREL.Atlas.ATMapGuidToObject a_data, string a_action, ArrayList a_usr0, ArrayList a_out)
        {
            if ( a_data == null)
                return;

            char[] delim = new[] {','};

            // Entries are read from a clone of the map returned by Clone, not from the map itself.
            IDictionaryEnumerator enu = a_data.Clone().GetMapEnumerator();
            while ( enu.MoveNext())
            {
                string[] arr = ((string)enu.Value).Split( delim, 2);

                ATGuid usr = (ATGuid)enu.Key;
                string info = string.Format( @"{0}:{1},{2}", arr[0], usr, a_action);

                bool self;
                if ( ! ( bool.TryParse( arr[1], out self) && self))
                {
                    info += @"-0,";
                    if ( a_usr0.Contains( usr))
                        info += @"active";
                    else
                        info += @"inactive";
                }

                a_out.Add( info);
            }
        }

        /// <summary>
        /// Validity follows the owning line.
        /// </summary>
        public bool DebugObjectValid
        {
            get { return m_vline.DebugObjectValid; }
        }
        
        public ATGuid AdminObjectGuid
        {
            // An empty guid is returned here.
            get { return ATGuid.EmptyGuid(); }
        }

        public IDebugObject[] GetDebugObjectChilds( bool a_srv2clt)
        {
            // No child debug objects are reported.
            return null;
        }

        /// <summary>
        /// Reads back 1 or 0; any value above zero turns tracing on.
        /// </summary>
        public byte DebugTrace
        {
            get
            { 
                return ( byte) ( m_debugTrace ? 1 : 0);
            }
            set
            {
                m_debugTrace = value > 0;
            }
        }
    }
}
