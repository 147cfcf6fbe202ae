// Stand-in for the Atlas host's core services (CALBEREL.Atlas): uris, settings, well-known users, object factory, versions.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using CALBEREL.Atlas.Connection;
using Unity;

namespace CALBEREL.Atlas
{
    [Serializable]
    public class ATUri : IEquatable<ATUri>
    {
        public enum UriKind
        {
            Unknown,
            User,
            E164,
            ModuleGuid,
            Account
        }

        public ATUri(string a_value, UriKind a_kind)
        {
            Value = a_value;
            Kind = a_kind;
        }

        public string Value { get; }
        public UriKind Kind { get; }

        public static ATUri FromUserGuid(ATGuid a_guid)
        {
            return new ATUri(a_guid.ToString("D"), UriKind.User);
        }

        public ATGuid ToUserGuid()
        {
            return new ATGuid(Value);
        }

        public static bool IsUriNullOrEmpty(ATUri a_uri)
        {
            return a_uri == null || string.IsNullOrEmpty(a_uri.Value);
        }

        // a_exact: the kind must match; otherwise any kind is taken.
        public static bool IsUriValidAndNotEmpty(ATUri a_uri, UriKind a_kind, bool a_exact)
        {
            return !IsUriNullOrEmpty(a_uri) && (!a_exact || a_uri.Kind == a_kind);
        }

        public bool Equals(ATUri a_other)
        {
            return !ReferenceEquals(a_other, null) && Kind == a_other.Kind && string.Equals(Value, a_other.Value, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object a_obj)
        {
            return Equals(a_obj as ATUri);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Value ?? "") ^ (int)Kind;
        }

        public static bool operator ==(ATUri a, ATUri b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(ATUri a, ATUri b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return Kind.ToString().ToLowerInvariant() + ":" + Value;
        }
    }

    // In-memory host settings by section and key; the host fills them with Set.
    public class ATServicesConfig
    {
        private readonly ConcurrentDictionary<string, string> m_values = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void Set(string a_section, string a_key, object a_value)
        {
            m_values[a_section + "/" + a_key] = Convert.ToString(a_value, CultureInfo.InvariantCulture);
        }

        public int GetInt(string a_section, string a_key, int a_default, bool a_onlyReadValue = false)
        {
            string text;
            int value;
            if (m_values.TryGetValue(a_section + "/" + a_key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return value;
            return a_default;
        }
    }

    public static class ATServices
    {
        public static readonly ATServicesConfig Config = new ATServicesConfig();

        public static readonly ATGuid UserXSSystemGuid = new ATGuid("00000000-0000-0000-0001-000000000001");
        public static readonly ATGuid UserXSAnonymGuid = new ATGuid("00000000-0000-0000-0001-000000000002");
        public static readonly ATGuid UserXSExternalSystemAccessGuid = new ATGuid("00000000-0000-0000-0001-000000000003");
        public static readonly ATGuid UserXSTSPSystemAccessGuid = new ATGuid("00000000-0000-0000-0001-000000000004");
        public static readonly ATGuid UserXSTSPPrivateSystemAccessGuid = new ATGuid("00000000-0000-0000-0001-000000000005");

        public static bool IsAnyWellknownUserXS(ATGuid a_guid)
        {
            return a_guid == UserXSSystemGuid || a_guid == UserXSAnonymGuid || a_guid == UserXSExternalSystemAccessGuid
                || a_guid == UserXSTSPSystemAccessGuid || a_guid == UserXSTSPPrivateSystemAccessGuid;
        }
    }

    public static class ATCSServices
    {
        public static int CombineHashCodes(int a_h1, int a_h2)
        {
            return HashCode.Combine(a_h1, a_h2);
        }

        // Lets a task run on unobserved; its exception is observed and logged.
        public static void Forget(Task a_task)
        {
            a_task?.ContinueWith(t => Log.ATLogger.Write(Log.ATLogLevel.WARN, "Host", "ATCSServices.Forget", t.Exception?.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
        }

        public static void SafeDispose(this IDisposable a_obj)
        {
            try
            {
                a_obj?.Dispose();
            }
            catch
            {
            }
        }
    }

    // The host's object factory: Unity containers for contracts reached by the server (ServerObjects) and by clients.
    public sealed class ATObjectFactory
    {
        public static readonly ATObjectFactory Instance = new ATObjectFactory();

        private ATObjectFactory()
        {
        }

        public IUnityContainer ServerObjectConfiguration { get; } = new UnityContainer();
        public IUnityContainer ClientObjectConfiguration { get; } = new UnityContainer();

        public IUnityContainer ServerObjects
        {
            get { return ServerObjectConfiguration; }
        }

        private readonly List<(object Object, IDisposable Wrapper)> m_localObjects = new List<(object, IDisposable)>();

        // An in-process connection to a contract of a_serverObjects with a callback; ReleaseLocalObject ends it.
        public TContract CreateLocalObject<TContract, TCallback>(object a_serverObjects, TCallback a_callback, IATConnectionClientControl a_client = null) where TContract : class
        {
            ATContractWrapper<TContract, TCallback> wrapper = ATContractWrapper<TContract, TCallback>.Create(a_serverObjects, a_callback, a_client);
            lock (m_localObjects)
                m_localObjects.Add((wrapper.Interface, wrapper));
            return wrapper.Interface;
        }

        public void ReleaseLocalObject(object a_object)
        {
            IDisposable wrapper = null;
            lock (m_localObjects)
            {
                int i = m_localObjects.FindIndex(e => ReferenceEquals(e.Object, a_object));
                if (i >= 0)
                {
                    wrapper = m_localObjects[i].Wrapper;
                    m_localObjects.RemoveAt(i);
                }
            }
            wrapper?.Dispose();
        }
    }

    [Serializable]
    public class ATException : Exception
    {
        public ATException()
        {
        }

        public ATException(string a_message) : base(a_message)
        {
        }

        public ATException(string a_message, Exception a_inner) : base(a_message, a_inner)
        {
        }
    }

    [Serializable]
    public struct ATClientVersionInfo
    {
        public ATClientVersionInfo(Version a_version)
        {
            Version = a_version;
        }

        public Version Version { get; }
    }

    public static class ATOMSC
    {
        public static class CurrentVersion
        {
            public static class Revision
            {
                public static readonly int Current = typeof(ATOMSC).Assembly.GetName().Version.Revision;
            }
        }
    }

    public static class ATServerResourceLanguage
    {
        public static CultureInfo Language = CultureInfo.GetCultureInfo("en-US");

        public static CultureInfo GetServerInternalLanguage()
        {
            return Language;
        }
    }

    public static class ATVersionDateResolver
    {
        public static DateTime GetCurrentBuildDate()
        {
            return File.GetLastWriteTimeUtc(typeof(ATVersionDateResolver).Assembly.Location).Date;
        }
    }

    // Resource helpers of the host; the module imports it with `using static` and uses none of its members.
    public static class RM
    {
    }
}
