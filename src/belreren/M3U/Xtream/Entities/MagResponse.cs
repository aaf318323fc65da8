using Newtonsoft.Json;

namespace belreren.M3U.Xtream.Entities
{
    /// <summary>
    /// Generic envelope whose public Payload field carries the typed reply, sent under the js key.
    /// </summary>
    public class MagResponse<T>
    {
        [JsonProperty("js")]
        public T Payload;
    }
}
