using System.Resources;
using CALBEREL.Atlas.Resource;

namespace CALBEREL.Atlas.Telephony
{
  internal sealed partial class ResX
  {
    /// <summary>
    /// Wird verwendet als Initialwert von ACallState.
    /// </summary>
    public static ATResourceString Ids_Ex_call_IdleObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_call_Idle"); } }

    /// <summary>
    /// Telephony Ausnahmezustand: Versionskonflikt zwischen Server {0} und Client {1}.
    /// {0} = Version von Telephony Service
    /// {1} = Version von Telephony Client
    /// </summary>
    /// _locID_text="{0}.ids_ex_clt_TelephonyVersionInvalidObj" loc_id="clt_TelephonyVersion"
    public static string Ids_Ex_clt_TelephonyVersionInvalid(object arg0, object arg1)
    {
      // The arguments are positional: the server version goes first into {0} and the client
      // version second into {1}. Swapping them reports the versions the wrong way round. The table
      // name and key must stay identical to those in Ids_Ex_clt_TelephonyVersionInvalidObj, or the
      // immediate string and the ATResourceString would show different texts.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_clt_TelephonyVersionInvalid", new object[] { arg0, arg1 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: Versionskonflikt zwischen Server {0} und Client {1}.
    /// {0} = Version von Telephony Service
    /// {1} = Version von Telephony Client
    /// </summary>
    public static ATResourceString Ids_Ex_clt_TelephonyVersionInvalidObj(object arg0, object arg1) { return new ATResourceString("TelephonyCltExport", "ids_ex_clt_TelephonyVersionInvalid", new object[] { arg0, arg1 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: Interner Fehler; Funktionskennung {0}
    /// {0} = Funktionskennung; Diese dient uns zur Fehlersuche im Telephony-Server!
    /// </summary>
    /// _locID_text="{0}.ids_ex_InternalErrorFunctionObj" loc_id="InternalErrorFunction"
    public static string Ids_Ex_InternalErrorFunction(object arg0)
    {
      // Each string method in this class formats immediately on every call. The matching Obj
      // method passes the same table name, key and argument array to a new ATResourceString
      // instead of formatting here. Any change to a key or to the argument order must be made in
      // both members of the pair.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_InternalErrorFunction", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: Interner Fehler; Funktionskennung {0}
    /// {0} = Funktionskennung; Diese dient uns zur Fehlersuche im Telephony-Server!
    /// </summary>
    public static ATResourceString Ids_Ex_InternalErrorFunctionObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_InternalErrorFunction", new object[] { arg0 }); }

    /// <summary>
    /// Verbindung mit Telephony Service fehlgeschlagen. Bitte prüfen Sie die Netzwerkverbindung oder den Status des Services. Möglicherweise ist der Dienst momentan nicht verfügbar. {0}
    /// {0} - = Fehlertext
    /// </summary>
    /// _locID_text="{0}.ids_ex_clt_TcpConnectFailedObj" loc_id="clt_TcpConnectFailed"
    public static string Ids_Ex_clt_TcpConnectFailed(object arg0)
    {
      // The error text in arg0 is appended after the fixed advice sentences. A new array is built
      // on every call, so no argument array is shared between calls.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_clt_TcpConnectFailed", new object[] { arg0 });
    }

    /// <summary>
    /// Verbindung mit Telephony Service fehlgeschlagen. Bitte prüfen Sie die Netzwerkverbindung oder den Status des Services. Möglicherweise ist der Dienst momentan nicht verfügbar. {0}
    /// {0} - = Fehlertext
    /// </summary>
    public static ATResourceString Ids_Ex_clt_TcpConnectFailedObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_clt_TcpConnectFailed", new object[] { arg0 }); }

    /// <summary>
    /// Die Verbindung mit Telephony Service fehlgeschlagen. Die Daten zum Kontakt mit dem Service sind nicht korrekt konfiguriert.
    /// </summary>
    /// _locID_text="ids_ex_clt_TcpReadFailed" loc_id="clt_TcpReadFailed"
    public static string Ids_Ex_clt_TcpReadFailed { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_clt_TcpReadFailed"); } }

    /// <summary>
    /// Die Verbindung mit Telephony Service fehlgeschlagen. Die Daten zum Kontakt mit dem Service sind nicht korrekt konfiguriert.
    /// </summary>
    public static ATResourceString Ids_Ex_clt_TcpReadFailedObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_clt_TcpReadFailed"); } }
    
    /// <summary>
    /// Telephony Ausnahmezustand: Bereits aufgerufen; Funktionskennung {0}
    /// {0} = Funktionskennung; Diese dient uns zur Fehlersuche im Telephony-Server!
    /// </summary>
    /// _locID_text="{0}.ids_ex_AlreadyCalledFunctionObj" loc_id="AlreadyCalledFunction"
    public static string Ids_Ex_AlreadyCalledFunction(object arg0)
    {
      // arg0 is the function identifier, which the summary reserves for troubleshooting in the
      // Telephony server. Pass the identifier itself rather than a translated text so it stays
      // searchable.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_AlreadyCalledFunction", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: Bereits aufgerufen; Funktionskennung {0}
    /// {0} = Funktionskennung; Diese dient uns zur Fehlersuche im Telephony-Server!
    /// </summary>
    public static ATResourceString Ids_Ex_AlreadyCalledFunctionObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_AlreadyCalledFunction", new object[] { arg0 }); }
    
    /// <summary>
    /// Telephony Ausnahmezustand: Falscher Status; Funktionskennung {0}
    /// {0} = Funktionskennung; Diese dient uns zur Fehlersuche im Telephony-Server!
    /// </summary>
    /// _locID_text="{0}.ids_ex_InvalidStateFunctionObj" loc_id="InvalidStateFunction"
    public static string Ids_Ex_InvalidStateFunction(object arg0)
    {
      // This uses the same single-identifier layout as Ids_Ex_AlreadyCalledFunction, under a
      // separate key for an operation attempted in the wrong state.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_InvalidStateFunction", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: Falscher Status; Funktionskennung {0}
    /// {0} = Funktionskennung; Diese dient uns zur Fehlersuche im Telephony-Server!
    /// </summary>
    public static ATResourceString Ids_Ex_InvalidStateFunctionObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_InvalidStateFunction", new object[] { arg0 }); }

    
    /// <summary>
    /// Verbindung zum Telephony Service unterbrochen. Die Verbindung wird automatisch wiederhergestellt sobald der Dienst erreichbar ist.
    /// </summary>
    /// _locID_text="ids_ex_Disconnected" loc_id="Disconnected"
    public static string Ids_Ex_Disconnected { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_Disconnected"); } }

    /// <summary>
    /// Verbindung zum Telephony Service unterbrochen. Die Verbindung wird automatisch wiederhergestellt sobald der Dienst erreichbar ist.
    /// </summary>
    public static ATResourceString Ids_Ex_DisconnectedObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_Disconnected"); } }

    /// <summary>
    /// Telephony Ausnahmezustand: Die Telefonleitung ist geschlossen.
    /// </summary>
    /// _locID_text="ids_ex_LineClosed" loc_id="LineClosed"
    public static string Ids_Ex_LineClosed { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_LineClosed"); } }

    /// <summary>
    /// Telephony Ausnahmezustand: Die Telefonleitung ist geschlossen.
    /// </summary>
    public static ATResourceString Ids_Ex_LineClosedObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_LineClosed"); } }
    
    /// <summary>
    /// Die Telefonleitung ist nicht gültig.
    /// </summary>
    /// _locID_text="ids_ex_LineInvalid" loc_id="LineInvalid"
    public static string Ids_Ex_LineInvalid { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_LineInvalid"); } }

    /// <summary>
    /// Die Telefonleitung ist nicht gültig.
    /// </summary>
    public static ATResourceString Ids_Ex_LineInvalidObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_LineInvalid"); } }
    
    /// <summary>
    /// Die Telefonie Funktion wird von der Telefonleitung nicht unterstützt.
    /// </summary>
    /// _locID_text="ids_ex_LineFeature" loc_id="LineFeature"
    public static string Ids_Ex_LineFeature { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_LineFeature"); } }

    /// <summary>
    /// Die Telefonie Funktion wird von der Telefonleitung nicht unterstützt.
    /// </summary>
    public static ATResourceString Ids_Ex_LineFeatureObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_LineFeature"); } }

    /// <summary>
    /// Die Telefonie Funktion Typ wird von der Telefonleitung nicht unterstützt.
    /// </summary>
    /// _locID_text="ids_ex_LineFeatureType" loc_id="LineFeatureType"
    public static string Ids_Ex_LineFeatureType { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_LineFeatureType"); } }

    /// <summary>
    /// Die Telefonie Funktion Typ wird von der Telefonleitung nicht unterstützt.
    /// </summary>
    public static ATResourceString Ids_Ex_LineFeatureTypeObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_LineFeatureType"); } }

    /// <summary>
    /// Aktiver Anruf: {0}, Ziel: {1}
    /// </summary>
    /// _locID_text="ids_ex_call_CallInfo" loc_id="call_CallInfo"
    public static string Ids_Ex_call_CallInfo { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_call_CallInfo"); } }

    /// <summary>
    /// Aktiver Anruf: {0}, Ziel: {1}
    /// </summary>
    public static ATResourceString Ids_Ex_call_CallInfoObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_call_CallInfo"); } }

    /// <summary>
    /// Telephony Ausnahmezustand: Die Virtuelle Telefonleitung ist nicht richtig initalisiert.
    /// </summary>
    /// _locID_text="ids_ex_VirtualLineInvalid" loc_id="VirtualLineInvalid"
    public static string Ids_Ex_VirtualLineInvalid { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_VirtualLineInvalid"); } }

    /// <summary>
    /// Telephony Ausnahmezustand: Die Virtuelle Telefonleitung ist nicht richtig initalisiert.
    /// </summary>
    public static ATResourceString Ids_Ex_VirtualLineInvalidObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_VirtualLineInvalid"); } }

    /// <summary>
    /// Telephony Ausnahmezustand: Die Virtuelle Telefonleitung ist nicht richtig de-initalisiert.
    /// </summary>
    /// _locID_text="ids_ex_VirtualLineDeinitialized" loc_id="VirtualLineDeinitialized"
    public static string Ids_Ex_VirtualLineDeinitialized { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_VirtualLineDeinitialized"); } }

    /// <summary>
    /// Telephony Ausnahmezustand: Die Virtuelle Telefonleitung ist nicht richtig de-initalisiert.
    /// </summary>
    public static ATResourceString Ids_Ex_VirtualLineDeinitializedObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_VirtualLineDeinitialized"); } }
    

    /// <summary>
    /// Telephony Ausnahmezustand: Die Aktion ist fehlgeschlagen.
    /// </summary>
    /// _locID_text="ids_ex_sec_Failed" loc_id="sec_Failed"
    public static string Ids_Ex_sec_Failed { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_sec_Failed"); } }

    /// <summary>
    /// Telephony Ausnahmezustand: Die Aktion ist fehlgeschlagen.
    /// </summary>
    public static ATResourceString Ids_Ex_sec_FailedObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_sec_Failed"); } }

    /// <summary>
    /// Telephony Ausnahmezustand: Die Aktion ist nicht zulässig.
    /// </summary>
    /// _locID_text="ids_ex_sec_Authentication" loc_id="sec_Authorisation"
    public static string Ids_Ex_sec_Authentication { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_sec_Authentication"); } }

    /// <summary>
    /// Telephony Ausnahmezustand: Die Aktion ist nicht zulässig.
    /// </summary>
    public static ATResourceString Ids_Ex_sec_AuthenticationObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_sec_Authentication"); } }

    /// <summary>
    /// Telephony Ausnahmezustand: DialParam Einstellung '{0}' ungültig
    /// {0} = Name der DialParam Konfiguration
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_DialParamInvalidObj" loc_id="config_DialParamInvalid"
    public static string Ids_Ex_config_DialParamInvalid(object arg0)
    {
      // arg0 is the name of the DialParam setting and appears in quotes in the text.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_DialParamInvalid", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: DialParam Einstellung '{0}' ungültig
    /// {0} = Name der DialParam Konfiguration
    /// </summary>
    public static ATResourceString Ids_Ex_config_DialParamInvalidObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_DialParamInvalid", new object[] { arg0 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: DialParam Konfiguration '{0}' ungültig. '{1}'
    /// {0} = Name der DialParam Konfiguration
    /// {1} = Konfigurationsname mit fehlerhaftem Input
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_DialParamConfigDataInvalidObj" loc_id="config_DialParamConfigDataInvalid"
    public static string Ids_Ex_config_DialParamConfigDataInvalid(object arg0, object arg1)
    {
      // According to the summary, {0} is the DialParam configuration name and {1} is the entry
      // with the faulty input. Ids_Ex_config_DialParamConfigDataFailed puts these two the other
      // way round, in {2} and {0}.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_DialParamConfigDataInvalid", new object[] { arg0, arg1 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: DialParam Konfiguration '{0}' ungültig. '{1}'
    /// {0} = Name der DialParam Konfiguration
    /// {1} = Konfigurationsname mit fehlerhaftem Input
    /// </summary>
    public static ATResourceString Ids_Ex_config_DialParamConfigDataInvalidObj(object arg0, object arg1) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_DialParamConfigDataInvalid", new object[] { arg0, arg1 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: DialParam Konfiguration '{0}' fehlgeschlagen.
    /// '{1}' ist unter '{2}' nicht zulässig '{3}'
    /// {0} = Konfigurationsname mit fehlerhaftem Input
    /// {1} = Wert, der in Konfiguration nicht zulässig ist
    /// {2} = Name der DialParam Konfiguration
    /// {3} = Beschreibung des Fehlers
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_DialParamConfigDataFailedObj" loc_id="config_DialParamConfigDataFailed"
    public static string Ids_Ex_config_DialParamConfigDataFailed(object arg0, object arg1, object arg2, object arg3)
    {
      // The four values fill {0} to {3} in exactly this order. According to the summary, {0} is
      // the entry with the faulty input and {2} is the DialParam configuration name. That is the
      // reverse of Ids_Ex_config_DialParamConfigDataInvalid, where the configuration name comes
      // first, so callers switching between the two messages must reorder their arguments.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_DialParamConfigDataFailed", new object[] { arg0, arg1, arg2, arg3 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: DialParam Konfiguration '{0}' fehlgeschlagen.
    /// '{1}' ist unter '{2}' nicht zulässig '{3}'
    /// {0} = Konfigurationsname mit fehlerhaftem Input
    /// {1} = Wert, der in Konfiguration nicht zulässig ist
    /// {2} = Name der DialParam Konfiguration
    /// {3} = Beschreibung des Fehlers
    /// </summary>
    public static ATResourceString Ids_Ex_config_DialParamConfigDataFailedObj(object arg0, object arg1, object arg2, object arg3) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_DialParamConfigDataFailed", new object[] { arg0, arg1, arg2, arg3 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: DialParam '{0}' Einstellung '{1}' fehlgeschlagen
    /// {0} = Name des DialParam-Objekts, das nicht angelegt werden konnte
    /// {1} = Name der DialParam Konfiguration, der das DialParam-Objekt zugeordnet werden sollte
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_DialParamFailedObj" loc_id="config_DialParamFailed"
    public static string Ids_Ex_config_DialParamFailed(object arg0, object arg1)
    {
      // {0} is the DialParam object that could not be created and {1} the configuration it was to
      // be assigned to. Swapping them would name the configuration as the failed object.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_DialParamFailed", new object[] { arg0, arg1 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: DialParam '{0}' Einstellung '{1}' fehlgeschlagen
    /// {0} = Name des DialParam-Objekts, das nicht angelegt werden konnte
    /// {1} = Name der DialParam Konfiguration, der das DialParam-Objekt zugeordnet werden sollte
    /// </summary>
    public static ATResourceString Ids_Ex_config_DialParamFailedObj(object arg0, object arg1) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_DialParamFailed", new object[] { arg0, arg1 }); }

    

    /// <summary>
    /// Telephony Client Laufzeitdiagnose: Telephony Client: Fehler bei Kontaktaufnahme mit Telephony Service.
    /// {0} = Fehlertext
    /// </summary>
    /// _locID_text="{0}.ids_log_clt_RemotingFailedObj" loc_id="clt_RemotingFailed"
    public static string Ids_Log_clt_RemotingFailed(object arg0)
    {
      // Keys with the "ids_log_" prefix are runtime diagnostics rather than exception texts. arg0
      // carries the error text from the failed contact with the service.
      return ATResourceServices.Format("TelephonyCltExport", "ids_log_clt_RemotingFailed", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Client Laufzeitdiagnose: Telephony Client: Fehler bei Kontaktaufnahme mit Telephony Service.
    /// {0} = Fehlertext
    /// </summary>
    public static ATResourceString Ids_Log_clt_RemotingFailedObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_log_clt_RemotingFailed", new object[] { arg0 }); }
    

    /// <summary>
    /// Telephony Client Laufzeitdiagnose: Telephony Client: Fehler beim Senden des Keep-Alive an Service.
    /// </summary>
    /// _locID_text="ids_log_clt_KeepAliveFailed" loc_id="clt_KeepAliveFailed"
    public static string Ids_Log_clt_KeepAliveFailed { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_log_clt_KeepAliveFailed"); } }

    /// <summary>
    /// Telephony Client Laufzeitdiagnose: Telephony Client: Fehler beim Senden des Keep-Alive an Service.
    /// </summary>
    public static ATResourceString Ids_Log_clt_KeepAliveFailedObj { get { return new ATResourceString("TelephonyCltExport", "ids_log_clt_KeepAliveFailed"); } }

    

    /// <summary>
    /// Telephony Client Laufzeitdiagnose: Telephony Client: AutoReconnect
    /// Neuer Kontakt mit Dienst hergestellt.
    /// </summary>
    /// _locID_text="ids_log_clt_AutoReconnect" loc_id="clt_AutoReconnect"
    public static string Ids_Log_clt_AutoReconnect { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_log_clt_AutoReconnect"); } }

    /// <summary>
    /// Telephony Client Laufzeitdiagnose: Telephony Client: AutoReconnect
    /// Neuer Kontakt mit Dienst hergestellt.
    /// </summary>
    public static ATResourceString Ids_Log_clt_AutoReconnectObj { get { return new ATResourceString("TelephonyCltExport", "ids_log_clt_AutoReconnect"); } }

    

    /// <summary>
    /// Telephony Client Laufzeitdiagnose: Telephony Client: AutoReconnect Verbindung zu Dienst unterbrochen.
    /// {0} = Fehlertext
    /// </summary>
    /// _locID_text="{0}.ids_log_clt_AutoReconnectFailedObj" loc_id="clt_AutoReconnectFailed"
    public static string Ids_Log_clt_AutoReconnectFailed(object arg0)
    {
      // arg0 is the error text of the interruption. The success case, Ids_Log_clt_AutoReconnect,
      // has its own key without arguments.
      return ATResourceServices.Format("TelephonyCltExport", "ids_log_clt_AutoReconnectFailed", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Client Laufzeitdiagnose: Telephony Client: AutoReconnect Verbindung zu Dienst unterbrochen.
    /// {0} = Fehlertext
    /// </summary>
    public static ATResourceString Ids_Log_clt_AutoReconnectFailedObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_log_clt_AutoReconnectFailed", new object[] { arg0 }); }
    
    /// <summary>
    /// Telephony Client Laufzeitdiagnose: Telephony Client: Fehler in einem EventHandler.
    /// {0} = Fehlertext
    /// </summary>
    /// _locID_text="{0}.ids_log_clt_EventHandlerObj" loc_id="clt_EventHandler"
    public static string Ids_Log_clt_EventHandler(object arg0)
    {
      // arg0 is the error text of the exception raised inside an event handler.
      return ATResourceServices.Format("TelephonyCltExport", "ids_log_clt_EventHandler", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Client Laufzeitdiagnose: Telephony Client: Fehler in einem EventHandler.
    /// {0} = Fehlertext
    /// </summary>
    public static ATResourceString Ids_Log_clt_EventHandlerObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_log_clt_EventHandler", new object[] { arg0 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: Konfiguration konnte nicht gelesen werden!
    /// </summary>
    /// _locID_text="ids_ex_QueryConfig" loc_id="config_QueryConfig"
    public static string Ids_Ex_QueryConfig { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_QueryConfig"); } }

    /// <summary>
    /// Telephony Ausnahmezustand: Konfiguration konnte nicht gelesen werden!
    /// </summary>
    public static ATResourceString Ids_Ex_QueryConfigObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_QueryConfig"); } }
    
    /// <summary>
    /// Telephony Ausnahmezustand: Fehler beim Parsen der Konfiguration '{0}' - Fehler: '{1}'
    /// </summary>
    /// _locID_text="{0}.ids_ex_ParseStreamCfgObj" loc_id="config_kConfig"
    public static string Ids_Ex_ParseStreamCfg(object arg0, object arg1)
    {
      // {0} is the name of the configuration being parsed and {1} the parser's error text. Both
      // are quoted in the message, so pass the plain name rather than a preformatted sentence.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_ParseStreamCfg", new object[] { arg0, arg1 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: Fehler beim Parsen der Konfiguration '{0}' - Fehler: '{1}'
    /// </summary>
    public static ATResourceString Ids_Ex_ParseStreamCfgObj(object arg0, object arg1) { return new ATResourceString("TelephonyCltExport", "ids_ex_ParseStreamCfg", new object[] { arg0, arg1 }); }
    
    /// <summary>
    /// Unbekannt
    /// </summary>
    /// _locID_text="ids_PBXState_Unknown" loc_id="ids_PBXState_Unknown"
    public static string Ids_PBXState_Unknown { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXState_Unknown"); } }

    /// <summary>
    /// Unbekannt
    /// </summary>
    public static ATResourceString Ids_PBXState_UnknownObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXState_Unknown"); } }

    /// <summary>
    /// Disabled
    /// </summary>
    /// _locID_text="ids_PBXState_Disabled" loc_id="ids_PBXState_Disabled"
    public static string Ids_PBXState_Disabled { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXState_Disabled"); } }

    /// <summary>
    /// Disabled
    /// </summary>
    public static ATResourceString Ids_PBXState_DisabledObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXState_Disabled"); } }

    /// <summary>
    /// Gestartet
    /// </summary>
    /// _locID_text="ids_PBXState_Started" loc_id="ids_PBXState_Started"
    public static string Ids_PBXState_Started { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXState_Started"); } }

    /// <summary>
    /// Gestartet
    /// </summary>
    public static ATResourceString Ids_PBXState_StartedObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXState_Started"); } }

    /// <summary>
    /// Gestartet mit Leitungsfehler
    /// </summary>
    /// _locID_text="ids_PBXState_Started_WithLineErrors" loc_id="ids_PBXState_Started_WithLineErrors"
    public static string Ids_PBXState_Started_WithLineErrors { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXState_Started_WithLineErrors"); } }

    /// <summary>
    /// Gestartet mit Leitungsfehler
    /// </summary>
    public static ATResourceString Ids_PBXState_Started_WithLineErrorsObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXState_Started_WithLineErrors"); } }

    /// <summary>
    /// Gestoppt wegen Fehler
    /// </summary>
    /// _locID_text="ids_PBXState_Stopped" loc_id="ids_PBXState_Stopped"
    public static string Ids_PBXState_Stopped { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXState_Stopped"); } }

    /// <summary>
    /// Gestoppt wegen Fehler
    /// </summary>
    public static ATResourceString Ids_PBXState_StoppedObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXState_Stopped"); } }

    /// <summary>
    /// Neustart erforderlich! Letzter Neustart fehlerbehaftet
    /// </summary>
    /// _locID_text="ids_PBXState_Stopped_Error" loc_id="ids_PBXState_Stopped_Error"
    public static string Ids_PBXState_Stopped_Error { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXState_Stopped_Error"); } }

    /// <summary>
    /// Neustart erforderlich! Letzter Neustart fehlerbehaftet
    /// </summary>
    public static ATResourceString Ids_PBXState_Stopped_ErrorObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXState_Stopped_Error"); } }

    /// <summary>
    /// Unbekannt
    /// </summary>
    /// _locID_text="ids_PBXLineState_Unknown" loc_id="ids_PBXLineState_Unknown"
    public static string Ids_PBXLineState_Unknown { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXLineState_Unknown"); } }

    /// <summary>
    /// Unbekannt
    /// </summary>
    public static ATResourceString Ids_PBXLineState_UnknownObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXLineState_Unknown"); } }

    /// <summary>
    /// Disabled
    /// </summary>
    /// _locID_text="ids_PBXLineState_Disabled" loc_id="ids_PBXLineState_Disabled"
    public static string Ids_PBXLineState_Disabled { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXLineState_Disabled"); } }

    /// <summary>
    /// Disabled
    /// </summary>
    public static ATResourceString Ids_PBXLineState_DisabledObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXLineState_Disabled"); } }

    /// <summary>
    /// Deaktiviert (PBX-Verbindung)
    /// </summary>
    /// _locID_text="ids_PBXLineState_Disabled_PBX" loc_id="ids_PBXLineState_Disabled_PBX"
    public static string Ids_PBXLineState_Disabled_PBX { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXLineState_Disabled_PBX"); } }

    /// <summary>
    /// Deaktiviert (PBX-Verbindung)
    /// </summary>
    public static ATResourceString Ids_PBXLineState_Disabled_PBXObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXLineState_Disabled_PBX"); } }

    /// <summary>
    /// Verbunden
    /// </summary>
    /// _locID_text="ids_PBXLineState_Open" loc_id="ids_PBXLineState_Open"
    public static string Ids_PBXLineState_Open { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXLineState_Open"); } }

    /// <summary>
    /// Verbunden
    /// </summary>
    public static ATResourceString Ids_PBXLineState_OpenObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXLineState_Open"); } }

    /// <summary>
    /// Verbindungsabbruch
    /// </summary>
    /// _locID_text="ids_PBXLineState_Closed" loc_id="ids_PBXLineState_Closed"
    public static string Ids_PBXLineState_Closed { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXLineState_Closed"); } }

    /// <summary>
    /// Verbindungsabbruch
    /// </summary>
    public static ATResourceString Ids_PBXLineState_ClosedObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXLineState_Closed"); } }

    /// <summary>
    /// Leitung ausser Betrieb, Autom. Registrierungsversuch fehlgeschlagen2
    /// </summary>
    /// _locID_text="ids_PBXLineState_OutOfService" loc_id="ids_PBXLineState_OutOfService"
    public static string Ids_PBXLineState_OutOfService { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXLineState_OutOfService"); } }

    /// <summary>
    /// Leitung ausser Betrieb, Autom. Registrierungsversuch fehlgeschlagen2
    /// </summary>
    public static ATResourceString Ids_PBXLineState_OutOfServiceObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXLineState_OutOfService"); } }

    /// <summary>
    /// Verbindungsabbruch bzw. Fehler im Zusammenhang mit PBX
    /// </summary>
    /// _locID_text="ids_PBXLineState_Error" loc_id="ids_PBXLineState_Error"
    public static string Ids_PBXLineState_Error { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXLineState_Error"); } }

    /// <summary>
    /// Verbindungsabbruch bzw. Fehler im Zusammenhang mit PBX
    /// </summary>
    public static ATResourceString Ids_PBXLineState_ErrorObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXLineState_Error"); } }

    /// <summary>
    /// Lizensierung fehlgeschlagen
    /// </summary>
    /// _locID_text="ids_PBXLineState_NoLicense" loc_id="ids_PBXLineState_NoLicense"
    public static string Ids_PBXLineState_NoLicense { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXLineState_NoLicense"); } }

    /// <summary>
    /// Lizensierung fehlgeschlagen
    /// </summary>
    public static ATResourceString Ids_PBXLineState_NoLicenseObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXLineState_NoLicense"); } }
    
    /// <summary>
    /// Keine Telefonleitung zugeordnet: {0}
    /// {0} = Telefonaddresse
    /// </summary>
    /// _locID_text="{0}.ids_ex_call_NoLineForAddressObj" loc_id="call_NoLineForAddress"
    public static string Ids_Ex_call_NoLineForAddress(object arg0)
    {
      // arg0 is the telephone address for which no line is assigned. The user-level case without
      // an address uses Ids_Ex_call_NoLineForUser instead.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_call_NoLineForAddress", new object[] { arg0 });
    }

    /// <summary>
    /// Keine Telefonleitung zugeordnet: {0}
    /// {0} = Telefonaddresse
    /// </summary>
    public static ATResourceString Ids_Ex_call_NoLineForAddressObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_call_NoLineForAddress", new object[] { arg0 }); }
    
    /// <summary>
    /// Benutzer hat keine Telefonleitung zugeordnet.
    /// </summary>
    /// _locID_text="ids_ex_call_NoLineForUser" loc_id="call_NoLineForUser"
    public static string Ids_Ex_call_NoLineForUser { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_call_NoLineForUser"); } }

    /// <summary>
    /// Benutzer hat keine Telefonleitung zugeordnet.
    /// </summary>
    public static ATResourceString Ids_Ex_call_NoLineForUserObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_call_NoLineForUser"); } }
    
    /// <summary>
    /// Telefonleitung ({0}) ausser Betrieb.
    /// </summary>
    /// _locID_text="{0}.ids_ex_call_LineOutOfServiceObj" loc_id="LineOutOfService"
    public static string Ids_Ex_call_LineOutOfService(object arg0)
    {
      // This key takes a single argument, shown in parentheses after "Telefonleitung". Do not
      // confuse it with Ids_Ex_line_OutOfService, whose key differs and which expects two
      // arguments.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_call_LineOutOfService", new object[] { arg0 });
    }

    /// <summary>
    /// Telefonleitung ({0}) ausser Betrieb.
    /// </summary>
    public static ATResourceString Ids_Ex_call_LineOutOfServiceObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_call_LineOutOfService", new object[] { arg0 }); }
    
    /// <summary>
    /// Exeption thrown in {0} whine closing Line {1}.
    /// {0} = Method where exception was thrown
    /// {1} = Telecom Address of the Line that was closed 
    /// </summary>
    /// _locID_text="{0}.ids_ex_line_CloseObj" loc_id="ids_ex_line_Close"
    public static string Ids_Ex_line_Close(object arg0, object arg1)
    {
      // The key "ids_ex_line_Close" is for the first failure while closing a line. A follow-up
      // failure after an earlier exception uses "ids_ex_line_OutOfService" below instead. Argument
      // 0 is the method in which the exception was thrown, and argument 1 is the telecom address
      // of the line.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_line_Close", new object[] { arg0, arg1 });
    }

    /// <summary>
    /// Exeption thrown in {0} whine closing Line {1}.
    /// {0} = Method where exception was thrown
    /// {1} = Telecom Address of the Line that was closed 
    /// </summary>
    public static ATResourceString Ids_Ex_line_CloseObj(object arg0, object arg1) { return new ATResourceString("TelephonyCltExport", "ids_ex_line_Close", new object[] { arg0, arg1 }); }
    
    /// <summary>
    /// Exeption thrown in {0} while closing Line {1} after previous exception.
    /// {0} = Method where exception was thrown
    /// {1} = Telecom Address of the Line that was closed 
    /// </summary>
    /// _locID_text="{0}.ids_ex_line_OutOfServiceObj" loc_id="ids_ex_line_OutOfService"
    public static string Ids_Ex_line_OutOfService(object arg0, object arg1)
    {
      // Despite its key name, this text is meant for closing a line after a previous exception,
      // with the method in {0} and the line address in {1}. It is a separate key from
      // "ids_ex_call_LineOutOfService", which takes only one argument, so the two must not be
      // swapped when choosing a message.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_line_OutOfService", new object[] { arg0, arg1 });
    }

    /// <summary>
    /// Exeption thrown in {0} while closing Line {1} after previous exception.
    /// {0} = Method where exception was thrown
    /// {1} = Telecom Address of the Line that was closed 
    /// </summary>
    public static ATResourceString Ids_Ex_line_OutOfServiceObj(object arg0, object arg1) { return new ATResourceString("TelephonyCltExport", "ids_ex_line_OutOfService", new object[] { arg0, arg1 }); }
    
    /// <summary>
    /// Gültiges Verbindungswort ist abgelaufen.
    /// </summary>
    /// _locID_text="ids_ex_call_InvalidHandle" loc_id="call_InvalidHandle"
    public static string Ids_Ex_call_InvalidHandle { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_call_InvalidHandle"); } }

    /// <summary>
    /// Gültiges Verbindungswort ist abgelaufen.
    /// </summary>
    public static ATResourceString Ids_Ex_call_InvalidHandleObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_call_InvalidHandle"); } }

    /// <summary>
    /// Ungültige Operation für aktuellen Gesprächszustand.
    /// </summary>
    /// _locID_text="ids_ex_call_InvalidState" loc_id="call_InvalidState"
    public static string Ids_Ex_call_InvalidState { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_call_InvalidState"); } }

    /// <summary>
    /// Ungültige Operation für aktuellen Gesprächszustand.
    /// </summary>
    public static ATResourceString Ids_Ex_call_InvalidStateObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_call_InvalidState"); } }

    /// <summary>
    /// Gewünschte Telefonverbindung nicht gefunden.
    /// </summary>
    /// _locID_text="ids_ex_call_NoCallFound" loc_id="call_NoCallFound"
    public static string Ids_Ex_call_NoCallFound { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_call_NoCallFound"); } }

    /// <summary>
    /// Gewünschte Telefonverbindung nicht gefunden.
    /// </summary>
    public static ATResourceString Ids_Ex_call_NoCallFoundObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_call_NoCallFound"); } }

    /// _locID_text="ids_invalidWatch" loc_id="ids_invalidWatch"
    public static string Ids_InvalidWatch { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_invalidWatch"); } }

    /// <summary>
    /// The property name is PascalCase, but the key "ids_invalidWatch" starts in lower case, and
    /// the lookup goes only by the key string. Renaming the property leaves the resource untouched.
    /// Changing the key string here or in Ids_InvalidWatch makes the two accessors point at
    /// different entries.
    /// </summary>
    public static ATResourceString Ids_InvalidWatchObj { get { return new ATResourceString("TelephonyCltExport", "ids_invalidWatch"); } }

    /// <summary>
    /// Datensätze nicht vorhanden
    /// </summary>
    /// _locID_text="ids_emptyDatas" loc_id="ids_emptyDatas"
    public static string Ids_EmptyDatas { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_emptyDatas"); } }

    /// <summary>
    /// Datensätze nicht vorhanden
    /// </summary>
    public static ATResourceString Ids_EmptyDatasObj { get { return new ATResourceString("TelephonyCltExport", "ids_emptyDatas"); } }

    /// <summary>
    /// Konfiguration der Virtuellen Leitung am Clientarbeitsplatz fehlgeschlagen. Keine Confgurations Daten vorhanden. {0}
    /// {0} - = Text des internen Fehlers
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_VirtualLineAutoConfigEmptyObj" loc_id="config_VirtualLineAutoConfigEmpty"
    public static string Ids_Ex_config_VirtualLineAutoConfigEmpty(object arg0)
    {
      // This is the case where no configuration data exists for the virtual line. arg0 carries the
      // inner error text, which is appended at the end.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_VirtualLineAutoConfigEmpty", new object[] { arg0 });
    }

    /// <summary>
    /// Konfiguration der Virtuellen Leitung am Clientarbeitsplatz fehlgeschlagen. Keine Confgurations Daten vorhanden. {0}
    /// {0} - = Text des internen Fehlers
    /// </summary>
    public static ATResourceString Ids_Ex_config_VirtualLineAutoConfigEmptyObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_VirtualLineAutoConfigEmpty", new object[] { arg0 }); }

    /// <summary>
    /// Konfiguration der Virtuellen Leitung am Clientarbeitsplatz fehlgeschlagen. Autoconfiguration ist doppelt vorhanden. {0}
    /// {0} - = Text des internen Fehlers
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_VirtualLineAutoConfigAmbiguousObj" loc_id="config_VirtualLineAutoConfigAmbiguous"
    public static string Ids_Ex_config_VirtualLineAutoConfigAmbiguous(object arg0)
    {
      // This is the case where the auto-configuration exists more than once. It has the same
      // single inner-error argument as the empty case above, under a separate key.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_VirtualLineAutoConfigAmbiguous", new object[] { arg0 });
    }

    /// <summary>
    /// Konfiguration der Virtuellen Leitung am Clientarbeitsplatz fehlgeschlagen. Autoconfiguration ist doppelt vorhanden. {0}
    /// {0} - = Text des internen Fehlers
    /// </summary>
    public static ATResourceString Ids_Ex_config_VirtualLineAutoConfigAmbiguousObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_VirtualLineAutoConfigAmbiguous", new object[] { arg0 }); }
    
    /// <summary>
    /// ACD-Aktion nicht ausgeführt. Agent im Status 'In-Service'.
    /// {0} = Agentennummer
    /// </summary>
    /// _locID_text="{0}.ids_ex_AgentInServiceObj" loc_id="AgentInService"
    public static string Ids_Ex_AgentInService(object arg0)
    {
      // arg0 is the agent number of the agent found in the 'In-Service' state.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_AgentInService", new object[] { arg0 });
    }

    /// <summary>
    /// ACD-Aktion nicht ausgeführt. Agent im Status 'In-Service'.
    /// {0} = Agentennummer
    /// </summary>
    public static ATResourceString Ids_Ex_AgentInServiceObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_AgentInService", new object[] { arg0 }); }
    
    /// <summary>
    /// Telephony Ausnahmezustand: Die Telefonleitung {0} ist nicht geöffnet.
    /// {0} = Telefonadresse der Telefonleitung
    /// </summary>
    /// _locID_text="{0}.ids_ex_LineNotOpenObj" loc_id="LineNotOpen"
    public static string Ids_Ex_LineNotOpen(object arg0)
    {
      // arg0 is the telephone address of the line that is not open.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_LineNotOpen", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: Die Telefonleitung {0} ist nicht geöffnet.
    /// {0} = Telefonadresse der Telefonleitung
    /// </summary>
    public static ATResourceString Ids_Ex_LineNotOpenObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_LineNotOpen", new object[] { arg0 }); }
    
    
    /// <summary>
    /// Telephony Ausnahmezustand: Die Aktion {0} ist aktuell nicht möglich.
    /// {0} = Name der Operation
    /// </summary>
    /// _locID_text="{0}.ids_ex_InvalidOperationObj" loc_id="InvalidOperation"
    public static string Ids_Ex_InvalidOperation(object arg0)
    {
      // arg0 is the name of the operation that cannot run at the moment.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_InvalidOperation", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: Die Aktion {0} ist aktuell nicht möglich.
    /// {0} = Name der Operation
    /// </summary>
    public static ATResourceString Ids_Ex_InvalidOperationObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_InvalidOperation", new object[] { arg0 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: Das Argument {0} ist ungültig.
    /// {0} = Name des Arguments
    /// </summary>
    /// _locID_text="{0}.ids_ex_InvalidArgObj" loc_id="InvalidArg"
    public static string Ids_Ex_InvalidArg(object arg0)
    {
      // arg0 is the name of the rejected argument, not its value.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_InvalidArg", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: Das Argument {0} ist ungültig.
    /// {0} = Name des Arguments
    /// </summary>
    public static ATResourceString Ids_Ex_InvalidArgObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_InvalidArg", new object[] { arg0 }); }
    	

    /// <summary>
    /// Telephony Ausnahmezustand: DialParam-Objekt '{0}' dem PBX-Objekt '{1}' zugeordnet. Löschen nicht
    /// zulässig
    /// {0} = Name des DialParam-Objekts/Konfiguration, das nicht gelöscht werden kann
    /// {1} = Name des PBX-Objekts/Konfiguration, dem DialParam zugeordnet ist
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_DialParamDeleteDeniedPBXObj" loc_id="config_DialParamDeleteDeniedPBX"
    public static string Ids_Ex_config_DialParamDeleteDeniedPBX(object arg0, object arg1)
    {
      // {0} is the DialParam object whose deletion is refused and {1} the PBX object that still
      // references it.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_DialParamDeleteDeniedPBX", new object[] { arg0, arg1 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: DialParam-Objekt '{0}' dem PBX-Objekt '{1}' zugeordnet. Löschen nicht
    /// zulässig
    /// {0} = Name des DialParam-Objekts/Konfiguration, das nicht gelöscht werden kann
    /// {1} = Name des PBX-Objekts/Konfiguration, dem DialParam zugeordnet ist
    /// </summary>
    public static ATResourceString Ids_Ex_config_DialParamDeleteDeniedPBXObj(object arg0, object arg1) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_DialParamDeleteDeniedPBX", new object[] { arg0, arg1 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: DialParam-Objekt '{0}' dem PBXLine-Objekt '{1}' zugeordnet. Löschen nicht
    /// zulässig
    /// {0} = Name des DialParam-Objekts/Konfiguration, das nicht gelöscht werden kann
    /// {1} = Name das PBXLine-Objekts/Konfiguration, dem DialParam zugeordnet ist
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_DialParamDeleteDeniedPBXLineObj" loc_id="config_DialParamDeleteDeniedPBXLine"
    public static string Ids_Ex_config_DialParamDeleteDeniedPBXLine(object arg0, object arg1)
    {
      // This message has the same layout as the PBX variant above, but {1} names the PBXLine
      // object that references the DialParam object in {0}.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_DialParamDeleteDeniedPBXLine", new object[] { arg0, arg1 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: DialParam-Objekt '{0}' dem PBXLine-Objekt '{1}' zugeordnet. Löschen nicht
    /// zulässig
    /// {0} = Name des DialParam-Objekts/Konfiguration, das nicht gelöscht werden kann
    /// {1} = Name das PBXLine-Objekts/Konfiguration, dem DialParam zugeordnet ist
    /// </summary>
    public static ATResourceString Ids_Ex_config_DialParamDeleteDeniedPBXLineObj(object arg0, object arg1) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_DialParamDeleteDeniedPBXLine", new object[] { arg0, arg1 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: PBX-Objekt '{0}' existiert nicht mehr
    /// {0} = Name des PBX-Objekts/der Konfiguration, die geändert werden soll
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_UpdateObjectHasChangedObj" loc_id="config_UpdateObjectHasChanged"
    public static string Ids_Ex_config_UpdateObjectHasChanged(object arg0)
    {
      // arg0 is the name of the PBX object or configuration that was to be updated but no longer
      // exists.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_UpdateObjectHasChanged", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: PBX-Objekt '{0}' existiert nicht mehr
    /// {0} = Name des PBX-Objekts/der Konfiguration, die geändert werden soll
    /// </summary>
    public static ATResourceString Ids_Ex_config_UpdateObjectHasChangedObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_UpdateObjectHasChanged", new object[] { arg0 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: Konfigurationswert '{0}' darf nicht leer sein!
    /// {0} = Bezeichnung des Konfigurationswerts, der leer ist
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_ValidationNotEmptyObj" loc_id="config_ValidationNotEmpty"
    public static string Ids_Ex_config_ValidationNotEmpty(object arg0)
    {
      // arg0 is the label of the configuration value that was left empty.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_ValidationNotEmpty", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: Konfigurationswert '{0}' darf nicht leer sein!
    /// {0} = Bezeichnung des Konfigurationswerts, der leer ist
    /// </summary>
    public static ATResourceString Ids_Ex_config_ValidationNotEmptyObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationNotEmpty", new object[] { arg0 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: Konfigurationswert '{0}' darf keine Buchstaben enthalten!
    /// {0} = Bezeichnung des Konfigurationswerts, der leer ist
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_ValidationNotNumericObj" loc_id="config_ValidationNotNumeric"
    public static string Ids_Ex_config_ValidationNotNumeric(object arg0)
    {
      // arg0 is the label of the configuration value that contains letters although only digits
      // are allowed.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_ValidationNotNumeric", new object[] { arg0 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: Konfigurationswert '{0}' darf keine Buchstaben enthalten!
    /// {0} = Bezeichnung des Konfigurationswerts, der leer ist
    /// </summary>
    public static ATResourceString Ids_Ex_config_ValidationNotNumericObj(object arg0) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationNotNumeric", new object[] { arg0 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: Konfigurationswert '{0}' zu lang! Länge muss CColor.Red0{1}<{2}C
    /// {0} = Konfigurationswert
    /// {1} = Minimale länge
    /// {2} = maximale Länge
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_ValidationToLongObj" loc_id="config_ValidationToLong"
    public static string Ids_Ex_config_ValidationToLong(object arg0, object arg1, object arg2)
    {
      // {0} is the configuration value, {1} the minimum length and {2} the maximum length. All
      // three are needed because the array is built with exactly three entries for this key; for a
      // limit of 1 to 20 characters, pass 1 and 20 in that order.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_ValidationToLong", new object[] { arg0, arg1, arg2 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: Konfigurationswert '{0}' zu lang! Länge muss CColor.Red0{1}<{2}C
    /// {0} = Konfigurationswert
    /// {1} = Minimale länge
    /// {2} = maximale Länge
    /// </summary>
    public static ATResourceString Ids_Ex_config_ValidationToLongObj(object arg0, object arg1, object arg2) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationToLong", new object[] { arg0, arg1, arg2 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: Konfigurationswert '{0}' nicht zulässig! Zulässige Werte:{1}-{2}
    /// {0} = Konfigurationswert
    /// {1} = minimaler zulässiger Wert
    /// {2} = maximaler zulässiger Wert
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_ValidationNotInRangeObj" loc_id="config_ValidationNotInRange"
    public static string Ids_Ex_config_ValidationNotInRange(object arg0, object arg1, object arg2)
    {
      // {0} is the rejected value, {1} the lowest and {2} the highest allowed value. With the
      // summary's template, arguments 1 and 99 end the message with "Zulässige Werte:1-99", so the
      // bounds must be given low first.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_ValidationNotInRange", new object[] { arg0, arg1, arg2 });
    }

    /// <summary>
    /// Telephony Ausnahmezustand: Konfigurationswert '{0}' nicht zulässig! Zulässige Werte:{1}-{2}
    /// {0} = Konfigurationswert
    /// {1} = minimaler zulässiger Wert
    /// {2} = maximaler zulässiger Wert
    /// </summary>
    public static ATResourceString Ids_Ex_config_ValidationNotInRangeObj(object arg0, object arg1, object arg2) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationNotInRange", new object[] { arg0, arg1, arg2 }); }

    /// <summary>
    /// Telephony Ausnahmezustand: Der Bereich der Personalnummern ({0}-{1}) muss für eine PBX eindeutig sein!
    /// {0} = Bereich von: Personalnummer
    /// {1} = Bereich bis: Personalnummer
    /// </summary>
    /// _locID_text="{0}.ids_ex_config_ValidationPBXLineCreateRangeObj" loc_id="config_ValidationPBXLineCreateRange"
    public static string Ids_Ex_config_ValidationPBXLineCreateRange(object arg0, object arg1)
    {
      // {0} is the lower and {1} the upper personnel number of the range. For example, passing 100
      // and 199 shows the range as "(100-199)"; reversing them shows "(199-100)". Integer
      // arguments are boxed into the object array.
      return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_ValidationPBXLineCreateRange", new object[] { arg0, arg1 });
    }
  }
}
