/*
 * Stand-in for the sign-in service (an OpenID Connect authority), used by the tests and the
 * example; it is no real authority. It serves discovery, the public half of an RSA key made at
 * start, a token endpoint (client credentials, password and refresh-token grants) and userinfo. It
 * checks clients and users against its settings and signs access tokens with that key (RS256).
 */
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Authority;

public static class AuthorityApp
{
    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var config = app.Configuration;
        var lifetime = config.GetValue("AccessTokenLifetime", 3600);
        var key = new RsaSecurityKey(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };
        var credentials = new SigningCredentials(key, SecurityAlgorithms.RsaSha256);
        var handler = new JsonWebTokenHandler();
        // Refresh tokens not yet used, each with the user it was issued for.
        var refreshTokens = new ConcurrentDictionary<string, string>();

        // The issuer is the base address the request came to, so it equals the caller's Authority.
        static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";
        IEnumerable<Claim> UserClaims(string user) =>
            config.GetSection($"Users:{user}:Claims").GetChildren().Select(c => new Claim(c["Type"], c["Value"]));
        static IResult Error(int status, string error) => Results.Json(new { error }, statusCode: status);
        string CreateToken(string issuer, string audience, DateTime expires, IEnumerable<Claim> claims) =>
            handler.CreateToken(new SecurityTokenDescriptor
            {
                Issuer = issuer,
                Audience = audience,
                Expires = expires,
                Subject = new ClaimsIdentity(claims),
                SigningCredentials = credentials
            });

        app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
        {
            var issuer = Issuer(request);
            return Results.Json(new Dictionary<string, string>
            {
                ["issuer"] = issuer,
                ["token_endpoint"] = issuer + "/connect/token",
                ["userinfo_endpoint"] = issuer + "/connect/userinfo",
                ["end_session_endpoint"] = issuer + "/connect/endsession",
                ["jwks_uri"] = issuer + "/jwks"
            });
        });

        app.MapGet("/jwks", () =>
        {
            var parameters = key.Rsa.ExportParameters(false);
            return Results.Json(new
            {
                keys = new[]
                {
                    new { kty = "RSA", use = "sig", alg = "RS256", kid = key.KeyId, n = Base64UrlEncoder.Encode(parameters.Modulus), e = Base64UrlEncoder.Encode(parameters.Exponent) }
                }
            });
        });

        app.MapPost("/connect/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            string clientId = form["client_id"];
            // Client credentials are read only from the form body. HTTP Basic authentication,
            // which OpenID Connect makes the default client authentication method, is not read
            // here, so a client that sends its secret that way gets invalid_client.
            if (string.IsNullOrEmpty(clientId) || config[$"Clients:{clientId}"] is not { } secret || secret != form["client_secret"])
                return Error(401, "invalid_client");

            string grantType = form["grant_type"];
            string user = null;
            switch (grantType)
            {
                case "client_credentials":
                    break;
                case "password":
                    user = form["username"];
                    if (string.IsNullOrEmpty(user) || config[$"Users:{user}:Password"] is not { } password || password != form["password"])
                        return Error(400, "invalid_grant");
                    break;
                case "refresh_token":
                    // A refresh token is spent by its first use.
                    if (!refreshTokens.TryRemove(form["refresh_token"].ToString(), out user))
                        return Error(400, "invalid_grant");
                    break;
                default:
                    return Error(400, "unsupported_grant_type");
            }

            var issuer = Issuer(request);
            var expires = DateTime.UtcNow.AddSeconds(lifetime);
            string scope = form["scope"];
            string audience = form["audience"];
            var claims = new List<Claim> { new("sub", user ?? clientId), new("client_id", clientId) };
            if (!string.IsNullOrEmpty(scope)) claims.Add(new Claim("scope", scope));
            if (user != null) claims.AddRange(UserClaims(user));

            var response = new Dictionary<string, object>
            {
                ["access_token"] = CreateToken(issuer, string.IsNullOrEmpty(audience) ? clientId : audience, expires, claims),
                ["token_type"] = "Bearer",
                ["expires_in"] = lifetime
            };
            if (!string.IsNullOrEmpty(scope)) response["scope"] = scope;
            if (user != null)
            {
                var refreshToken = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
                refreshTokens[refreshToken] = user;
                response["refresh_token"] = refreshToken;
            }
            if (grantType == "password") response["id_token"] = CreateToken(issuer, clientId, expires, [new Claim("sub", user)]);
            return Results.Json(response);
        });

        app.MapGet("/connect/userinfo", async (HttpRequest request) =>
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return Results.Unauthorized();
            var result = await handler.ValidateTokenAsync(header["Bearer ".Length..], new TokenValidationParameters
            {
                ValidIssuer = Issuer(request),
                ValidateAudience = false,
                IssuerSigningKey = key
            });
            if (!result.IsValid) return Results.Unauthorized();

            var sub = (string)result.Claims["sub"];
            var info = new Dictionary<string, object> { ["sub"] = sub };
            foreach (var group in UserClaims(sub).GroupBy(c => c.Type))
                info[group.Key] = group.Count() == 1 ? group.First().Value : group.Select(c => c.Value).ToArray();
            return Results.Json(info);
        });

        // This endpoint only answers with fixed text and keeps no session to end. Under OpenID
        // Connect RP-initiated logout, an authority's end-session endpoint signs the user out.
        app.MapGet("/connect/endsession", () => "Signed out.");
        return app;
    }
}
