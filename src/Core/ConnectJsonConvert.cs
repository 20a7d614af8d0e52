/*
 * The SDK's JSON serialization: System.Text.Json on the value's runtime type, leaving out null
 * values.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Melnovo.Connect.Sdk.Core
{
    public static class ConnectJsonConvert
    {
        private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        public static string SerializeObject(object value)
        {
            return JsonSerializer.Serialize(value, SerializerOptions);
        }
    }
}
