// Stand-in for the telephony contract library's exceptions (ATTSrvException, ATTCallException, ATTCommonException, TelException).
using System;
using System.Runtime.InteropServices;
using CALBEREL.Atlas.Resource;

namespace CALBEREL.Atlas.Telephony
{
    // server-side error; message from a resource text
    [Serializable]
    public class ATTSrvException : Exception
    {
        public ATTSrvException()
            : base("telephony server error")
        {
        }

        public ATTSrvException(string a_message, Exception a_inner = null)
            : base(a_message, a_inner)
        {
        }

        public ATTSrvException(ATResourceString a_message, Exception a_inner = null)
            : base(a_message?.ToString(), a_inner)
        {
            ResourceString = a_message;
        }

        public ATResourceString ResourceString { get; private set; }
    }

    // error of a call-control request
    [Serializable]
    public class ATTCallException : ATTSrvException
    {
        public ATTCallException(ATResourceString a_message)
            : base(a_message)
        {
        }
    }

    // error with a telephony error code
    [Serializable]
    public class ATTCommonException : ATTSrvException
    {
        public ATTCommonException(enumTelErrors a_error, ATResourceString a_message)
            : base(a_message)
        {
            TelErrorCode = a_error;
        }

        public ATTCommonException(enumTelErrors a_error, string a_message, Exception a_inner = null)
            : base(a_message, a_inner)
        {
            TelErrorCode = a_error;
        }

        public ATTCommonException(COMException a_ex)
            : this(enumTelErrors.rResultErrorProxy, a_ex.Message, a_ex)
        {
        }

        public enumTelErrors TelErrorCode { get; private set; }

        public static enumTelErrors TelErrorFromException(Exception a_ex, enumTelErrors a_default = enumTelErrors.rResultErrorProxy)
        {
            if (a_ex is ATTCommonException)
                return ((ATTCommonException)a_ex).TelErrorCode;
            if (a_ex is TelException)
                return ((TelException)a_ex).TelErrorCode;
            return a_ex == null ? enumTelErrors.eNone : a_default;
        }
    }

    // error raised by a PBX driver
    [Serializable]
    public class TelException : Exception
    {
        public TelException(enumTelErrors a_error, string a_message, Exception a_inner = null)
            : base(a_message, a_inner)
        {
            TelErrorCode = a_error;
        }

        public enumTelErrors TelErrorCode { get; private set; }
    }
}
