using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace CALBEREL.Atlas.Telephony
{
  /// <summary>
  /// Handles PerformanceCounters for the Telephony server.
  /// </summary>
  public class PerformanceCounterServices
  {
    // Instance
    /// <summary>
    /// The singleton instance.
    /// </summary>
    public static readonly PerformanceCounterServices Instance = new PerformanceCounterServices();
    // Singleton
    private PerformanceCounterServices() { }

    /// <summary>
    /// Gets a boolean used to know if the performance counters are initialized
    /// and that add / increment / set calls will have an effect.
    /// </summary>
    public bool IsInitialized { get; private set; }        

    /// <summary>
    /// Holds every counter definition and every created counter, single-instance and per-instance
    /// alike. This same object is the lock for Init, Deinit, the Reset snapshot and lazy creation.
    /// </summary>
    private readonly List<CounterCreation> m_pclCounter = new List<CounterCreation>();

    // Helper
    private class CounterCreation : CounterCreationData, IDisposable
    {
      private int m_multiInstanceType;
      private bool m_disposed;

      /// <summary>
      /// A non-null a_memberName names the singleton field that Create fills. a_instanceName is set
      /// only for per-instance counters. a_multiInstanceType picks the multi-instance category and
      /// is ignored for single-instance ones.
      /// </summary>
      internal CounterCreation(string a_memberName, string a_name, PerformanceCounterType a_type,
          string a_instanceName = null, int a_multiInstanceType = 0)
      {
        MemberName = a_memberName;
        CounterName = a_name;
        CounterType = a_type;
        InstanceName = a_instanceName;
        // The category type follows MemberName, not InstanceName. Counters bound to a field are
        // single-instance. Every counter with a null MemberName is multi-instance, whether or not
        // it carries an instance name.
        Category = MemberName == null ? PerformanceCounterCategoryType.MultiInstance : PerformanceCounterCategoryType.SingleInstance;
        m_multiInstanceType = a_multiInstanceType;
      }

      public PerformanceCounterCategoryType Category { get; private set; }
      public string CategoryName
      {
        get
        {
          if (Category == PerformanceCounterCategoryType.SingleInstance)
            return CategoryNameSingleInstance;

          // Only multi-instance counters reach this switch. 1 selects the XCC category, 2 the SIP
          // Gateway category, and 0 or any other value the PBX category.
          switch (m_multiInstanceType)
          {
            default:
              return CategoryNameMultiInstancePBX;
            case 1:
              return CategoryNameMultiInstanceXcc;
            case 2:
              return CategoryNameMultiInstanceSipGw;
          }
        }
      }
      public string MemberName { get; private set; }
      public string InstanceName { get; private set; }

      public PerformanceCounter Counter { get; private set; }

      /// <summary>
      /// The finalizer only marks the object disposed. The counter is a managed object and is left
      /// to its own finalization.
      /// </summary>
      ~CounterCreation()
      {
        Dispose(false);
      }

      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }
      /// <summary>
      /// A second call does nothing because m_disposed is set on the first.
      /// </summary>
      protected virtual void Dispose(bool a_disposing)
      {
        if (!m_disposed)
        {
          m_disposed = true;

          if (a_disposing)
          {
            if (Counter != null)
              Counter.Dispose();
          }
        }
      }

      /// <summary>
      /// An existing counter is returned unchanged. Every failure, such as a missing category, is
      /// swallowed, so the result only tells whether a counter object exists.
      /// </summary>
      public bool Create()
      {
        try
        {
          if (Counter != null)
            return true;

          // Opened writable (readOnly false), as the RawValue writes and increments need.
          if (InstanceName != null)
            Counter = new PerformanceCounter(CategoryName, CounterName, InstanceName, false);
          else
            Counter = new PerformanceCounter(CategoryName, CounterName, false);

          if (MemberName != null)
          {
            Type myType = typeof(PerformanceCounterServices);
            // Sets the private field of the singleton whose name equals MemberName to this
            // counter. The name strings passed in Init must match the field names exactly. If one
            // does not, the exception is swallowed below and the field stays null, so its Inc/Set
            // method never records anything. Create still returns true because Counter is set.
            myType.InvokeMember(MemberName,
              BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetField,
              null, PerformanceCounterServices.Instance, new object[] { Counter });
          }

          // Starts each counter at 0. If this fails, the counter is still kept and Create returns
          // true.
          Counter.RawValue = 0;
        }
        catch (Exception) { }
        return Counter != null;
      }
      public void Close()
      {
        try
        {
          if (MemberName != null)
          {
            Type myType = typeof(PerformanceCounterServices);
            // Passing a one-element array holding null clears the bound field before the counter
            // is closed, so Inc/Set calls made after this point see null and skip the counter. A
            // call that already read the field may still touch the closed counter, and its own
            // catch absorbs that.
            myType.InvokeMember(MemberName,
              BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetField,
              null, PerformanceCounterServices.Instance, new object[1]);
          }
        }
        catch (Exception) { }

        // Kept in a separate try, so a failure while clearing the field still lets the counter be
        // closed.
        try
        {
          if (Counter != null)
            Counter.Close();
          // Cleared so that a later Create on this object builds a new counter instead of
          // returning the closed one.
          Counter = null;
        }
        catch (Exception) { }
      }
      public void Reset()
      {
        try
        {
          if (Counter != null)
            Counter.RawValue = 0;
        }
        catch (Exception) { }
      }
    }

    // Mode
    /// <summary>
    /// Mode argument for Init.
    /// </summary>
    public const int InitModeSetup = 65536;
    // Category
    /// <summary>
    /// Category name of single-instance counter category.
    /// </summary>
    public const string CategoryNameSingleInstance = "XPhone Server Telephony";
    /// <summary>
    /// Category name of multi-instance counter category for PBX instances.
    /// </summary>
    public const string CategoryNameMultiInstancePBX = "XPhone Server Telephony PBX";
    /// <summary>
    /// Category name of multi-instance counter category for SIP Gateway instances.
    /// </summary>
    public const string CategoryNameMultiInstanceSipGw = "XPhone Server Telephony SIP Gateway";
    /// <summary>
    /// Category name of multi-instance counter category for XCC instances.
    /// </summary>
    public const string CategoryNameMultiInstanceXcc = "XPhone Server Telephony XCC";
    /// <summary>
    /// Category help text.
    /// </summary>
    public const string CategoryHelp = "XPhone Server Telephony performance counters.";

    /// <summary>
    /// Creates the Performance Counter categories and counters.
    /// </summary>
    /// <param name="a_mode">A set of initialization flags.</param>
    /// <returns>Null if the mode is <c>0</c> or if the initialization process has been performed
    ///  successfully and the counters do not have to be created.
    /// <para>
    /// If the mode flags contain <see cref="InitModeSetup"/> but the counters are already created
    /// then a list with category and in/being created counter names will be generated and returned.
    /// </para>
    /// <para>
    /// Otherwise, the counters are created within the method and no setup data will be generated.
    /// </para>
    /// </returns>
    public List<Tuple<string, PerformanceCounterCategoryType, CounterCreationDataCollection>> Init(int a_mode)
    {
      try
      {
        // A mode of 0 leaves the current state untouched: there is no Deinit and no counter is
        // created.
        if (a_mode == 0)
          return null;

        // Monitor locks are reentrant, so the Deinit call below can take this same lock while it
        // is held here. In setup mode with counters already initialized, the setup data is built
        // from the list as it stands, which includes any per-instance entries added lazily since
        // then.
        lock (m_pclCounter)
        {
          // If already in setup mode, bring back data if we have been started yet
          if ((a_mode & InitModeSetup) == InitModeSetup && IsInitialized)
            return CreateSetupData();

          // Reset status
          Deinit();

          // Init
          IsInitialized = true;
          // IsInitialized is true again at this point, so these dictionaries are emptied once more
          // under the lock and every per-instance counter is looked up and created afresh for this
          // run.
          m_pclPBXTasks.Clear();
          m_pclPBXTaskTime.Clear();
          m_pclPBXTasksCount.Clear();
          m_pclSipGwCallCount.Clear();
          m_pclSipGwMaxJitter.Clear();
          m_pclSipGwMaxLostAvg.Clear();
          m_pclXccSipSessionsCount.Clear();
          m_pclXccConferenceRoomsCount.Clear();
          m_pclXccConferenceMemberCount.Clear();
          m_pclXccConferenceMemberActiveCount.Clear();
          m_pclLineServiceWaitTime.Clear();

          // Define counters

          var pcCreation = new CounterCreation("m_pcAsyncSocketCallsPerSecond", "Client events per second", PerformanceCounterType.RateOfCountsPerSecond32);
          // The first argument names the field in this class that receives the counter through
          // reflection in CounterCreation.Create. A counter whose name matches no field is created
          // but never written.
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcAsyncSocketCalls", "Client events total", PerformanceCounterType.NumberOfItems64);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcAsyncCallbackCallsPerSecond", "Server events per second", PerformanceCounterType.RateOfCountsPerSecond32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcAsyncCallbackCalls", "Server events total", PerformanceCounterType.NumberOfItems64);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcTotalEventTime", "Event time (ms)", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcTotalConferenceEventTime", "Conference event time (ms)", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);
          
          pcCreation = new CounterCreation("m_pcConferenceEventsPerSecond", "Conference events per second", PerformanceCounterType.RateOfCountsPerSecond32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcConferenceEvents", "Conference events total", PerformanceCounterType.NumberOfItems64);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcClientLoopEventTime", "Event time for client-loop (ms)", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcModuleTasks", "Module tasks pending", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcModuleTaskTime", "Module task time (ms)", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcModuleTasksCount", "Module tasks total", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcActiveClients", "Active clients", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcCallInfoServiceQueue", "Call-Info service tasks pending", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcNameSearchQueue", "Name-Search tasks pending", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcCalls", "Calls active", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcCallsCount", "Calls total", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcOpenLines", "Lines open", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcInserviceLines", "Lines in-service", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcErrorLines", "Lines error", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcCrashErrors", "Crash errors", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcClientLineUpdates", "Client line updates", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcClientConnectErrors", "Client connect errors", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcClientConnectAborts", "Client connect aborts", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcVirtualLineInitTimeouts", "Line init timeouts", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcVirtualLineInitTime", "Line init time (ms)", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          pcCreation = new CounterCreation("m_pcClientConnectTime", "Client connect time (ms)", PerformanceCounterType.NumberOfItems32);
          m_pclCounter.Add(pcCreation);

          // Instance counters
          if ((a_mode & InitModeSetup) == InitModeSetup)
          {
            // Instance counters get no MemberName and no instance name. They are added only in
            // setup mode, as definitions for the three multi-instance categories. At run time they
            // are created per instance on first use by the Set/Inc methods below.
            pcCreation = new CounterCreation(null, "PBX tasks total", PerformanceCounterType.NumberOfItems32);
            m_pclCounter.Add(pcCreation);

            pcCreation = new CounterCreation(null, "PBX tasks pending", PerformanceCounterType.NumberOfItems32);
            m_pclCounter.Add(pcCreation);

            pcCreation = new CounterCreation(null, "PBX task time (ms)", PerformanceCounterType.NumberOfItems32);
            m_pclCounter.Add(pcCreation);

            pcCreation = new CounterCreation(null, "Line service wait time (ms)", PerformanceCounterType.NumberOfItems64);
            m_pclCounter.Add(pcCreation);

            pcCreation = new CounterCreation(null, "SIP Gateway Calls", PerformanceCounterType.NumberOfItems32, null, 2);
            m_pclCounter.Add(pcCreation);

            pcCreation = new CounterCreation(null, "SIP Gateway Max Jitter", PerformanceCounterType.NumberOfItems32, null, 2);
            m_pclCounter.Add(pcCreation);

            pcCreation = new CounterCreation(null, "SIP Gateway Max Average Packages Lost", PerformanceCounterType.NumberOfItems32, null, 2);
            m_pclCounter.Add(pcCreation);

            pcCreation = new CounterCreation(null, "XCC SIP Sessions", PerformanceCounterType.NumberOfItems32, null, 1);
            m_pclCounter.Add(pcCreation);

            pcCreation = new CounterCreation(null, "XCC Conference Rooms", PerformanceCounterType.NumberOfItems32, null, 1);
            m_pclCounter.Add(pcCreation);

            pcCreation = new CounterCreation(null, "XCC Conference Member", PerformanceCounterType.NumberOfItems32, null, 1);
            m_pclCounter.Add(pcCreation);

            pcCreation = new CounterCreation(null, "XCC Conference Member Active", PerformanceCounterType.NumberOfItems32, null, 1);
            m_pclCounter.Add(pcCreation);

            // Returns before any counter is created. IsInitialized stays true while the
            // single-instance fields stay null, so a later setup call returns this list rather
            // than rebuilding it.
            return CreateSetupData();
          }

          // Create counters
          foreach (var cc in m_pclCounter)
            cc.Create();

          // Creates the two line-service instances up front with a zero increment, so they exist
          // with value 0 before the first real measurement. These calls only take effect because
          // IsInitialized was set above.
          IncLineServiceWaitTime("WaitServiceStatus", TimeSpan.Zero);
          IncLineServiceWaitTime("WaitInService", TimeSpan.Zero);
        }
      }
      catch (Exception) { }

      // Every path other than setup mode ends with null, including one where an exception was
      // swallowed.
      return null;
    }
    /// <summary>
    /// Groups the definitions into the four categories. CounterCreation derives from
    /// CounterCreationData, so its instances go straight into the collections. A category with no
    /// matching definitions gets an empty collection.
    /// </summary>
    private List<Tuple<string, PerformanceCounterCategoryType, CounterCreationDataCollection>> CreateSetupData()
    {
      var ret = new List<Tuple<string, PerformanceCounterCategoryType, CounterCreationDataCollection>>();
      ret.Add(Tuple.Create(CategoryNameSingleInstance, PerformanceCounterCategoryType.SingleInstance,
          new CounterCreationDataCollection(m_pclCounter.Where(x => x.Category == PerformanceCounterCategoryType.SingleInstance).ToArray())));
      ret.Add(Tuple.Create(CategoryNameMultiInstancePBX, PerformanceCounterCategoryType.MultiInstance,
          new CounterCreationDataCollection(m_pclCounter.Where(x => x.Category == PerformanceCounterCategoryType.MultiInstance
          && string.Equals(x.CategoryName, CategoryNameMultiInstancePBX)).ToArray())));
      ret.Add(Tuple.Create(CategoryNameMultiInstanceSipGw, PerformanceCounterCategoryType.MultiInstance,
          new CounterCreationDataCollection(m_pclCounter.Where(x => x.Category == PerformanceCounterCategoryType.MultiInstance
          && string.Equals(x.CategoryName, CategoryNameMultiInstanceSipGw)).ToArray())));
      ret.Add(Tuple.Create(CategoryNameMultiInstanceXcc, PerformanceCounterCategoryType.MultiInstance,
          new CounterCreationDataCollection(m_pclCounter.Where(x => x.Category == PerformanceCounterCategoryType.MultiInstance
          && string.Equals(x.CategoryName, CategoryNameMultiInstanceXcc)).ToArray())));
      return ret;
    }
    /// <summary>
    /// Closes the performance counters and disables the increment/set operations.
    /// </summary>
    public void Deinit()
    {
      try
      {
        List<CounterCreation> pclCounter = null;
        // IsInitialized is cleared and the list emptied under the lock, so lazy creators waiting
        // on it see false and add nothing. The counters are then closed from the copy after the
        // lock is released.
        lock (m_pclCounter)
        {
          IsInitialized = false;
          pclCounter = new List<CounterCreation>(m_pclCounter);
          m_pclCounter.Clear();
        }

        // Cleared after IsInitialized is false, so per-instance Set/Inc calls return early instead
        // of refilling them.
        m_pclPBXTasks.Clear();
        m_pclPBXTaskTime.Clear();
        m_pclPBXTasksCount.Clear();
        m_pclSipGwCallCount.Clear();
        m_pclSipGwMaxJitter.Clear();
        m_pclSipGwMaxLostAvg.Clear();
        m_pclXccSipSessionsCount.Clear();
        m_pclXccConferenceRoomsCount.Clear();
        m_pclXccConferenceMemberCount.Clear();
        m_pclXccConferenceMemberActiveCount.Clear();
        m_pclLineServiceWaitTime.Clear();

        foreach (var cc in pclCounter)
          cc.Close();
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Resets all performance counters to 0.
    /// </summary>
    public void Reset()
    {
      try
      {
        List<CounterCreation> pclCounter = null;
        // The list is copied under the lock because lazy creation may add to it concurrently, and
        // the reset iterates the copy. Per-instance counters are reset too, since they live in the
        // same list.
        lock (m_pclCounter)
          pclCounter = new List<CounterCreation>(m_pclCounter);

        foreach (var cc in pclCounter)
          cc.Reset();
      }
      catch (Exception) { }
    }

    #region Single instance counters

    /// <summary>
    /// These fields are written only through reflection in CounterCreation.Create and Close. They
    /// are null before Init, in setup mode and after Deinit, and every method below checks for
    /// null.
    /// </summary>
    private PerformanceCounter m_pcAsyncSocketCallsPerSecond = null;
    private PerformanceCounter m_pcAsyncSocketCalls = null;
    private PerformanceCounter m_pcAsyncCallbackCallsPerSecond = null;
    private PerformanceCounter m_pcAsyncCallbackCalls = null;
    private PerformanceCounter m_pcTotalEventTime = null;
    private PerformanceCounter m_pcTotalConferenceEventTime = null;
    private PerformanceCounter m_pcClientLoopEventTime = null;
    private PerformanceCounter m_pcModuleTasks = null;
    private PerformanceCounter m_pcModuleTaskTime = null;
    private PerformanceCounter m_pcModuleTasksCount = null;
    private PerformanceCounter m_pcActiveClients = null;
    private PerformanceCounter m_pcCallInfoServiceQueue = null;
    private PerformanceCounter m_pcNameSearchQueue = null;
    private PerformanceCounter m_pcCalls = null;
    private PerformanceCounter m_pcCallsCount = null;
    private PerformanceCounter m_pcOpenLines = null;
    private PerformanceCounter m_pcErrorLines = null;
    private PerformanceCounter m_pcInserviceLines = null;
    private PerformanceCounter m_pcCrashErrors = null;
    private PerformanceCounter m_pcClientLineUpdates = null;
    private PerformanceCounter m_pcClientConnectErrors = null;
    private PerformanceCounter m_pcClientConnectAborts = null;
    private PerformanceCounter m_pcVirtualLineInitTimeouts = null;
    private PerformanceCounter m_pcClientConnectTime = null;
    private PerformanceCounter m_pcVirtualLineInitTime = null;
    private PerformanceCounter m_pcConferenceEvents = null;
    private PerformanceCounter m_pcConferenceEventsPerSecond = null;

    /// <summary>
    /// Increments the number of events coming from clients.
    /// </summary>
    public void IncAsyncSocketCalls()
    {
      try
      {
        // Each event bumps both the rate counter and the running total. The per-second figure of
        // the rate counter is computed by the reader from successive samples of its raw count.
        if (m_pcAsyncSocketCallsPerSecond != null)
          m_pcAsyncSocketCallsPerSecond.Increment();
        if (m_pcAsyncSocketCalls != null)
          m_pcAsyncSocketCalls.Increment();
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Increments the number of events coming from the PBX server.
    /// </summary>
    public void IncAsyncCallbackCalls()
    {
      try
      {
        if (m_pcAsyncCallbackCallsPerSecond != null)
          m_pcAsyncCallbackCallsPerSecond.Increment();
        if (m_pcAsyncCallbackCalls != null)
          m_pcAsyncCallbackCalls.Increment();
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Increments the number of conference related events coming from the PBX server.
    /// </summary>
    public void IncConferenceEvents()
    {
      try
      {
        if (m_pcConferenceEventsPerSecond != null)
          m_pcConferenceEventsPerSecond.Increment();
        if (m_pcConferenceEvents != null)
          m_pcConferenceEvents.Increment();
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Sets the last event processing duration.
    /// </summary>
    /// <param name="a_ticks">The interval in which the event was processed.</param>
    public void SetTotalEventTime(long a_ticks)
    {
      try
      {
        // The value is stored unconverted. The counter name shows ms, so the caller supplies the
        // unit.
        if (m_pcTotalEventTime != null)
          m_pcTotalEventTime.RawValue = a_ticks;
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Sets the last conference event processing duration.
    /// </summary>
    /// <param name="a_ticks">The interval in which the event was processed.</param>
    public void SetTotalConferenceEventTime(long a_ticks)
    {
      try
      {
        if (m_pcTotalConferenceEventTime != null)
          m_pcTotalConferenceEventTime.RawValue = a_ticks;
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Sets the last client loop event processing duration.
    /// </summary>
    /// <param name="a_ticks">The interval in which the event was processed.</param>
    public void SetClientLoopEventTime(long a_ticks)
    {
      try
      {
        if (m_pcClientLoopEventTime != null)
          m_pcClientLoopEventTime.RawValue = a_ticks;
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Sets the number of active clients.
    /// </summary>
    /// <param name="a_count">The count.</param>
    public void SetActiveClients(int a_count)
    {
      try
      {
        if (m_pcActiveClients != null)
          m_pcActiveClients.RawValue = a_count;
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Sets the last module task processing duration.
    /// </summary>
    /// <param name="a_ticks">The interval in which the task was processed.</param>
    public void SetModuleTaskTime(long a_ticks)
    {
      try
      {
        if (m_pcModuleTaskTime != null)
          m_pcModuleTaskTime.RawValue = a_ticks;
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Sets the number of module tasks not processed yet.
    /// </summary>
    /// <param name="a_count">The count.</param>
    public void SetModuleTasks(int a_count)
    {
      try
      {
        if (m_pcModuleTasks != null)
          m_pcModuleTasks.RawValue = a_count;
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Increments the processed module tasks.
    /// </summary>
    /// <param name="a_count">The count.</param>
    public void IncModuleTasks(int a_count)
    {
      try
      {
        if (m_pcModuleTasksCount != null)
          m_pcModuleTasksCount.IncrementBy(a_count);
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Sets the number of call-info service tasks not processed yet.
    /// </summary>
    /// <param name="a_count">The count.</param>
    public void SetCallInfoServiceQueue(int a_count)
    {
      try
      {
        if (m_pcCallInfoServiceQueue != null)
          m_pcCallInfoServiceQueue.RawValue = a_count;
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Sets the number of name-search tasks not processed yet.
    /// </summary>
    /// <param name="a_count">The count.</param>
    public void SetNameSearchQueue(int a_count)
    {
      try
      {
        if (m_pcNameSearchQueue != null)
          m_pcNameSearchQueue.RawValue = a_count;
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Changes the number of calls.
    /// </summary>
    /// <param name="a_count">The count.</param>
    public void IncCalls(int a_count)
    {
      try
      {
        if (m_pcCalls != null)
          m_pcCalls.IncrementBy(a_count);
        // a_count may be negative to lower the active count, while the total grows only on
        // positive changes. IncCalls(2) then IncCalls(-1) leaves active at 1 and total at 2.
        if (m_pcCallsCount != null && a_count > 0)
          m_pcCallsCount.IncrementBy(a_count);
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Changes the number of lines.
    /// </summary>
    /// <param name="a_open">The change in open lines.</param>
    /// <param name="a_inservice">The change in inservice lines.</param>
    /// <param name="a_error">The change in error lines.</param>
    public void IncLines(int a_open, int a_inservice, int a_error)
    {
      try
      {
        // Each argument is a signed delta. For example, IncLines(0, -1, 1) moves one line from
        // in-service to error.
        if (m_pcOpenLines != null)
          m_pcOpenLines.IncrementBy(a_open);
        if (m_pcInserviceLines != null)
          m_pcInserviceLines.IncrementBy(a_inservice);
        if (m_pcErrorLines != null)
          m_pcErrorLines.IncrementBy(a_error);
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Increments the number of crash errors.
    /// </summary>
    public void IncCrashErrors()
    {
      try
      {
        if (m_pcCrashErrors != null)
          m_pcCrashErrors.Increment();
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Increments the number of client-connect errors.
    /// </summary>
    public void IncClientConnectErrors()
    {
      try
      {
        if (m_pcClientConnectErrors != null)
          m_pcClientConnectErrors.Increment();
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Increments the number of client-connect aborts.
    /// </summary>
    public void IncClientConnectAborts()
    {
      try
      {
        if (m_pcClientConnectAborts != null)
          m_pcClientConnectAborts.Increment();
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Increments the number of virtual line init timeouts.
    /// </summary>
    public void IncVirtualLineInitTimeouts()
    {
      try
      {
        if (m_pcVirtualLineInitTimeouts != null)
          m_pcVirtualLineInitTimeouts.Increment();
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Increments the number of client line updates.
    /// </summary>
    public void IncClientLineUpdates()
    {
      try
      {
        if (m_pcClientLineUpdates != null)
          m_pcClientLineUpdates.Increment();
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Sets the virtual line init time.
    /// </summary>
    /// <param name="a_ticks">The interval in which the line was initialized.</param>
    public void SetVirtualLineInitTime(long a_ticks)
    {
      try
      {
        if (m_pcVirtualLineInitTime != null)
          m_pcVirtualLineInitTime.RawValue = a_ticks;
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Sets the client connection time.
    /// </summary>
    /// <param name="a_ticks">The interval in which the client was connected.</param>
    public void SetClientConnectTime(long a_ticks)
    {
      try
      {
        if (m_pcClientConnectTime != null)
          m_pcClientConnectTime.RawValue = a_ticks;
      }
      catch (Exception) { }
    }

    #endregion

    #region Multi instance counters

    /// <summary>
    /// Keyed by instance name, which is a PBX name or, for the wait times, a method identifier. A
    /// value can be null when creation failed.
    /// </summary>
    private readonly ConcurrentDictionary<string, PerformanceCounter> m_pclPBXTasks = new ConcurrentDictionary<string, PerformanceCounter>();
    private readonly ConcurrentDictionary<string, PerformanceCounter> m_pclPBXTaskTime = new ConcurrentDictionary<string, PerformanceCounter>();
    private readonly ConcurrentDictionary<string, PerformanceCounter> m_pclPBXTasksCount = new ConcurrentDictionary<string, PerformanceCounter>();
    private readonly ConcurrentDictionary<string, PerformanceCounter> m_pclSipGwCallCount = new ConcurrentDictionary<string, PerformanceCounter>();
    private readonly ConcurrentDictionary<string, PerformanceCounter> m_pclSipGwMaxJitter = new ConcurrentDictionary<string, PerformanceCounter>();
    private readonly ConcurrentDictionary<string, PerformanceCounter> m_pclSipGwMaxLostAvg = new ConcurrentDictionary<string, PerformanceCounter>();
    private readonly ConcurrentDictionary<string, PerformanceCounter> m_pclXccSipSessionsCount = new ConcurrentDictionary<string, PerformanceCounter>();
    private readonly ConcurrentDictionary<string, PerformanceCounter> m_pclXccConferenceRoomsCount = new ConcurrentDictionary<string, PerformanceCounter>();
    private readonly ConcurrentDictionary<string, PerformanceCounter> m_pclXccConferenceMemberCount = new ConcurrentDictionary<string, PerformanceCounter>();
    private readonly ConcurrentDictionary<string, PerformanceCounter> m_pclXccConferenceMemberActiveCount = new ConcurrentDictionary<string, PerformanceCounter>();
    private readonly ConcurrentDictionary<string, PerformanceCounter> m_pclLineServiceWaitTime = new ConcurrentDictionary<string, PerformanceCounter>();

    /// <summary>
    /// Sets the last task processing duration for a specific PBX.
    /// </summary>
    /// <param name="a_pbxName">The name of the PBX.</param>
    /// <param name="a_ticks">The interval in which the task was processed.</param>
    public void SetPBXTaskTime(string a_pbxName, long a_ticks)
    {
      try
      {
        // Exits early, before touching the dictionary, while counters are off.
        if (!IsInitialized)
          return;

        // The factory runs under the m_pclCounter lock, so lazy creation cannot interleave with
        // Init or Deinit. A null result is stored in the dictionary as well, so a name whose
        // counter could not be created is not retried until Deinit or Init clears the
        // dictionaries. A null a_pbxName makes GetOrAdd throw, and the catch turns that into a
        // no-op.
        var pc = m_pclPBXTaskTime.GetOrAdd(a_pbxName, name =>
        {
          // Create counter when it is not present

          lock (m_pclCounter)
          {
            // Checked again under the lock because Deinit may have run between the first check and
            // here. Without it a counter could be created and added after Deinit emptied the list,
            // and Deinit would never close it.
            if (!IsInitialized)
              return null;

            var counter = new CounterCreation(null, "PBX task time (ms)", PerformanceCounterType.NumberOfItems32, name);
            if (counter.Create())
            {
              // Adding the creation to m_pclCounter is what lets Deinit close this counter and
              // Reset zero it.
              m_pclCounter.Add(counter);
              return counter.Counter;
            }
            return null;
          }
        });
        // pc is null when creation failed or the factory ran after Deinit.
        if (pc != null)
          pc.RawValue = a_ticks;
      }
      catch (Exception) { }
    }
    /// <summary>
    /// Sets the number of outstanding tasks for a specific PBX.
    /// </summary>
    /// <param name="a_pbxName">The name of the PBX.</param>
    /// <param name="a_count">The count.</param>
    public void SetPBXTasks(string a_pbxName, int a_count)
    {
      try
      {
        if (!IsInitialized)
          return;

        var pc = m_pclPBXTasks.GetOrAdd(a_pbxName, name =>
        {
          // Create counter when it is not present

          lock (m_pclCounter)
          {
            if (!IsInitialized)
              return null;

            var counter = new CounterCreation(null, "PBX tasks pending", PerformanceCounterType.NumberOfItems32, name);
            if (counter.Create())
            {
              m_pclCounter.Add(counter);
              return counter.Counter;
            }
            return null;
          }
        });
        if (pc != null)
          pc.RawValue = a_count;
      }
      catch (Exception) { }
    }
    /// <summary>
    /// Increments the number of processed tasks by a specific PBX.
    /// </summary>
    /// <param name="a_pbxName">The name of the PBX.</param>
    /// <param name="a_count">The count.</param>
    public void IncPBXTasks(string a_pbxName, int a_count)
    {
      try
      {
        if (!IsInitialized)
          return;

        var pc = m_pclPBXTasksCount.GetOrAdd(a_pbxName, name =>
        {
          // Create counter when it is not present

          lock (m_pclCounter)
          {
            if (!IsInitialized)
              return null;

            var counter = new CounterCreation(null, "PBX tasks total", PerformanceCounterType.NumberOfItems32, name);
            if (counter.Create())
            {
              m_pclCounter.Add(counter);
              return counter.Counter;
            }
            return null;
          }
        });
        if (pc != null)
          pc.IncrementBy(a_count);
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Sets the number of current calls of a specific PBX.
    /// </summary>
    /// <param name="a_pbxName">The name of the PBX.</param>
    /// <param name="a_count">The count.</param>
    public void SetSipGwCalls(string a_pbxName, int a_count)
    {
      try
      {
        if (!IsInitialized)
          return;

        var pc = m_pclSipGwCallCount.GetOrAdd(a_pbxName, name =>
        {
          // Create counter when it is not present

          lock (m_pclCounter)
          {
            if (!IsInitialized)
              return null;

            // These instances go into the SIP Gateway category (type 2), while the XCC setters
            // below use type 1.
            var counter = new CounterCreation(null, "SIP Gateway Calls", PerformanceCounterType.NumberOfItems32, name, 2);
            if (counter.Create())
            {
              m_pclCounter.Add(counter);
              return counter.Counter;
            }
            return null;
          }
        });
        if (pc != null)
          pc.RawValue = a_count;
      }
      catch (Exception) { }
    }
    /// <summary>
    /// Sets the number of current target jitter of a specific PBX.
    /// </summary>
    /// <param name="a_pbxName">The name of the PBX.</param>
    /// <param name="a_count">The count.</param>
    public void SetSipGwMaxJitter(string a_pbxName, int a_count)
    {
      try
      {
        if (!IsInitialized)
          return;

        var pc = m_pclSipGwMaxJitter.GetOrAdd(a_pbxName, name =>
        {
          // Create counter when it is not present

          lock (m_pclCounter)
          {
            if (!IsInitialized)
              return null;

            var counter = new CounterCreation(null, "SIP Gateway Max Jitter", PerformanceCounterType.NumberOfItems32, name, 2);
            if (counter.Create())
            {
              m_pclCounter.Add(counter);
              return counter.Counter;
            }
            return null;
          }
        });
        if (pc != null)
          pc.RawValue = a_count;
      }
      catch (Exception) { }
    }
    /// <summary>
    /// Sets the number of current target loss of a specific PBX.
    /// </summary>
    /// <param name="a_pbxName">The name of the PBX.</param>
    /// <param name="a_count">The count.</param>
    public void SetSipGwMaxLostAvg(string a_pbxName, int a_count)
    {
      try
      {
        if (!IsInitialized)
          return;

        var pc = m_pclSipGwMaxLostAvg.GetOrAdd(a_pbxName, name =>
        {
          // Create counter when it is not present

          lock (m_pclCounter)
          {
            if (!IsInitialized)
              return null;

            var counter = new CounterCreation(null, "SIP Gateway Max Average Packages Lost", PerformanceCounterType.NumberOfItems32, name, 2);
            if (counter.Create())
            {
              m_pclCounter.Add(counter);
              return counter.Counter;
            }
            return null;
          }
        });
        if (pc != null)
          pc.RawValue = a_count;
      }
      catch (Exception) { }
    }
    /// <summary>
    /// Sets the number of SIP sessions of a specific PBX.
    /// </summary>
    /// <param name="a_pbxName">The name of the PBX.</param>
    /// <param name="a_count">The count.</param>
    public void SetXccSipSessions(string a_pbxName, int a_count)
    {
      try
      {
        if (!IsInitialized)
          return;

        var pc = m_pclXccSipSessionsCount.GetOrAdd(a_pbxName, name =>
        {
          // Create counter when it is not present

          lock (m_pclCounter)
          {
            if (!IsInitialized)
              return null;

            var counter = new CounterCreation(null, "XCC SIP Sessions", PerformanceCounterType.NumberOfItems32, name, 1);
            if (counter.Create())
            {
              m_pclCounter.Add(counter);
              return counter.Counter;
            }
            return null;
          }
        });
        if (pc != null)
          pc.RawValue = a_count;
      }
      catch (Exception) { }
    }
    /// <summary>
    /// Sets the number of conference rooms of a specific PBX.
    /// </summary>
    /// <param name="a_pbxName">The name of the PBX.</param>
    /// <param name="a_count">The count.</param>
    public void SetXccConferenceRooms(string a_pbxName, int a_count)
    {
      try
      {
        if (!IsInitialized)
          return;

        var pc = m_pclXccConferenceRoomsCount.GetOrAdd(a_pbxName, name =>
        {
          // Create counter when it is not present

          lock (m_pclCounter)
          {
            if (!IsInitialized)
              return null;

            var counter = new CounterCreation(null, "XCC Conference Rooms", PerformanceCounterType.NumberOfItems32, name, 1);
            if (counter.Create())
            {
              m_pclCounter.Add(counter);
              return counter.Counter;
            }
            return null;
          }
        });
        if (pc != null)
          pc.RawValue = a_count;
      }
      catch (Exception) { }
    }
    /// <summary>
    /// Sets the number of conference member of a specific PBX.
    /// </summary>
    /// <param name="a_pbxName">The name of the PBX.</param>
    /// <param name="a_count">The count.</param>
    public void SetXccConferenceMember(string a_pbxName, int a_count)
    {
      try
      {
        if (!IsInitialized)
          return;

        var pc = m_pclXccConferenceMemberCount.GetOrAdd(a_pbxName, name =>
        {
          // Create counter when it is not present

          lock (m_pclCounter)
          {
            if (!IsInitialized)
              return null;

            var counter = new CounterCreation(null, "XCC Conference Member", PerformanceCounterType.NumberOfItems32, name, 1);
            if (counter.Create())
            {
              m_pclCounter.Add(counter);
              return counter.Counter;
            }
            return null;
          }
        });
        if (pc != null)
          pc.RawValue = a_count;
      }
      catch (Exception) { }
    }
    /// <summary>
    /// Sets the number of active conference member of a specific PBX.
    /// </summary>
    /// <param name="a_pbxName">The name of the PBX.</param>
    /// <param name="a_count">The count.</param>
    public void SetXccConferenceActiveMember(string a_pbxName, int a_count)
    {
      try
      {
        if (!IsInitialized)
          return;

        var pc = m_pclXccConferenceMemberActiveCount.GetOrAdd(a_pbxName, name =>
        {
          // Create counter when it is not present

          lock (m_pclCounter)
          {
            if (!IsInitialized)
              return null;

            var counter = new CounterCreation(null, "XCC Conference Member Active", PerformanceCounterType.NumberOfItems32, name, 1);
            if (counter.Create())
            {
              m_pclCounter.Add(counter);
              return counter.Counter;
            }
            return null;
          }
        });
        if (pc != null)
          pc.RawValue = a_count;
      }
      catch (Exception) { }
    }
    /// <summary>
    /// Increments summed time in ms for a specific line service method.
    /// </summary>
    /// <param name="a_method">The method identifier.</param>
    /// <param name="a_time">The ms to be added.</param>
    public void IncLineServiceWaitTime(string a_method, TimeSpan a_time)
    {
      try
      {
        if (!IsInitialized)
          return;

        var pc = m_pclLineServiceWaitTime.GetOrAdd(a_method, name =>
        {
          // Create counter when it is not present

          lock (m_pclCounter)
          {
            if (!IsInitialized)
              return null;

            var counter = new CounterCreation(null, "Line service wait time (ms)", PerformanceCounterType.NumberOfItems64, name);
            if (counter.Create())
            {
              m_pclCounter.Add(counter);
              return counter.Counter;
            }
            return null;
          }
        });
        // The cast truncates fractions of a millisecond, so 1.9 ms adds 1. TimeSpan.Zero adds 0
        // and only forces the instance to exist. A negative TimeSpan lowers the sum.
        if (pc != null)
          pc.IncrementBy((long)a_time.TotalMilliseconds);
      }
      catch (Exception) { }
    }
    #endregion
  }
}
