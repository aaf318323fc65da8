using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace belreren.Controls.Notification
{
    /// <summary>
    /// The on-screen keyboard over the page: its keys type into the text box that has the
    /// keyboard focus. The keys take no focus themselves, so the text box keeps it.
    /// </summary>
    public class KeyboardControl : UserControl
    {
        private const string Keys = "1234567890QWERTYUIOPASDFGHJKLZXCVBNM";

        public KeyboardControl()
        {
            var keys = new UniformGrid { Columns = 10 };
            foreach (char key in Keys)
            {
                keys.Children.Add(CreateKey(key.ToString(), key.ToString()));
            }
            keys.Children.Add(CreateKey("Space", " "));
            keys.Children.Add(CreateKey("\u232B", null));
            Content = keys;
        }

        private Button CreateKey(string label, string text)
        {
            var button = new Button { Content = label, Focusable = false, Margin = new Thickness(2), MinWidth = 32, MinHeight = 32 };
            button.Click += (sender, e) => Type(text);
            return button;
        }

        /// <summary>Types the text at the caret, or deletes the character before it when text is null.</summary>
        private static void Type(string text)
        {
            if (!(Keyboard.FocusedElement is TextBox box))
                return;
            int caret = box.CaretIndex;
            if (text == null)
            {
                if (box.SelectionLength > 0)
                {
                    box.SelectedText = string.Empty;
                }
                else if (caret > 0)
                {
                    box.Text = box.Text.Remove(caret - 1, 1);
                    box.CaretIndex = caret - 1;
                }
                return;
            }
            box.SelectedText = string.Empty;
            caret = box.CaretIndex;
            box.Text = box.Text.Insert(caret, text.ToLowerInvariant());
            box.CaretIndex = caret + text.Length;
        }
    }
}
