/*
 * Outcome of a login: Ok sets the success flag and the token, Error sets the message, and
 * whichever string is unused stays empty rather than null.
 */
namespace Belbeno.Oik.Web.Models;

public class LoginResult
{
    public bool IsSuccess { get; init; }

    public string ErrorMessage { get; init; } = string.Empty;

    public string Token { get; init; } = string.Empty;

    public static LoginResult Error(string errorMessage)
    {
        return new LoginResult { IsSuccess = false, ErrorMessage = errorMessage };
    }

    public static LoginResult Ok(string token)
    {
        return new LoginResult { IsSuccess = true, Token = token };
    }
}
