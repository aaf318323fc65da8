namespace belreren.Config
{
    /// <summary>
    /// Holds the JSON written by WriteLocation, a single Location naming the folder that holds the
    /// main configuration file.
    /// </summary>
    public class ConfigItem
    {
        public string Location { get; set; }
    }
}
