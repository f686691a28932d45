/*
 * Trial callback status codes for expiry and fraud-based expiry.
 */
namespace wyDay.TurboActivate
{
    public enum TA_TrialStatus : uint
    {
        TA_CB_EXPIRED = 0,
        TA_CB_EXPIRED_FRAUD = 1
    }
}
