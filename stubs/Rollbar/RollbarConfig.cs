// Stand-in: Rollbar's RollbarConfig, which the served Rollbar 5.2.2 no longer has; the
// package's RollbarLoggerConfig does the work.
namespace Rollbar
{
    public class RollbarConfig : RollbarLoggerConfig
    {
        public RollbarConfig(string accessToken)
            : base(accessToken, "production")
        {
        }
    }
}
