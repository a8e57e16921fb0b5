using Newtonsoft.Json;

namespace Zaltaria.Prodigi.ProdigiCommon.Helpers;

/// <summary>
/// Deserializes without throwing: malformed JSON or a value of another shape gives null.
/// </summary>
public static class JsonHelper
{
    public static T? SafeDeserializeNullableObject<T>(string? json) where T : struct
    {
        try
        {
            return json is null ? null : JsonConvert.DeserializeObject<T?>(json);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static T? SafeDeserializeObject<T>(string? json) where T : class
    {
        try
        {
            return json is null ? null : JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error });
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
