// Stand-in for the FreeSWITCH event-socket screen-sharing client (FreeSwitch.EventSocket.ScreenSharing): sessions and members kept as the FreeSWITCH module does, answered by events.
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSwitch.EventSocket.Public.Common;
using System.Threading.Tasks;

namespace FreeSwitch.EventSocket.ScreenSharing
{
    public enum MemberType
    {
        Viewer,
        Presenter
    }

    public class Member
    {
        public Member(string a_xmpp, Dictionary<Guid, MemberType> a_connections)
        {
            XMPP = a_xmpp;
            Connections = a_connections ?? new Dictionary<Guid, MemberType>();
        }

        public string XMPP { get; }
        public Dictionary<Guid, MemberType> Connections { get; }
    }

    public class SessionEventArgs : EventArgs
    {
        public SessionEventArgs(string a_id, string a_info)
        {
            ID = a_id;
            Info = a_info;
        }

        public string ID { get; }
        public string Info { get; }
    }

    public class SessionCreatedEventArgs : SessionEventArgs
    {
        public SessionCreatedEventArgs(string a_id, string a_info) : base(a_id, a_info) { }
    }

    public class SessionStartedEventArgs : SessionEventArgs
    {
        public SessionStartedEventArgs(string a_id, string a_info) : base(a_id, a_info) { }
    }

    public class SessionClosedEventArgs : SessionEventArgs
    {
        public SessionClosedEventArgs(string a_id, string a_info) : base(a_id, a_info) { }
    }

    public class SessionPresenterChangedEventArgs : SessionEventArgs
    {
        public SessionPresenterChangedEventArgs(string a_id, (string, Guid) a_oldPresenter, (string, Guid) a_newPresenter, string a_info) : base(a_id, a_info)
        {
            OldPresenter = a_oldPresenter;
            NewPresenter = a_newPresenter;
        }

        public (string, Guid) OldPresenter { get; }
        public (string, Guid) NewPresenter { get; }
    }

    public abstract class MembersEventArgs : SessionEventArgs
    {
        protected MembersEventArgs(string a_id, List<Member> a_members, string a_info) : base(a_id, a_info)
        {
            Members = a_members ?? new List<Member>();
        }

        public List<Member> Members { get; }
    }

    public class MembersAddedEventArgs : MembersEventArgs
    {
        public MembersAddedEventArgs(string a_id, List<Member> a_members, string a_info) : base(a_id, a_members, a_info) { }
    }

    public class MembersUpdatedEventArgs : MembersEventArgs
    {
        public MembersUpdatedEventArgs(string a_id, List<Member> a_members, string a_info) : base(a_id, a_members, a_info) { }
    }

    public class MembersRemovedEventArgs : MembersEventArgs
    {
        public MembersRemovedEventArgs(string a_id, List<Member> a_members, string a_info) : base(a_id, a_members, a_info) { }
    }

    public abstract class MemberConnectionEventArgs : SessionEventArgs
    {
        protected MemberConnectionEventArgs(string a_id, string a_xmpp, Guid a_connectionId, string a_info) : base(a_id, a_info)
        {
            XMPP = a_xmpp;
            ConnectionID = a_connectionId;
        }

        public string XMPP { get; }
        public Guid ConnectionID { get; }
    }

    public class MemberConnectionCreatedEventArgs : MemberConnectionEventArgs
    {
        public MemberConnectionCreatedEventArgs(string a_id, string a_xmpp, Guid a_connectionId, string a_info) : base(a_id, a_xmpp, a_connectionId, a_info) { }
    }

    public class MemberConnectionClosedEventArgs : MemberConnectionEventArgs
    {
        public MemberConnectionClosedEventArgs(string a_id, string a_xmpp, Guid a_connectionId, string a_info) : base(a_id, a_xmpp, a_connectionId, a_info) { }
    }

    public interface IScreenSharing
    {
        event EventHandler<SessionEventArgs> OnSessionEvent;
        Task CreateSessionAsync(string a_id, List<Member> a_members, string a_diagnostic);
        Task CloseSessionAsync(string a_id);
        Task ChangePresenterAsync(string a_id, string a_xmpp, Guid a_connectionId);
        Task AddOrUpdateMembersAsync(string a_id, List<Member> a_members);
        Task RemoveMembersAsync(string a_id, List<string> a_xmpps);
    }

    public static class ScreenSharingFactory
    {
        public static readonly ScreenSharingServer Server = new ScreenSharingServer();

        public static IScreenSharing Instance => Server;
    }

    // the screen-sharing module of FreeSWITCH: a session's members, its presenter, and the connected legs
    public class ScreenSharingServer : IScreenSharing
    {
        private class Session
        {
            public readonly Dictionary<string, Member> Members = new Dictionary<string, Member>();
            public readonly HashSet<Guid> Connected = new HashSet<Guid>();
            public bool Started;
        }

        private readonly Dictionary<string, Session> m_sessions = new Dictionary<string, Session>();
        private readonly FsEventQueue m_events = new FsEventQueue();

