// Stand-in for the FreeSWITCH event-socket client's common part (FreeSwitch.EventSocket.Public.Common, FreeSwitch.Native): connection state to the XCC FreeSWITCH, event ids.
using System;
using System.Threading.Tasks;

namespace FreeSwitch.EventSocket.Public.Common
{
    public enum SimpleConnectionState
    {
        Disconnected,
        Connecting,
        Established,
        Online = Established
    }

    public class SimpleConnectionStateEventArgs : EventArgs
    {
        public SimpleConnectionStateEventArgs(SimpleConnectionState a_state, string a_message)
        {
            SimpleState = a_state;
            Message = a_message;
        }

        public SimpleConnectionState SimpleState { get; }
        public string Message { get; }
    }

    public interface IConnectionMonitor
    {
        event EventHandler<SimpleConnectionStateEventArgs> OnSimpleConnectionStateChanged;
        SimpleConnectionState SimpleConnectionState { get; }
    }

    public static class ConnectionMonitorFactory
    {
        public static readonly ConnectionMonitor Monitor = new ConnectionMonitor();

        public static IConnectionMonitor Instance => Monitor;
    }

    // the event-socket connection to FreeSWITCH; established unless the host/tests set it otherwise
    public class ConnectionMonitor : IConnectionMonitor
    {
        private readonly FsEventQueue m_events = new FsEventQueue();

        public event EventHandler<SimpleConnectionStateEventArgs> OnSimpleConnectionStateChanged;

        public SimpleConnectionState SimpleConnectionState { get; private set; } = SimpleConnectionState.Established;

        public void SetState(SimpleConnectionState a_state, string a_message)
        {
            SimpleConnectionState = a_state;
            var e = new SimpleConnectionStateEventArgs(a_state, a_message);
            m_events.Post(() => OnSimpleConnectionStateChanged?.Invoke(this, e));
        }
    }

    // runs the posted actions one after the other, off the caller's thread (as events arrive from the event socket)
    public sealed class FsEventQueue
    {
        private Task m_last = Task.CompletedTask;

        public void Post(Action a_action)
        {
            lock (this)
            {
                m_last = m_last.ContinueWith(_ =>
                {
                    try
                    {
                        a_action();
                    }
                    catch
                    {
                    }
                }, TaskScheduler.Default);
            }
        }
    }
}

namespace FreeSwitch.Native
{
    // FreeSWITCH event ids (switch_event_types_t)
    public enum FSEVT
    {
        CUSTOM = 0
    }
}
