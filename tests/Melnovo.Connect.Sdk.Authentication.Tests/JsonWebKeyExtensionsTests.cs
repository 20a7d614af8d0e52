/*
 * Job 12: a new public RSA JSON Web Key and its base64url form.
 */
using System.Text;
using System.Text.Json;
using IdentityModel;

namespace Melnovo.Connect.Sdk.Authentication.Tests;

public class JsonWebKeyExtensionsTests
{
    [Fact]
    public void Creates_a_public_2048_bit_RSA_key_and_encodes_its_json_as_base64url()
    {
        var key = JsonWebKeyExtensions.Create();

        Assert.Equal(("RSA", "RS256"), (key.Kty, key.Alg));
        // A 2048-bit modulus decodes to 256 bytes.
        Assert.Equal(256, Base64Url.Decode(key.N).Length);
        // D, the private exponent, is absent, so only the public part is kept.
        Assert.Null(key.D);
        // Each Create makes a key with a new key id.
        Assert.NotEqual(key.Kid, JsonWebKeyExtensions.Create().Kid);

        var encoded = key.ToKey();
        // The base64url form carries no padding.
        Assert.DoesNotContain('=', encoded);
        using var json = JsonDocument.Parse(Encoding.UTF8.GetString(Base64Url.Decode(encoded)));
        Assert.Equal(key.N, json.RootElement.GetProperty("n").GetString());
        Assert.Equal(key.Kid, json.RootElement.GetProperty("kid").GetString());
        Assert.False(json.RootElement.TryGetProperty("d", out _));
    }
}