        public event EventHandler<SessionEventArgs> OnSessionEvent;

        public int SessionCount
        {
            get { lock (m_sessions) { return m_sessions.Count; } }
        }

        public Task CreateSessionAsync(string a_id, List<Member> a_members, string a_diagnostic)
        {
            lock (m_sessions)
            {
                if (m_sessions.ContainsKey(a_id))
                {
                    throw new InvalidOperationException($"session {a_id} exists already");
                }
                var s = new Session();
                foreach (Member m in a_members ?? new List<Member>())
                {
                    s.Members[m.XMPP] = m;
                }
                m_sessions[a_id] = s;
            }
            Raise(new SessionCreatedEventArgs(a_id, a_diagnostic));
            return Task.CompletedTask;
        }

        public Task CloseSessionAsync(string a_id)
        {
            lock (m_sessions)
            {
                if (!m_sessions.Remove(a_id))
                {
                    throw new InvalidOperationException($"session {a_id} not found");
                }
            }
            Raise(new SessionClosedEventArgs(a_id, null));
            return Task.CompletedTask;
        }

        public Task ChangePresenterAsync(string a_id, string a_xmpp, Guid a_connectionId)
        {
            (string, Guid) oldPresenter, newPresenter = (a_xmpp, a_connectionId);
            lock (m_sessions)
            {
                Session s = Get(a_id);
                if (!s.Members.TryGetValue(a_xmpp, out Member member) || !member.Connections.ContainsKey(a_connectionId))
                {
                    throw new ArgumentOutOfRangeException(nameof(a_xmpp), $"member connection {a_xmpp}/{a_connectionId} not found");
                }
                oldPresenter = FindPresenter(s) ?? newPresenter;
                foreach (Member m in s.Members.Values)
                {
                    foreach (Guid c in m.Connections.Keys.ToList())
                    {
                        m.Connections[c] = m == member && c == a_connectionId ? MemberType.Presenter : MemberType.Viewer;
                    }
                }
            }
            Raise(new SessionPresenterChangedEventArgs(a_id, oldPresenter, newPresenter, null));
            return Task.CompletedTask;
        }

        public Task AddOrUpdateMembersAsync(string a_id, List<Member> a_members)
        {
            var added = new List<Member>();
            var updated = new List<Member>();
            lock (m_sessions)
            {
                Session s = Get(a_id);
                foreach (Member m in a_members)
                {
                    (s.Members.ContainsKey(m.XMPP) ? updated : added).Add(m);
                    s.Members[m.XMPP] = m;
                }
            }
            if (added.Count > 0)
            {
                Raise(new MembersAddedEventArgs(a_id, added, null));
            }
            if (updated.Count > 0)
            {
                Raise(new MembersUpdatedEventArgs(a_id, updated, null));
            }
            return Task.CompletedTask;
        }

        public Task RemoveMembersAsync(string a_id, List<string> a_xmpps)
        {
            lock (m_sessions)
            {
                Session s = Get(a_id);
                foreach (string x in a_xmpps)
                {
                    s.Members.Remove(x);
                }
            }
            return Task.CompletedTask;
        }

        // a media leg of a member joined (a WebRTC session whose target is the session key) or left
        public void SetConnection(string a_id, Guid a_connectionId, bool a_connected)
        {
            var events = new List<SessionEventArgs>();
            lock (m_sessions)
            {
                if (a_id == null || !m_sessions.TryGetValue(a_id, out Session s))
                {
                    return;
                }
                Member m = s.Members.Values.FirstOrDefault(x => x.Connections.ContainsKey(a_connectionId));
                if (m == null || !(a_connected ? s.Connected.Add(a_connectionId) : s.Connected.Remove(a_connectionId)))
                {
                    return;
                }
                if (a_connected)
                {
                    events.Add(new MemberConnectionCreatedEventArgs(a_id, m.XMPP, a_connectionId, null));
                }
                else
                {
                    events.Add(new MemberConnectionClosedEventArgs(a_id, m.XMPP, a_connectionId, null));
                }
                if (a_connected && !s.Started && m.Connections[a_connectionId] == MemberType.Presenter)
                {
                    s.Started = true;
                    events.Add(new SessionStartedEventArgs(a_id, null));
                }
            }
            events.ForEach(Raise);
        }

        private Session Get(string a_id)
        {
            if (!m_sessions.TryGetValue(a_id, out Session s))
            {
                throw new InvalidOperationException($"session {a_id} not found");
            }
            return s;
        }

        private static (string, Guid)? FindPresenter(Session a_session)
        {
            foreach (Member m in a_session.Members.Values)
            {
                foreach (var c in m.Connections)
                {
                    if (c.Value == MemberType.Presenter)
                    {
                        return (m.XMPP, c.Key);
                    }
                }
            }
            return null;
        }

        // events come from the event socket, i.e. after the command returned, in order
        private void Raise(SessionEventArgs a_event)
        {
            m_events.Post(() => OnSessionEvent?.Invoke(this, a_event));
        }
    }
}
