/*
 * Tells whether a string parses as a JWT and, if it does, returns the parsed token.
 */
namespace Melnovo.Connect.Sdk.Authentication;

using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

/// <summary>
/// Provides extension methods.
/// </summary>
internal static class StringExtensions
{
    /// <summary>
    /// Indicates whether a string is a JWT.
    /// </summary>
    /// <param name="input">The string.</param>
    /// <param name="token">The JWT token (out).</param>
    /// <returns>True if the token is a JWT.</returns>
    public static bool IsJwt(this string input, out JwtSecurityToken token)
    {
        token = null;
        var jwtHandler = new JwtSecurityTokenHandler();
        // CanReadToken only checks the format; the signature and lifetime are not validated, and
        // token stays null when it returns false.
        if (!jwtHandler.CanReadToken(input))
        {
            return false;
        }

        token = jwtHandler.ReadJwtToken(input);
        return true;
    }
}
