/*
 * Bundles a page's title, search-box text-changed handler and button element into one settable
 * object.
 */
using System.Windows;
using System.Windows.Controls;

namespace belreren.Classes
{
    public class PageCustomization
    {
        public string MainTitle { get; set; }
        public TextChangedEventHandler SearchBarEvent { get; set; }
        public UIElement Buttons { get; set; }
    }
}
