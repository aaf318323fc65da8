// Replacement for the maker's libmpv.Json serializer: hands on to Newtonsoft.Json.
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace libmpv.Json
{
    public static class JsonSerializer
    {
        public static T DeserializeObject<T>(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            using (var json = new JsonTextReader(reader))
            {
                return Newtonsoft.Json.JsonSerializer.CreateDefault().Deserialize<T>(json);
            }
        }

        public static T DeserializeObject<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        public static void SerializeObject(Stream stream, object value)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            {
                Newtonsoft.Json.JsonSerializer.CreateDefault().Serialize(writer, value);
            }
        }
    }
}
