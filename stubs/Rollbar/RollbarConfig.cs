// Stand-in: Rollbar's RollbarConfig, which the served Rollbar 5.2.2 no longer has; the
// package's RollbarLoggerConfig does the work. Rollbar 5 sends only once its infrastructure is
// started, which the first configuration does.
namespace Rollbar
{
    public class RollbarConfig : RollbarLoggerConfig
    {
        private static readonly object started = new object();

        public RollbarConfig(string accessToken)
            : base(accessToken, "production")
        {
            lock (started)
            {
                if (!RollbarInfrastructure.Instance.IsInitialized)
                {
                    RollbarInfrastructure.Instance.Init(new RollbarInfrastructureConfig(accessToken, "production"));
                }
            }
            // The service's address: ROLLBAR_ENDPOINT where it is set, such as the RollbarService
            // stand-in's, and the package's own otherwise. The package's connectivity check tries
            // its own service's host, not the endpoint, so it is turned off for another endpoint.
            string endPoint = System.Environment.GetEnvironmentVariable("ROLLBAR_ENDPOINT");
            if (!string.IsNullOrEmpty(endPoint))
            {
                ((RollbarDestinationOptions)RollbarDestinationOptions).EndPoint = endPoint;
                RollbarInfrastructure.Instance.ConnectivityMonitor.Disable();
            }
        }
    }
}
