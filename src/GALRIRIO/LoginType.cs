/*
 * Two ways a user can log in.
 */
namespace GALRIRIO
{
    public enum LoginType
    {
        AutodeskId,
        CustomerUserId,
    }
}
