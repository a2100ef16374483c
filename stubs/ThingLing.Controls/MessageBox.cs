// Stand-in for the MessageBox of ThingLing.Avalonia.Controls.MessageBox, a package not served here:
// a small window with the text and an OK button, shown as a dialog over its owner.
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;

namespace ThingLing.Controls
{
    public static class MessageBox
    {
        public static Task Show(Window owner, string text, string title)
        {
            Button ok = new Button { Content = "OK", HorizontalAlignment = HorizontalAlignment.Center };
            Window box = new Window
            {
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                CanResize = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new StackPanel
                {
                    Margin = new Avalonia.Thickness(20),
                    Spacing = 15,
                    MaxWidth = 500,
                    Children = { new TextBlock { Text = text, TextWrapping = Avalonia.Media.TextWrapping.Wrap }, ok }
                }
            };
            ok.Click += (sender, e) => box.Close();
            return box.ShowDialog(owner);
        }
    }
}
