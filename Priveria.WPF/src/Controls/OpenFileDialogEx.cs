using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Linq;

namespace Priveria.WPF.Controls
{
    public class OpenFileDialogEx
    {
        /// <summary>
        /// The change callback casts to TextBox, so setting Filter on anything else throws. The
        /// default value never raises a change, so a Filter must be set explicitly for the button
        /// to be wired.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.RegisterAttached(
              "Filter",
              typeof(string),
              typeof(OpenFileDialogEx),
              new PropertyMetadata("All documents (.*)|*.*", (d, e) => AttachFileDialog((TextBox)d, e))
            );

        public static string GetFilter(UIElement element)
        {
            return (string)element.GetValue(OpenFileDialogEx.FilterProperty);
        }

        public static void SetFilter(UIElement element, string value)
        {
            element.SetValue(OpenFileDialogEx.FilterProperty, value);
        } 
        
        private static void AttachFileDialog(TextBox textBox, DependencyPropertyChangedEventArgs args)
        {
            // Needs a Panel ancestor that contains a Button. The wiring waits for the panel's
            // Loaded event and uses the first Button child found.
            var textBoxParent = textBox.TryFindVisualParent<Panel>();
            if (textBoxParent == null) return;
            RoutedEventHandler onLoaded = null;
            onLoaded = (sender, e) => 
            {
                var button = textBoxParent.Children.Cast<object>().FirstOrDefault(x => x is Button) as Button; 
                if (button == null) {
                    return;
                }
                // The button is wired once: its Click handler stays when the panel is unloaded,
                // so later loads of the panel add nothing. The filter is captured at attach time.
                // Each later Filter change adds one more Click handler.
                textBoxParent.Loaded -= onLoaded;
                string filter = (string)args.NewValue;
                button.Click += (s, _e) =>
                {
                    OpenFileDialog dlg = new OpenFileDialog { Filter = filter };
                    if (dlg.ShowDialog() == true)
                        textBox.Text = dlg.FileName;
                };
            };
            textBoxParent.Loaded += onLoaded;
        }
    }
}
