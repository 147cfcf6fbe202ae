// Stand-in for the Atlas host's connections (CALBEREL.Atlas.Connection): builds a contract object per client connection
// from the object factory's Unity container (ctor(IATConnectionClientControl[, ATCallbackContractWrapper<TCallback>]),
// injected properties, OnInit/AddClient on connect, RemoveClient/OnDispose on release).
using System;
using System.Collections.Generic;
using CALBEREL.Atlas.Security;
using Unity;
using Unity.Resolution;

namespace CALBEREL.Atlas.Connection
{
    public enum ATConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }

    public enum ATClientDisconnectReason
    {
        Normal,
        ConnectionLost,
        ServerShutdown
    }

    public interface IATConnectionClientControl
    {
        bool IsRemoteClient { get; }
        ATClientIdentity User { get; }
        string ComputerName { get; }
    }

    public interface IATConnectionServerControlEvents
    {
        bool OnInit(IATConnectionClientControl a_client);
        void OnDispose(IATConnectionClientControl a_client, ATClientDisconnectReason a_reason);
    }

    // A shared service object told of each client connecting with its callback.
    public interface IATConnectionServerControl<TCallback>
    {
        void AddClient(IATConnectionClientControl a_client, ATCallbackContractWrapper<TCallback> a_callback);
        void RemoveClient(IATConnectionClientControl a_client, ATCallbackContractWrapper<TCallback> a_callback);
    }

    // One client of an in-process connection.
    public class ATConnectionClientControl : IATConnectionClientControl
    {
        public ATConnectionClientControl(ATGuid a_userGuid, string a_computerName = null, bool a_isRemoteClient = false)
        {
            User = new ATClientIdentity(a_userGuid, null, null);
            ComputerName = a_computerName ?? Environment.MachineName;
            IsRemoteClient = a_isRemoteClient;
        }

        public bool IsRemoteClient { get; }
        public ATClientIdentity User { get; }
        public string ComputerName { get; }
    }

    public class ATCallbackContractWrapper<T>
    {
        public ATCallbackContractWrapper(T a_callback)
        {
            Interface = a_callback;
        }

        public T Interface { get; }
    }

    public class ATContractWrapper<T> : IDisposable where T : class
    {
        public T Interface { get; private set; }

        // The connection's client; a local system client unless one is given.
        public IATConnectionClientControl Client { get; private set; }

        public bool IsConnected
        {
            get { return Interface != null; }
        }

        public static ATContractWrapper<T> Create(object a_serverObjects, IATConnectionClientControl a_client = null)
        {
            ATContractWrapper<T> wrapper = new ATContractWrapper<T>();
            wrapper.Connect(a_serverObjects, a_client, null);
            return wrapper;
        }

        protected void Connect(object a_serverObjects, IATConnectionClientControl a_client, object a_callback)
        {
            Client = a_client ?? new ATConnectionClientControl(ATServices.UserXSSystemGuid);
            List<ResolverOverride> overrides = new List<ResolverOverride> { new DependencyOverride(typeof(IATConnectionClientControl), Client) };
            if (a_callback != null)
                overrides.Add(new DependencyOverride(a_callback.GetType(), a_callback));
            T obj = ((IUnityContainer)a_serverObjects).Resolve<T>(overrides.ToArray());
            IATConnectionServerControlEvents events = obj as IATConnectionServerControlEvents;
            if (events != null && !events.OnInit(Client))
                throw new ATException("connection to " + typeof(T).Name + " refused");
            Interface = obj;
        }

        public virtual void Dispose()
        {
            T obj = Interface;
            Interface = null;
            (obj as IATConnectionServerControlEvents)?.OnDispose(Client, ATClientDisconnectReason.Normal);
        }
    }

    public class ATContractWrapper<T, TCallback> : ATContractWrapper<T> where T : class
    {
        private ATCallbackContractWrapper<TCallback> m_callback;

        public static ATContractWrapper<T, TCallback> Create(object a_serverObjects, TCallback a_callback, IATConnectionClientControl a_client = null)
        {
            ATContractWrapper<T, TCallback> wrapper = new ATContractWrapper<T, TCallback>();
            wrapper.m_callback = new ATCallbackContractWrapper<TCallback>(a_callback);
            wrapper.Connect(a_serverObjects, a_client, wrapper.m_callback);
            (wrapper.Interface as IATConnectionServerControl<TCallback>)?.AddClient(wrapper.Client, wrapper.m_callback);
            return wrapper;
        }

        public override void Dispose()
        {
            (Interface as IATConnectionServerControl<TCallback>)?.RemoveClient(Client, m_callback);
            base.Dispose();
        }
    }
}
