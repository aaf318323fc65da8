// Replacement for the maker's libmpv JSON string helper: hands on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace libmpv.Extensions
{
    public static class JsonExtensions
    {
        public static T Deserialize<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
