namespace belreren.Controls.Subtitles
{
    /// <summary>
    /// A language offered for the subtitle search: its name as shown and its ISO 639-2 code.
    /// </summary>
    public class SubtitleLanguage
    {
        public SubtitleLanguage(string name, string code)
        {
            Name = name;
            Code = code;
        }

        public string Name { get; }
        public string Code { get; }

        public override string ToString() => Name;
    }
}
