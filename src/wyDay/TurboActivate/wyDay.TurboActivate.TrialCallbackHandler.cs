/*
 * Signature for handlers called back with trial status arguments.
 */
namespace wyDay.TurboActivate
{
    public delegate void TrialCallbackHandler(object sender, StatusArgs e);
}
