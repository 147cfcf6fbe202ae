// Stand-in for the Atlas licence services (CALBEREL.Atlas.License): a licence server that refuses every request.
using System;
using System.Collections.Generic;

namespace CALBEREL.Atlas.License
{
    public enum ATFeature
    {
        Fixnet,
        Conference,
        AnyDevice
    }

    public class ATLicenseRequest
    {
        public int ProductCode { get; set; }
        public int Edition { get; set; }
        public int Version { get; set; }
        public string UsedBy { get; set; }
        public DateTime ValidTo { get; set; }
    }

    public class ATLicenseFeatureRequest
    {
        public ATLicenseFeatureRequest(ATFeature a_feature, string a_usedBy)
        {
            Feature = a_feature;
            UsedBy = a_usedBy;
        }

        public ATFeature Feature { get; }
        public string UsedBy { get; }
    }

    public interface IATLicenseStateClient
    {
        ATSingleLicenseClient.enumLicenseState LicenseState { get; }
    }

    public class ATSingleLicenseClient : IATLicenseStateClient
    {
        public enum enumLicenseState
        {
            Unknown,
            Available,
            NotAvailable,
            Expired
        }

        public ATSingleLicenseClient(string a_usedBy, ATGuid a_owner, enumLicenseState a_state)
        {
            UsedBy = a_usedBy;
            LicenseOwnerGuid = a_owner;
            LicenseState = a_state;
        }

        public string UsedBy { get; }
        public ATGuid LicenseOwnerGuid { get; }
        public enumLicenseState LicenseState { get; }
        public TimeSpan PollCycleInterval { get; set; } = TimeSpan.FromMinutes(5);
    }

    public class ATFeatureLicenseClient : IATLicenseStateClient
    {
        public ATFeatureLicenseClient(ATLicenseFeatureRequest a_request, ATSingleLicenseClient.enumLicenseState a_state)
        {
            Request = a_request;
            LicenseState = a_state;
        }

        public ATLicenseFeatureRequest Request { get; }
        public ATSingleLicenseClient.enumLicenseState LicenseState { get; }
    }

    public interface IATLicenseServer2
    {
        void ResetAllLicenseLeaseTimeForClient(ATGuid a_client);
    }

    // The licence server has no licence to give: every client it makes reports NotAvailable.
    public class ATLicenseServer : IATLicenseServer2
    {
        public void ResetAllLicenseLeaseTimeForClient(ATGuid a_client)
        {
        }
    }

    public static class ATLicenseServices
    {
        private static readonly ATLicenseServer s_server = new ATLicenseServer();

        public static IATLicenseServer2 GetLicenseServer2() { return s_server; }

        public static IATLicenseStateClient CreateFeatureClient(ATLicenseFeatureRequest a_request)
        {
            return new ATFeatureLicenseClient(a_request, ATSingleLicenseClient.enumLicenseState.NotAvailable);
        }

        public static ATSingleLicenseClient CreateSingleLicenseClient(ATLicenseRequest a_request)
        {
            return new ATSingleLicenseClient(a_request.UsedBy, ATGuid.NewGuid(), ATSingleLicenseClient.enumLicenseState.NotAvailable);
        }
    }
}
