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
        }
    }
}
