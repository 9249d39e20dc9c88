/*
 * Login kinds as numbers 0 to 2; IUser exposes its login type as a plain int.
 */
namespace FENDANIA.Portal
{
    public enum LoginType
    {
        Normal    = 0,
        Anonymous = 1,
        Default   = 2,
    }
}
