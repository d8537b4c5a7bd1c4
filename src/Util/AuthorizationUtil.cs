/*
 * Signs JSON web tokens for claims identities with an HMAC-SHA256 key held only in process memory,
 * and reads single claims back from an identity.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Belbeno.Oik.Web.Util;

public static class AuthorizationUtil
{
    /// <summary>
    /// Made anew at every start, so tokens of an earlier run are refused.
    /// </summary>
    public static SymmetricSecurityKey SigningKey { get; } = new(RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// The descriptor takes its claims from the identity and sets no expiry, so the token lifetime
    /// is whatever JsonWebTokenHandler applies by default.
    /// </summary>
    public static string GenerateToken(ClaimsIdentity identity)
    {
        var descriptor = new SecurityTokenDescriptor
        {
            Subject = identity,
            SigningCredentials = new SigningCredentials(SigningKey, SecurityAlgorithms.HmacSha256)
        };
        return new JsonWebTokenHandler().CreateToken(descriptor);
    }

    /// <summary>
    /// Returns the value of the first claim of that type, or null when the identity has no such
    /// claim.
    /// </summary>
    public static string? GetClaim(this ClaimsIdentity identity, string claimType) => identity.FindFirst(claimType)?.Value;
}
