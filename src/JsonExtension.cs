/*
 * Converts objects to and from JSON text. The ToJson and FromJson family hand straight to
 * Newtonsoft.Json with default or caller-given settings. DumpToJson instead uses System.Text.Json
 * with indentation, public fields and a converter that writes Type values as strings, which suits
 * readable dumps rather than round trips.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DalleRio
{
    public static class JsonExtension
    {
        public static string DumpToJson<T>(this T obj)
        {
            // Options are built fresh on every call, so no state is shared between dumps.
            var jsonSerializerOptionsToDump = new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = true
            };
            jsonSerializerOptionsToDump.Converters.Add(new CustomJsonConverterForType());

            return JsonSerializer.Serialize(obj, jsonSerializerOptionsToDump);
        }

        public static string ToJson<T>(this T obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        public static string ToJsonWithMaxLenght<T>(this T obj, int maxLenght)
        {
            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
            // Cuts the text to at most maxLenght characters, which can leave unbalanced JSON; with
            // 25 characters of output and maxLenght 10 the first 10 are kept, and a negative
            // maxLenght makes the range throw.
            return jsonString[..int.Min(maxLenght, jsonString.Length)];
        }

        public static string ToJson<T>(this T obj, Newtonsoft.Json.Formatting formatting)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, formatting);
        }

        public static string ToJson<T>(this T obj, Newtonsoft.Json.JsonSerializerSettings jsonSerializerSettings)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, jsonSerializerSettings);
        }

        public static T? FromJson<T>(this string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

        public static T? FromJson<T>(this string json, Newtonsoft.Json.JsonSerializerSettings jsonSerializerSettings)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json, jsonSerializerSettings);
        }

        public class CustomJsonConverterForType : JsonConverter<Type>
        {
            /// <summary>
            /// Reading is refused, so dump output can't be parsed back with these options.
            /// </summary>
            public override Type Read(
                ref Utf8JsonReader reader,
                Type typeToConvert,
                JsonSerializerOptions options) =>
                throw new NotSupportedException();

            public override void Write(
                Utf8JsonWriter writer,
                Type value,
                JsonSerializerOptions options)
            {
                // A Type is written as its assembly-qualified name string.
                writer.WriteStringValue(value.AssemblyQualifiedName);
            }
        }
    }
}
