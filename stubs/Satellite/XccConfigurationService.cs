// Stand-in for the satellite's gRPC client (CALBEREL.Atlas.Satellite, XCC configuration service): a remote satellite that applies what it gets.
using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace CALBEREL.Atlas.Satellite
{
    public enum LogLevel
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Debug = 4
    }

    public class UpdateSipGatewayLoggingRequest
    {
        public LogLevel LogLevel { get; set; }
        public string FilePath { get; set; }
        public string CommandArguments { get; set; }
    }

    public class UpdateSipGatewayLoggingResponse
    {
    }

    public static class XccConfigurationService
    {
        public class XccConfigurationServiceClient
        {
            // The SIP gateway logging the satellite applied last (null before the first request).
            public UpdateSipGatewayLoggingRequest SipGatewayLogging { get; private set; }
            public int RequestCount { get; private set; }

            public AsyncUnaryCall<UpdateSipGatewayLoggingResponse> UpdateSipGatewayLoggingAsync(UpdateSipGatewayLoggingRequest a_request, Metadata a_headers = null, DateTime? a_deadline = null, CancellationToken a_cancellationToken = default(CancellationToken))
            {
                SipGatewayLogging = a_request;
                RequestCount++;
                return new AsyncUnaryCall<UpdateSipGatewayLoggingResponse>(Task.FromResult(new UpdateSipGatewayLoggingResponse()),
                    Task.FromResult(new Metadata()), () => Status.DefaultSuccess, () => new Metadata(), () => { });
            }
        }
    }
}
