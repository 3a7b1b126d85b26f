using System.Text.Json;
using System.Text.Json.Serialization;

namespace MeldaLix.Web.Json;

/// <summary>
/// Reads a file sent as a base64 string into a stream, so requests with a Stream member can be
/// posted as JSON.
/// </summary>
public class Base64StreamConverter : JsonConverter<Stream>
{
    public override Stream? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return reader.TokenType == JsonTokenType.Null ? null : new MemoryStream(reader.GetBytesFromBase64());
    }

    public override void Write(Utf8JsonWriter writer, Stream value, JsonSerializerOptions options)
    {
        using var copy = new MemoryStream();
        value.CopyTo(copy);
        writer.WriteBase64StringValue(copy.ToArray());
    }
}
