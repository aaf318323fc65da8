namespace belreren.M3U.Xtream.Entities
{
    /// <summary>
    /// Generic envelope whose public Payload field carries the typed reply.
    /// </summary>
    public class MagResponse<T>
    {
        public T Payload;
    }
}
