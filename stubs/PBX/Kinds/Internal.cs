// Stand-in for the FreeSWITCH internal PBX session manager (CALBEREL.Atlas.Telephony.PBX.Internal): WebRTC legs answered like FreeSWITCH does.
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CALBEREL.Atlas.Telephony.PBX.Internal
{
    public enum ServiceState
    {
        Stopped,
        Starting,
        STARTED,
        Running = STARTED,
        Stopping
    }

    public enum SessionType
    {
        Regular,
        FmcPromoted,
        FmcUpdated
    }

    public class ServiceEventArgs : EventArgs
    {
        public ServiceEventArgs(ServiceState a_state)
        {
            State = a_state;
        }

        public ServiceState State { get; }
    }

    public class SessionEventArgs : EventArgs
    {
        public SessionEventArgs(Guid a_connectionId, SessionType a_type)
        {
            ConnectionID = a_connectionId;
            Type = a_type;
        }

        public Guid ConnectionID { get; }
        public SessionType Type { get; }
        public string EventType => GetType().Name.Replace("EventArgs", "");
    }

    public class ConnectingEventArgs : SessionEventArgs
    {
        public ConnectingEventArgs(Guid a_connectionId, SessionType a_type, string a_sdp) : base(a_connectionId, a_type)
        {
            SDP = a_sdp;
        }

        public string SDP { get; }
    }

    public class UpdateEventArgs : SessionEventArgs
    {
        public UpdateEventArgs(Guid a_connectionId, SessionType a_type, long a_transactionId, string a_sdp) : base(a_connectionId, a_type)
        {
            TransactionID = a_transactionId;
            SDP = a_sdp;
        }

        public long TransactionID { get; }
        public string SDP { get; }
    }

    public class ConnectedEventArgs : SessionEventArgs
    {
        public ConnectedEventArgs(Guid a_connectionId, SessionType a_type) : base(a_connectionId, a_type) { }
    }

    public class FailedEventArgs : SessionEventArgs
    {
        public FailedEventArgs(Guid a_connectionId, SessionType a_type) : base(a_connectionId, a_type) { }
    }

    public class DisconnectedEventArgs : SessionEventArgs
    {
        public DisconnectedEventArgs(Guid a_connectionId, SessionType a_type) : base(a_connectionId, a_type) { }
    }

    public class FsInternalSessionManager
    {
        private readonly ConcurrentDictionary<Guid, (string Owner, SessionType Type, string Target)> m_sessions = new ConcurrentDictionary<Guid, (string, SessionType, string)>();
        private int m_nextPort = 16384;
        // events come from FreeSWITCH's event socket: after the command returned, in order
        private readonly FreeSwitch.EventSocket.Public.Common.FsEventQueue m_events = new FreeSwitch.EventSocket.Public.Common.FsEventQueue();

        public ServiceState State { get; private set; } = ServiceState.Stopped;

        public event EventHandler<SessionEventArgs> OnSessionStateChanged;
        public event EventHandler<ServiceEventArgs> OnServiceStateChanged;

        public int SessionCount => m_sessions.Count;

        // the host/tests may clear it: FreeSWITCH takes new legs but sends no answer (as when the target never picks up)
        public bool Answering { get; set; } = true;

        // the host/tests may set it; FsInternalPbx sets it when its driver starts and stops
        public void SetState(ServiceState a_state)
        {
            if (State == a_state)
            {
                return;
            }
            State = a_state;
            if (a_state != ServiceState.Running)
            {
                foreach (var id in m_sessions.Keys)
                {
                    _ = DeleteAsync(id);
                }
            }
            OnServiceStateChanged?.Invoke(this, new ServiceEventArgs(a_state));
        }

        public Task CreateAsync(string a_owner, string a_displayName, Guid a_connectionId, Guid a_referenceId, string a_application, SessionType a_type, string a_target, string a_sdp)
        {
            CheckRunning();
            if (!m_sessions.TryAdd(a_connectionId, (a_owner, a_type, a_target)))
            {
                throw new InvalidOperationException($"session {a_connectionId} exists already");
            }
            if (!Answering)
            {
                return Task.CompletedTask;
            }
            // FreeSWITCH answers the offer, then reports the media as connected
            m_events.Post(() =>
            {
                string answer = Answer(a_sdp);
                if (answer == null)
                {
                    m_sessions.TryRemove(a_connectionId, out _);
                    OnSessionStateChanged?.Invoke(this, new FailedEventArgs(a_connectionId, a_type));
                    return;
                }
                OnSessionStateChanged?.Invoke(this, new ConnectingEventArgs(a_connectionId, a_type, answer));
                OnSessionStateChanged?.Invoke(this, new ConnectedEventArgs(a_connectionId, a_type));
                FreeSwitch.EventSocket.ScreenSharing.ScreenSharingFactory.Server.SetConnection(a_target, a_connectionId, true);
            });
            return Task.CompletedTask;
        }

        public Task MediaUpdateAsync(Guid a_connectionId, string a_sdp, long a_transactionId)
        {
            CheckRunning();
            if (!m_sessions.TryGetValue(a_connectionId, out var s))
            {
                throw new InvalidOperationException($"session {a_connectionId} not found");
            }
            if (!(a_sdp ?? "").Contains("m="))
            {
                return Task.CompletedTask;   // trickled candidates only: FreeSWITCH takes them without an answer
            }
            m_events.Post(() =>
            {
                string answer = Answer(a_sdp);
                OnSessionStateChanged?.Invoke(this, answer == null ? new FailedEventArgs(a_connectionId, s.Type) : new UpdateEventArgs(a_connectionId, s.Type, a_transactionId, answer));
            });
            return Task.CompletedTask;
        }

        public Task DeleteAsync(Guid a_connectionId)
        {
            if (m_sessions.TryRemove(a_connectionId, out var s))
            {
                m_events.Post(() =>
                {
                    FreeSwitch.EventSocket.ScreenSharing.ScreenSharingFactory.Server.SetConnection(s.Target, a_connectionId, false);
                    OnSessionStateChanged?.Invoke(this, new DisconnectedEventArgs(a_connectionId, s.Type));
                });
            }
            return Task.CompletedTask;
        }

        private void CheckRunning()
        {
            if (State != ServiceState.Running)
            {
                throw new InvalidOperationException("FreeSWITCH internal service is not running");
            }
        }

        // answer SDP for an offer: each offered media on a local port, same codecs, mirrored direction; null when nothing is offered
        private string Answer(string a_offer)
        {
            long id = DateTime.UtcNow.Ticks;
            var sb = new StringBuilder($"v=0\r\no=FreeSWITCH {id} {id} IN IP4 127.0.0.1\r\ns=FreeSWITCH\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\n");
            bool media = false;
            foreach (string raw in (a_offer ?? "").Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.StartsWith("m="))
                {
                    string[] p = line.Split(' ');
                    if (p.Length < 3)
                    {
                        return null;
                    }
                    p[1] = Interlocked.Add(ref m_nextPort, 2).ToString();
                    line = string.Join(" ", p);
                    media = true;
                }
                else if (line == "a=setup:actpass")
                {
                    line = "a=setup:active";
                }
                else if (line == "a=sendonly" || line == "a=recvonly")
                {
                    line = line == "a=sendonly" ? "a=recvonly" : "a=sendonly";
                }
                else if (!(line.StartsWith("a=rtpmap:") || line.StartsWith("a=fmtp:") || line.StartsWith("a=mid:") || line == "a=sendrecv" || line == "a=inactive" || line == "a=rtcp-mux"))
                {
                    continue;
                }
                sb.Append(line).Append("\r\n");
            }
            return media ? sb.ToString() : null;
        }
    }
}
