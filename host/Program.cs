// Short host example: does the Atlas host's part for the Telephony module. It registers the host's objects, loads the
// host data, creates TelephonyModuleInfo, calls Init and Start, then runs one command a line from standard input:
//   call <contract> <method> [args...]     a method of a service the module registered in the object factory
//   object <name> <method> [args...]       a method of an object from the module's GetObject
//   config <create|modify|delete> <pbx|pbxline|virtualline|dialparam> <json|guid>   an admin's config change
//   state                                  the module's state (StateInfo and GetStateInfoEx)
//   stop                                   Stop, and end
// Arguments are plain words; "null" is null; a json argument takes the rest of the line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CALBEREL.Atlas;
using CALBEREL.Atlas.CallCenter.Info;
using CALBEREL.Atlas.ClientConfig;
using CALBEREL.Atlas.Conference;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Satellite;
using CALBEREL.Atlas.Telephony;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Template;
using CALBEREL.Atlas.UMS;
using CALBEREL.Atlas.User;
using CALBEREL.Atlas.VDir;
using Unity;

public static class AtlasHost
{
    private static readonly Dictionary<Type, object> s_connections = new Dictionary<Type, object>();

    // the host's objects and data, then the module: created, initialised and started
    public static TelephonyModuleInfo Start(string a_dataPath)
    {
        // The same ATUserManager.Instance is registered under three object names, so that one
        // object serves as user manager, network authentication and user language manager.
        ATLoaderServices.RegisterObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameUserManager, ATUserManager.Instance);
        ATLoaderServices.RegisterObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameNetAuthentication, ATUserManager.Instance);
        ATLoaderServices.RegisterObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameUserLanguageManager, ATUserManager.Instance);
        ATLoaderServices.RegisterObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameTemplateManager, new ATTemplateManager());
        ATLoaderServices.RegisterObject("ClientConfig", "ClientConfig.Manager", new ATCCSrvManager());
        // The UMS configuration is loaded from the data file before it is registered, so the
        // registered object already holds that data.
        var ums = new UMSManagerConfig();
        ums.Load(a_dataPath);
        ATLoaderServices.RegisterObject("UMSModule", "UMS.UMSManagerServer", ums);
        var satellites = new SatelliteManager();
        // One satellite, already in the Connected state, at the loopback address.
        satellites.AddSatellite(new ATGuid("5a7e0000-0000-0000-0000-000000000001"), "Satellite", "127.0.0.1", ATConnectionState.Connected);
        ATLoaderServices.RegisterObject("SatelliteManagement", "SatelliteManagementManager", satellites);
        // Both contracts go into ATObjectFactory.Instance.ServerObjects, the same container that
        // Connect passes to ATContractWrapper. ICCInfoContract is registered by type and
        // IConferenceContract as a ready instance.
        ATObjectFactory.Instance.ServerObjects.RegisterType<ICCInfoContract, CCInfoService>();
        ATObjectFactory.Instance.ServerObjects.RegisterInstance<IConferenceContract>(new ConferenceService());
        // All registrations and data loads come before the module is created, so they are in place
        // when Init and Start run.
        ATUserManager.Load(a_dataPath);
        VDServices.Load(a_dataPath);
        TelephonyConfigManager.Load(a_dataPath);

        var module = new TelephonyModuleInfo();
        module.Init();
        // Start can return while State is still STARTING, which is why Main polls afterwards.
        module.Start();
        return module;
    }

    // runs one command line; false for stop
    public static bool Execute(TelephonyModuleInfo a_module, string a_line)
    {
        // Runs of spaces count as one separator, and a blank line gives no words and is ignored. A
        // command with too few words, such as "call" alone, throws an index exception here, which
        // Main prints as an error.
        string[] words = a_line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return true;
        switch (words[0])
        {
            case "call":
                Type contract = FindContract(words[1]);
                Print(Invoke(Connect(contract), contract, words[2], words.Skip(3).ToArray()));
                break;
            case "object":
                // A name that GetObject does not know gives null, which is turned into an
                // ArgumentException for Main to print.
                object obj = a_module.GetObject(words[1]) ?? throw new ArgumentException("no object " + words[1]);
                Print(Invoke(obj, obj.GetType(), words[2], words.Skip(3).ToArray()));
                break;
            case "config":
                // The words after the entity are joined again with single spaces. Runs of spaces
                // in the JSON, even inside quoted strings, therefore reach ApplyChange as one
                // space.
                TelephonyConfigManager.Instance.ApplyChange(words[1], words[2], string.Join(" ", words.Skip(3)));
                Console.WriteLine("ok");
                break;
            case "state":
                Console.WriteLine(a_module.State + ": " + a_module.StateInfo);
                // Only the first out value is printed; the second is discarded.
                a_module.GetStateInfoEx(out object text, out _);
                Console.WriteLine(text);
                break;
            case "stop":
                a_module.Stop();
                Console.WriteLine(a_module.State + ": " + a_module.StateInfo);
                // Returning false makes Main return at once, so Stop is not called a second time
                // at the end of Main.
                return false;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
        return true;
    }

    private static Type FindContract(string a_name)
    {
        // The search covers only the assembly that defines ITelephonySimple and compares the
        // simple name, not the namespace. If two interfaces share a name, the first one GetTypes
        // returns wins.
        return typeof(ITelephonySimple).Assembly.GetTypes().FirstOrDefault(t => t.IsInterface && t.Name == a_name)
            ?? throw new ArgumentException("no contract " + a_name);
    }

    // one connection a contract, with a callback that prints what the module sends, where the contract has one
    private static object Connect(Type a_contract)
    {
        // Each contract type is connected once; later "call" commands reuse the cached interface
        // and its callback printer.
        if (s_connections.TryGetValue(a_contract, out object connection))
            return connection;
        // The callback contract is found by name alone: for a contract N.IX it is N.IXCallback in
        // the same assembly.
        Type callback = a_contract.Assembly.GetType(a_contract.FullName + "Callback");
        object wrapper;
        if (callback == null)
            wrapper = typeof(ATContractWrapper<>).MakeGenericType(a_contract).GetMethod("Create")
                .Invoke(null, new object[] { ATObjectFactory.Instance.ServerObjects, null });
        else
        {
            // Picks the DispatchProxy.Create overload with two type parameters and no arguments.
            // It builds an object of the callback interface whose every method goes to
            // CallbackPrinter.Invoke.
            object printer = typeof(DispatchProxy).GetMethod("Create", 2, Type.EmptyTypes)
                .MakeGenericMethod(callback, typeof(CallbackPrinter)).Invoke(null, null);
            wrapper = typeof(ATContractWrapper<,>).MakeGenericType(a_contract, callback).GetMethod("Create")
                .Invoke(null, new object[] { ATObjectFactory.Instance.ServerObjects, printer, null });
        }
        // Only the wrapper's Interface property value is cached and used for calls; the wrapper
        // itself is not kept here.
        return s_connections[a_contract] = wrapper.GetType().GetProperty("Interface").GetValue(wrapper);
    }

    private static object Invoke(object a_target, Type a_type, string a_method, string[] a_args)
    {
        // The overload is picked by name and parameter count only, never by parameter types. For
        // "call IX M a b", the first method M with exactly two parameters is used.
        MethodInfo method = a_type.GetMethods().FirstOrDefault(m => m.Name == a_method && m.GetParameters().Length == a_args.Length)
            ?? throw new ArgumentException($"no method {a_method} with {a_args.Length} arguments");
        // Each word is converted to the type of the parameter in the same position.
        object[] args = method.GetParameters().Select((p, i) => Convert(a_args[i], p.ParameterType)).ToArray();
        try
        {
            object result = method.Invoke(a_target, args);
            if (result is Task task)
            {
                task.Wait();
                // Task results are waited for synchronously. If the task's runtime type is
                // generic, its Result is returned; otherwise the result is null and prints as
                // "(null)".
                result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
            }
            return result;
        }
        catch (Exception ex) when (ex is TargetInvocationException || ex is AggregateException)
        {
            // A method that throws arrives wrapped in TargetInvocationException, and a faulted
            // task arrives wrapped in AggregateException from Wait. Both unwrap to the real
            // exception, and if that exception has an inner one, the inner message is shown. The
            // error comes back as the result text, so the loop carries on.
            return "error: " + (ex.InnerException?.InnerException ?? ex.InnerException).Message;
        }
    }

    private static object Convert(string a_text, Type a_type)
    {
        // Nullable and ref/out parameter types are reduced to their underlying type. An out
        // parameter still takes a word from the line.
        Type type = Nullable.GetUnderlyingType(a_type) ?? (a_type.IsByRef ? a_type.GetElementType() : a_type);
        // The word "null" gives null for every parameter type, before any conversion is tried.
        if (a_text == "null")
            return null;
        if (type == typeof(ATGuid))
            return new ATGuid(a_text);
        // Enum.Parse takes member names, case-sensitive, or numeric text. Flags can be given as
        // comma-joined names without spaces, such as "A,B".
        if (type.IsEnum)
            return Enum.Parse(type, a_text);
        if (type == typeof(ATTCallNumber))
            return new ATTCallNumber(a_text);
        // Every other type goes through ChangeType with the current culture; for example, "5"
        // becomes 5 for an int parameter. A type without IConvertible support throws, and Main
        // reports it.
        return System.Convert.ChangeType(a_text, type);
    }

    private static void Print(object a_value)
    {
        // Collections other than strings print as their elements joined by ", "; for example, an
        // int array {1,2,3} prints "1, 2, 3". Nested collections are not expanded.
        if (a_value is IEnumerable list && !(a_value is string))
            a_value = string.Join(", ", list.Cast<object>());
        Console.WriteLine(a_value ?? "(null)");
    }

    public class CallbackPrinter : DispatchProxy
    {
        protected override object Invoke(MethodInfo a_method, object[] a_args)
        {
            // Each callback the module sends is printed with its method name and its argument
            // values.
            Console.WriteLine($"callback {a_method.Name}({string.Join(", ", a_args)})");
            // Task-returning callbacks get an already completed task, so the caller's await
            // finishes at once. Every other return type gets null.
            return a_method.ReturnType == typeof(Task) ? Task.CompletedTask : null;
        }
    }

    public static int Main(string[] a_args)
    {
        // Without an argument, the data file is atlas-data.json next to the executable.
        var module = Start(a_args.Length > 0 ? a_args[0] : Path.Combine(AppContext.BaseDirectory, "atlas-data.json"));
        // At most 300 polls of 100 ms, about 30 seconds. After that, commands are read whatever
        // the state is.
        for (int i = 0; i < 300 && module.State == ATModuleState.STARTING; i++)   // the host polls the state while the module starts
            System.Threading.Thread.Sleep(100);
        Console.WriteLine(module.State + ": " + module.StateInfo);
        string line;
        // Reading stops at the end of input, which falls through to the Stop below.
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                if (!Execute(module, line))
                    return 0;
            }
            catch (Exception ex)
            {
                // Any exception a command throws, such as bad arguments, an unknown contract or a
                // failed conversion, is printed, and the next line is read.
                Console.WriteLine("error: " + ex.Message);
            }
        }
        module.Stop();
        return 0;
    }
}
