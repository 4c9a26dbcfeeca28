/*
 * Possible outcomes of a login attempt: success, unknown user name, or wrong password.
 */
namespace Concept.Components
{
    public enum LoginResult
    {
        Success,
        BadUsername,
        BadPassword
    }
}
