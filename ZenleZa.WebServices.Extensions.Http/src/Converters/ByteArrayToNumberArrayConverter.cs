using Newtonsoft.Json;

namespace ZenleZa.WebServices.Extensions.Http.Converters;

/// <summary>
/// Writes byte arrays as JSON number arrays, so { 1, 255 } becomes [1,255] instead of Newtonsoft's
/// default Base64 string.
/// </summary>
public class ByteArrayToNumberArrayConverter : JsonConverter<byte[]>
{
    /// <summary>
    /// Writes data into writer
    /// </summary>
    /// <param name="writer">Json writer</param>
    /// <param name="value">Byte[] data</param>
    /// <param name="serializer">Json serializer</param>
    /// <exception cref="InvalidOperationException">Throws exception on null value argument</exception>
    public override void WriteJson(JsonWriter writer, byte[] value, JsonSerializer serializer)
    {
        if (value == null) throw new InvalidOperationException();

        writer.WriteStartArray();

        foreach (var b in value) { writer.WriteValue(b); }

        writer.WriteEndArray();
    }

    /// <summary>
    /// Reads an Array of numbers from JsonReader to Byte Array.
    /// </summary>
    /// <param name="reader">Json Reader</param>
    /// <param name="objectType">Byte[] type </param>
    /// <param name="existingValue">Previous value</param>
    /// <param name="hasExistingValue">Is previous value exist</param>
    /// <param name="serializer">Json Serializer</param>
    /// <returns>Byte[] result</returns>
    public override byte[] ReadJson(
        JsonReader reader,
        Type objectType,
        byte[] existingValue,
        bool hasExistingValue,
        JsonSerializer serializer)
    {
        // Each number must fit 0 to 255 or conversion fails. existingValue is ignored, so the
        // result replaces any previous value.
        var bytesList = serializer.Deserialize<List<byte>>(reader);

        // A JSON null gives a null list, and so a null array.
        return bytesList?.ToArray();
    }
}
