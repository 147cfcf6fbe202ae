/*
 * Lets a connected user change, list and be notified about their telephony authentications, which
 * are kept by the virtual line manager. OnInit must succeed first, because it sets UserGuid, and
 * every other call uses UserGuid. ChangeAuthentication either fakes a result as the Simulate
 * option asks, or asks the manager to update the authentication. If the update reports a change
 * with status Unknown or Success, it registers a pair of completion sources in a static dictionary
 * keyed by user and account. It then awaits a start signal and then a finish signal, each with its
 * own timeout. StartAuthentication and FinishAuthentication complete those sources, and
 * EndChangeAuthentication removes and cancels them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Telephony.Authentication;
using CALBEREL.Atlas.Telephony.Config;

namespace CALBEREL.Atlas.Telephony
{
  public class TelephonyUserService : ITelephonyUserService, IATConnectionServerControlEvents
  {
    /// <summary>
    /// UserGuid stays unset here; OnInit assigns it when the client connects.
    /// </summary>
    public TelephonyUserService(IATConnectionClientControl a_clientControl, ATCallbackContractWrapper<ITelephonyUserServiceCallback> a_callback)
    {
      ClientControl = a_clientControl;
      Callback = a_callback;
    }

    public ATGuid UserGuid { get; private set; }
    public TelephonyModuleInfo Root { get; set; }

    public async Task<(ATTChangeAuthenticationResult,ATTAuthentication)> ChangeAuthentication(string a_account, string a_password, bool? a_skip, string a_options)
    {
      // The Simulate option picks the path: 1 adds or updates a DLAN authentication, 2 deletes it,
      // and 3 runs the real update, then overwrites it after five seconds. Any other value runs
      // the real update, but the callback only waits when the value is 0.
      var simulate = ATTCltRoot.GetOptionInt(a_options, "Simulate", 0);
      // The password is masked so that only its presence reaches the trace log.
      var pwd = string.IsNullOrEmpty(a_password) ? "<empty>" : "***";
      Log.Security.TRACE(() => $"[{Services.GetUserDisplayName(UserGuid)}] Begin account={a_account}, pwd={pwd}, skip={a_skip}, simulate={simulate}");

      ATTAuthenticationStatus? skip = null;
      (bool,ATTAuthentication)? ret = null;
      // The result stays Unknown on the simulated paths 1, 2 and 3; only the real path sets
      // StartTimeout, Success or Failed.
      var res = ATTChangeAuthenticationResult.Unknown;
      if (simulate == 1)
      {
        var skipInt = ATTCltRoot.GetOptionInt(a_options, "SimulateStatus", 0);
        // A SimulateStatus of 0 or less leaves skip null, so no status is passed.
        if (skipInt > 0)
        {
          skip = (ATTAuthenticationStatus)skipInt;
        }
        ret = TelephonyConfigManager.Instance.VirtualLineManager.AddOrUpdateAuthentication(UserGuid, a_account, ATTPBXType.DLAN.ToAuthenticationProviderInfo(), skip, 3);
      }
      else if (simulate == 2)
      {
        TelephonyConfigManager.Instance.VirtualLineManager.DeleteAuthentication(UserGuid, a_account, new[] { ATTPBXType.DLAN.ToAuthenticationProviderInfo() });
        ret = (true, null); // deleted = true
      }
      else
      {
        // true maps to Suspended and false to Unknown; null passes no status at all.
        if (a_skip != null)
          skip = a_skip == true ? ATTAuthenticationStatus.Suspended : ATTAuthenticationStatus.Unknown;

        (TaskCompletionSource<bool>, TaskCompletionSource<ATTAuthentication>)? wait = null;
        try
        {
          // Add authentication or update status
          ret = TelephonyConfigManager.Instance.VirtualLineManager.UpdateAuthentication(UserGuid, a_account, a_password, skip, (changed) =>
          {
            // Delay while authentication is non-blocking: does not wait for real authentication
            if (simulate == 0 && changed.Item1)
            {
              // Only Unknown or Success statuses are waited on; any other changed status leaves
              // wait null, so the result is Failed.
              if (changed.Item2.Status == ATTAuthenticationStatus.Unknown || changed.Item2.Status == ATTAuthenticationStatus.Success)
              {
                // wait is read right after UpdateAuthentication returns, so only a callback that
                // ran by then leads to the waiting branch.
                wait = BeginChangeAuthentication(UserGuid, changed.Item2);
              }
            }
          });
          Log.Security.TRACE(() => $"[{Services.GetUserDisplayName(UserGuid)}] Update wait={wait != null}, {ret}");
          if (simulate == 3)
          {
            // simulate-wait
            await Task.Delay(5000).ConfigureAwait(false);
            skip = (ATTAuthenticationStatus)ATTCltRoot.GetOptionInt(a_options, "SimulateStatus", 1);
            ret = TelephonyConfigManager.Instance.VirtualLineManager.AddOrUpdateAuthentication(UserGuid, a_account, ATTPBXType.DLAN.ToAuthenticationProviderInfo(), skip, 3);
          }
          else
          {
            if (wait != null)
            {
              // Wait for registration start (without password)
              res = ATTChangeAuthenticationResult.StartTimeout;
              // WhenAny returns the task that finished first. If the delay wins, it is a plain
              // Task, so the cast below yields null and the start counts as timed out.
              var startingTask = await Task.WhenAny(wait.Value.Item1.Task, Task.Delay(ConfigServices.AuthenticationStartTimeout)).ConfigureAwait(false);
              var starting = startingTask as Task<bool>;
              // A start signal of false (see StartAuthentication) is handled like a timeout, and
              // res stays StartTimeout.
              if (starting != null && starting.Result) // timeout not reached
              {
                // Wait for registration end (with password)
                var finishing = await Task.WhenAny(wait.Value.Item2.Task, Task.Delay(ConfigServices.AuthenticationFinishTimeout)).ConfigureAwait(false);
                // If the finish wait times out, res stays StartTimeout and ret keeps the value
                // from the update.
                if (finishing is Task<ATTAuthentication> finishingResult && finishingResult.Result != null)
                {
                  res = ATTChangeAuthenticationResult.Success;
                  ret = (true, finishingResult.Result);
                }
                else
                {
                  Log.Security.TRACE(() => $"[{Services.GetUserDisplayName(UserGuid)}] Timeout while finishing");
                }
              }
              else
              {
                Log.Security.TRACE(() => $"[{Services.GetUserDisplayName(UserGuid)}] Timeout while starting: {starting?.Result}");
              }
              // The key depends only on user and account, so the finished authentication and the
              // updated one map to the same pending entry.
              EndChangeAuthentication(UserGuid, ret.Value.Item2);
            }
            else
            {
              res = ATTChangeAuthenticationResult.Failed;
            }
          }
        }
        catch (Exception ex)
        {
          Log.Security.ERROR(() => $"[{Services.GetUserDisplayName(UserGuid)}] Exception {ex}");
          // The pending entry is cleaned up only if one was registered and an authentication is
          // known, and then the exception is rethrown.
          if (wait != null && ret != null) EndChangeAuthentication(UserGuid, ret.Value.Item2);
          throw;
        }
      }
      AddProviderInfo(ret.Value.Item2);
      Log.Security.TRACE(() => $"[{Services.GetUserDisplayName(UserGuid)}] Return {res}, {ret}");
      return (res, ret.Value.Item2);
    }

    public void EnableAuthenticationEvents(bool a_enable, string a_options)
    {
      // RaiseOnAuthenticationChanged checks this flag; registering with Root is what allows this
      // proxy to be notified.
      m_enableAuthenticationEvents = a_enable;
      if (a_enable)
      {
        Root.AddUserServiceProxy(this);
      }
      else
      {
        Root.RemoveUserServiceProxy(this);
      }
    }

    public Task<List<ATTAuthentication>> GetAuthenticationsAsync(bool a_filterUnused, string a_options)
    {
      var auth = TelephonyConfigManager.Instance.VirtualLineManager.GetAuthentications(UserGuid);
      // A null list from the manager becomes an empty list, not null.
      if (auth == null) return Task.FromResult(new List<ATTAuthentication>());

      List<ATTAuthentication> ret = null;
      if (a_filterUnused)
      {
        // Filtering drops the entries whose status is still Unknown.
        ret = auth.Where(x => x.Status != ATTAuthenticationStatus.Unknown).ToList();
      }
      else
      {
        ret = auth.ToList();
      }
      AddProviderInfo(ret);
      return Task.FromResult(ret);
    }

    private static readonly ATTAuthentication[] m_emptyAuthentications = new ATTAuthentication[] { };

    /**
     * Connection
     */

    public bool OnInit(IATConnectionClientControl a_client)
    {
      // A connection the loader refuses returns false, but an identity with an empty user guid
      // throws instead.
      if (!ATLoaderServices.IsClientConnectAllowed(Root, a_client))
      {
        return false;
      }
      UserGuid = ATAuthenticationServices.ClientIdentity.UserGuid;
      if (UserGuid.IsEmptyGuid)
      {
        throw new InvalidOperationException("Authentication failed");
      }
      return true;
    }

    public void OnDispose(IATConnectionClientControl a_client, ATClientDisconnectReason a_reason)
    {
      // The proxy is removed even if events were never enabled.
      Root.RemoveUserServiceProxy(this);
    }

    internal void RaiseOnAuthenticationChanged()
    {
      // Any exception, including one from the client callback, is swallowed, so it never reaches
      // the caller.
      try
      {
        if (!m_enableAuthenticationEvents)
          return;
        var auth = TelephonyConfigManager.Instance.VirtualLineManager.GetAuthentications(UserGuid);
        if (auth == null)
          Callback.Interface.OnAuthenticationsChanged(new List<ATTAuthentication>());
        else
        {
          AddProviderInfo(auth);
          Callback.Interface.OnAuthenticationsChanged(auth.ToList());
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// This params overload lets single authentications use the same enrichment loop.
    /// </summary>
    private void AddProviderInfo(params ATTAuthentication[] a_authentications)
    {
      AddProviderInfo((IEnumerable<ATTAuthentication>)a_authentications);
    }

    private void AddProviderInfo(IEnumerable<ATTAuthentication> a_authentications)
    {
      if (a_authentications == null)
        return;
      // Errors during enrichment are swallowed, and the authentications keep whatever fields were
      // already set.
      try
      {
        foreach (var auth in a_authentications)
        {
          var x = auth.ToPBXType();
          if (x != ATTPBXType.None)
          {
            if (x == ATTPBXType.DLAN)
            {
              auth.ProviderDisplayName = DLAN_ProviderDisplayName;
              auth.ExternalLogin = DLAN_ExternalLogin;
              // An account that matches the pattern, ignoring case, is cut down to the text before
              // its domain suffix; Regex.Replace returns any other account unchanged.
              auth.AccountDisplayName = DLAN_ConvertAccount.Replace(auth.Account, "${Account}");
            }
          }
        }
      }
      catch
      {
      }
    }

    /**
     * Internal functions for async operations
     */

    private static string CreateAuthenticationKey(ATGuid a_userGuid, ATTAuthentication a_authentication)
    {
      return CreateAuthenticationKey(a_userGuid, a_authentication?.Account);
    }
    private static string CreateAuthenticationKey(ATGuid a_userGuid, string a_account)
    {
      // The key has the form "userGuid|account"; a null authentication gives a key with an empty
      // account part.
      return $"{a_userGuid}|{a_account}";
    }

    private static (TaskCompletionSource<bool>, TaskCompletionSource<ATTAuthentication>) BeginChangeAuthentication(ATGuid a_userGuid, ATTAuthentication a_authentication)
    {
      if (a_authentication == null)
        throw new ArgumentNullException(nameof(a_authentication));

      var key = CreateAuthenticationKey(a_userGuid, a_authentication);
      // If a key is already registered, its old sources are canceled and replaced, so only the
      // newest request for that user and account gets the signals.
      var ret = m_pendingAuthentications.AddOrUpdate(key, (k) =>
      {
        return (new TaskCompletionSource<bool>(), new TaskCompletionSource<ATTAuthentication>());

      }, (k, a) =>
      {
        // Cancel pending authentication request (shouldn't occur)
        a.Item1.TrySetCanceled();
        a.Item2.TrySetCanceled();
        return (new TaskCompletionSource<bool>(), new TaskCompletionSource<ATTAuthentication>());
      });
      return ret;
    }

    private static void EndChangeAuthentication(ATGuid a_userGuid, ATTAuthentication a_authentication)
    {
      if (a_authentication == null)
        return;
      var key = CreateAuthenticationKey(a_userGuid, a_authentication);
      // The entry is removed before being canceled, so later Start or Finish calls find nothing to
      // complete.
      if (m_pendingAuthentications.TryRemove(key, out var ret))
      {
        // Cancel pending authentication request
        ret.Item1.TrySetCanceled();
        ret.Item2.TrySetCanceled();
      }
    }

    internal static void StartAuthentication(ATGuid a_userGuid, IEnumerable<ATTAuthentication> a_authentications, bool a_started)
    {
      if (a_authentications == null)
        return;

      foreach (var auth in a_authentications)
      {
        var key = CreateAuthenticationKey(a_userGuid, auth);
        // Only accounts with a registered waiter are signalled; the others in the list are
        // skipped.
        if (m_pendingAuthentications.TryGetValue(key, out var changing))
        {
          changing.Item1.TrySetResult(a_started);
        }
      }
    }

    internal static void FinishAuthentication(ATGuid a_userGuid, ATTAuthentication a_authentication)
    {
      if (a_authentication == null)
        return;

      var key = CreateAuthenticationKey(a_userGuid, a_authentication);
      if (m_pendingAuthentications.TryGetValue(key, out var changing))
      {
        // Finish also completes the start source, so a finish that arrives first still releases
        // both waits. TrySetResult ignores sources that are already completed.
        changing.Item1.TrySetResult(true);
        changing.Item2.TrySetResult(a_authentication);
      }
    }

    /**
     * Support for external login
     */

    private static readonly Uri DLAN_ExternalLogin = new Uri("https://myportal.deutschland-lan.de/");
    private static readonly Regex DLAN_ConvertAccount = new Regex("^(?<Account>.*)@deutschland-lan.de$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private const string DLAN_ProviderDisplayName = "Deutschland LAN CloudPBX";

    /// <summary>
    /// Static, so it is shared by every service instance; entries live from
    /// BeginChangeAuthentication until EndChangeAuthentication or a replacing call.
    /// </summary>
    private static readonly ConcurrentDictionary<string, (TaskCompletionSource<bool>, TaskCompletionSource<ATTAuthentication>)> m_pendingAuthentications = new ConcurrentDictionary<string, (TaskCompletionSource<bool>, TaskCompletionSource<ATTAuthentication>)>();

    private readonly IATConnectionClientControl ClientControl;
    private readonly ATCallbackContractWrapper<ITelephonyUserServiceCallback> Callback;

    private bool m_enableAuthenticationEvents;
  }
}
