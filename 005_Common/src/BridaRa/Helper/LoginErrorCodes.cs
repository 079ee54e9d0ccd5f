/*
 * Holds the error code strings that identify two login failure cases.
 */
namespace BridaRa.Helper
{
    public static class LoginErrorCodes
    {
        public static string InvalidLogin = "invalid_grant";
        public static string PasswordExpired = "password_expired";
    }
}
