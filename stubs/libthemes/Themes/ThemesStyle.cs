// Stands in for the theme library's ThemesStyle (not served): the built-in colour styles.
// App.OnStartup applies Red when the saved theme name is none; the settings page offers the eight
// themes Theme1..Theme8, one per member in this order.
namespace libthemes.Themes
{
    public enum ThemesStyle
    {
        Red,
        Blue,
        Green,
        Orange,
        Purple,
        Teal,
        Pink,
        Steel
    }
}
