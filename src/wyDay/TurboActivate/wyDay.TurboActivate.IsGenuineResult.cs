/*
 * Possible outcomes of a TurboActivate genuineness check.
 */
namespace wyDay.TurboActivate
{
    public enum IsGenuineResult
    {
        Genuine,
        GenuineFeaturesChanged,
        NotGenuine,
        NotGenuineInVM,
        InternetError
    }
}
