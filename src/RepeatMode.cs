/// <summary>
/// How playback goes on when an entry ends; stored as its number in SettingsItem.RepeatMode.
/// </summary>
public enum RepeatMode
{
    None, One, All
}
