// Stand-in for the Atlas host's module loader (CALBEREL.Atlas.Loader): module base class, states, loader services.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.Loader
{
    // Every generation of names; names of one state share a value (running: INITED = ready = Starting = StateRunning).
    public enum ATModuleState
    {
        StateUnknown = 0,
        STATE_NULL = StateUnknown,
        StateStopped = 1,
        STOPPED = StateStopped,
        stopped = StateStopped,
        Stopped = StateStopped,
        StateStarting = 2,
        STARTING = StateStarting,
        INITTING = StateStarting,
        starting = StateStarting,
        StateRunning = 3,
        INITED = StateRunning,
        ready = StateRunning,
        StateDisabling = 4,
        StateStopping = 5,
        STOPPING = StateStopping,
        stopping = StateStopping,
        Stopping = StateStopping,
        StateRestarting = 6,
        ERROR = 7,
        errorStop = 8,
        errorStopped = 9,
        working = 10,
        Terminating = 11
    }

    public enum ATModuleInitResult
    {
        INIT_OK,
        INIT_LATER,
        N_INIT_FAILED
    }

    public enum ATModuleStateInfoExFormat
    {
        FORMAT_PLAINTEXT,
        FORMAT_HTML
    }

    // Base of a loadable module: the host calls the public wrappers, the module overrides the *Internal members.
    public abstract class ATModuleInfo
    {
        private readonly List<Assembly> m_assemblies = new List<Assembly>();

        public abstract string ModuleId { get; }
        public abstract string ModuleName { get; }
        public virtual int SetupIdCurrent
        {
            get { return 0; }
        }

        protected abstract ATModuleState StateInternal { get; }
        protected abstract string StateInfoInternal { get; }
        protected abstract ATModuleInitResult InitInternal();
        protected abstract void StartInternal();
        protected abstract void StopInternal();
        protected abstract object GetObjectInternal(string a_objectName);

        public ATModuleState State
        {
            get { return StateInternal; }
        }

        public string StateInfo
        {
            get { return StateInfoInternal; }
        }

        public int CountStart { get; private set; }
        public DateTime TimeLastStart { get; private set; }

        // Assemblies the module declared as its own (DistributeAssemblyInfos).
        public IReadOnlyList<Assembly> Assemblies
        {
            get { return m_assemblies; }
        }

        public virtual bool IsAlive(int a_countdown)
        {
            return true;
        }

        public virtual bool GetStateInfoEx(out object a_data, out ATModuleStateInfoExFormat a_format)
        {
            a_data = StateInfo;
            a_format = ATModuleStateInfoExFormat.FORMAT_PLAINTEXT;
            return true;
        }

        public ATModuleInitResult Init()
        {
            ATLoaderServices.RegisterModule(this);
            return InitInternal();
        }

        public void Start()
        {
            CountStart++;
            TimeLastStart = DateTime.Now;
            StartInternal();
        }

        public void Stop()
        {
            StopInternal();
        }

        public object GetObject(string a_objectName)
        {
            return GetObjectInternal(a_objectName);
        }

        protected void DistributeAssemblyInfos(Assembly[] a_assemblies)
        {
            foreach (Assembly assembly in a_assemblies)
            {
                if (!m_assemblies.Contains(assembly))
                    m_assemblies.Add(assembly);
            }
        }
    }

    // Objects and modules of the host by id; the host (example, tests) registers its managers with RegisterObject.
    public static class ATLoaderServices
    {
        public const string ModuleIdAtlas = "Atlas";
        public const string ObjectNameUserManager = "UserManager";
        public const string ObjectNameNetAuthentication = "NetAuthentication";
        public const string ObjectNameTemplateManager = "TemplateManager";
        public const string ObjectNameUserLanguageManager = "UserLanguageManager";

        private static readonly ConcurrentDictionary<string, object> s_objects = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, ATModuleInfo> s_modules = new ConcurrentDictionary<string, ATModuleInfo>(StringComparer.OrdinalIgnoreCase);

        // The modules' settings file (<configuration><module .../></configuration>).
        public static string ConfigFilePath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Atlas.config");

        public static void RegisterObject(string a_moduleId, string a_objectName, object a_object)
        {
            if (a_object == null)
                s_objects.TryRemove(a_moduleId + "/" + a_objectName, out _);
            else
                s_objects[a_moduleId + "/" + a_objectName] = a_object;
        }

        public static void RegisterModule(ATModuleInfo a_module)
        {
            s_modules[a_module.ModuleId] = a_module;
        }

        // A registered object, else the loaded module's GetObject, else null.
        public static object GetObject(string a_moduleId, string a_objectName)
        {
            object obj;
            if (s_objects.TryGetValue(a_moduleId + "/" + a_objectName, out obj))
                return obj;
            ATModuleInfo module;
            return s_modules.TryGetValue(a_moduleId, out module) ? module.GetObject(a_objectName) : null;
        }

        public static ATModuleState GetModuleState(string a_moduleId)
        {
            ATModuleInfo module;
            return s_modules.TryGetValue(a_moduleId, out module) ? module.State : ATModuleState.StateUnknown;
        }

        public static bool IsClientConnectAllowed(ATModuleInfo a_root, IATConnectionClientControl a_client)
        {
            return a_root != null && a_root.State == ATModuleState.StateRunning;
        }

        public static void RestartServer(bool a_force, TimeSpan a_delay)
        {
            ATLogger.Write(ATLogLevel.Alert, "Loader", "ATLoaderServices.RestartServer", string.Format("server restart requested: force={0}, delay={1}", a_force, a_delay));
        }
    }
}

namespace CALBEREL.Atlas.Loader.Management
{
    public class LDMModuleInfo
    {
        // The admin view of a module's state.
        public enum ModuleState
        {
            StateUnknown,
            StateStopped,
            StateStarting,
            StateRunning,
            StateDisabling,
            StateStopping,
            StateRestarting
        }
    }
}
