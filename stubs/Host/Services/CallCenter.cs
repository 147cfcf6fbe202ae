// Stand-in for the Atlas call-centre info service (CALBEREL.Atlas.CallCenter.Info): agent/queue events to connected callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas.Connection;

namespace CALBEREL.Atlas.CallCenter
{
    [Flags]
    public enum ATCallCenterEventChangedFlag
    {
        None = 0,
        State = 1,
        Agents = 2,
        Queue = 4
    }
}

namespace CALBEREL.Atlas.CallCenter.Info
{
    using CALBEREL.Atlas.CallCenter;

    // reason of a call's call-centre data
    public enum Reason
    {
        CallCenterQueue = 1
    }

    public enum ATCallCenterQueueEndCause
    {
        None,
        Answered,
        CallerHangup,
        Timeout,
        AgentForceBrakedOut,
        AgentForceBrakedOutUrgentCallAlert
    }

    public class ATCallCenterInfoEventArgs : EventArgs
    {
        public DateTime Time { get; set; } = DateTime.Now;
    }

    public class ATCallCenterAgentInfoEventArgs : ATCallCenterInfoEventArgs
    {
        public ATGuid ID { get; set; }
    }

    // an agent was offered a queue call: ID is the agent user
    public class ATCallCenterAgentOriginateInfoEventArgs : ATCallCenterAgentInfoEventArgs
    {
        public ATGuid ContainerID { get; set; }
        public ATGuid QueueID { get; set; }
        public string QueueName { get; set; }
        public ATGuid CallID { get; set; }
        public string CallerNumber { get; set; }
        public string CalledQueueNumber { get; set; }

        public override string ToString() { return $"AgentOriginate(agent={ID}, queue={QueueName}, call={CallID})"; }
    }

    public class ATCallCenterQueueInfoEventArgs : ATCallCenterInfoEventArgs
    {
        public ATGuid QueueID { get; set; }
    }

    public class ATCallCenterQueueCallInfoEventArgs : ATCallCenterQueueInfoEventArgs
    {
        public ATGuid CallID { get; set; }
        public ATCallCenterEventChangedFlag EventChangedFlags { get; set; }
        public List<ATGuid> QueueAgents { get; set; } = new List<ATGuid>();
    }

    public class ATCallCenterConfigChangedInfoEventArgs : ATCallCenterInfoEventArgs
    {
    }

    public interface ICCInfoCallbackContract
    {
        void OnAgentInfo(ATCallCenterAgentInfoEventArgs a_evtArgs);
        void OnQueueInfo(ATCallCenterQueueInfoEventArgs a_evtArgs);
        void OnQueueCallInfo(ATCallCenterQueueCallInfoEventArgs a_evtArgs);
        void OnConfigChangedInfo(ATCallCenterConfigChangedInfoEventArgs a_evtArgs);
    }

    public interface ICCInfoContract
    {
        void Connect();
        void ForceAgentBreakOut(ATGuid a_agent, ATGuid a_containerId, ATGuid a_queueId, ATGuid a_callId, string a_redirectionNumber, ATCallCenterQueueEndCause a_reason);
    }

    // The call-centre module stand-in: one object per connection, made (by ATContractWrapper<ICCInfoContract, ICCInfoCallbackContract>
    // from the host's RegisterType<ICCInfoContract, CCInfoService>) with its callback. Connect() joins the callback to the agent and
    // queue events the call-centre service raises (Raise*: the simulation inputs); a forced break-out ends the agent's part in the queue call.
    public class CCInfoService : ICCInfoContract
    {
        private static readonly List<ICCInfoCallbackContract> s_connected = new List<ICCInfoCallbackContract>();
        private readonly ICCInfoCallbackContract m_callback;

        public CCInfoService(ATCallbackContractWrapper<ICCInfoCallbackContract> a_callback)
        {
            m_callback = a_callback?.Interface;
        }

        public void Connect()
        {
            lock (s_connected)
                if (m_callback != null && !s_connected.Contains(m_callback))
                    s_connected.Add(m_callback);
        }

        public void ForceAgentBreakOut(ATGuid a_agent, ATGuid a_containerId, ATGuid a_queueId, ATGuid a_callId, string a_redirectionNumber, ATCallCenterQueueEndCause a_reason)
        {
            var args = new ATCallCenterQueueCallInfoEventArgs { QueueID = a_queueId, CallID = a_callId, EventChangedFlags = ATCallCenterEventChangedFlag.Agents };
            args.QueueAgents.Add(a_agent);
            RaiseQueueCallInfo(args);
        }

        private static void Raise(Action<ICCInfoCallbackContract> a_action)
        {
            ICCInfoCallbackContract[] list;
            lock (s_connected)
                list = s_connected.ToArray();
            foreach (var cb in list)
                a_action(cb);
        }

        public static void Reset()
        {
            lock (s_connected)
                s_connected.Clear();
        }

        public static void RaiseAgentInfo(ATCallCenterAgentInfoEventArgs a_args) { Raise(cb => cb.OnAgentInfo(a_args)); }
        public static void RaiseQueueCallInfo(ATCallCenterQueueCallInfoEventArgs a_args) { Raise(cb => cb.OnQueueCallInfo(a_args)); }
    }
}
