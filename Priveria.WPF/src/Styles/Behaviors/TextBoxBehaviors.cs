/*
 * Provides an attached property that makes a TextBox select all its text when it receives keyboard
 * focus. Setting the property to true hooks two handlers onto the TextBox, and setting it to false
 * unhooks them. One handler selects the text on focus. The other, on a click in an unfocused
 * TextBox, focuses it and marks the click handled, so the default mouse handling does not run
 * afterwards and replace the selection with a caret.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Priveria.WPF.Styles.Behaviors
{
    public class TextBoxBehaviors : DependencyObject
    {
        public static readonly DependencyProperty SelectTextOnFocusProperty = DependencyProperty.RegisterAttached("SelectTextOnFocus", typeof(bool), typeof(TextBoxBehaviors), new PropertyMetadata(false, SelectTextOnFocusPropertyChanged));

        [System.Windows.AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [System.Windows.AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static bool GetSelectTextOnFocus(DependencyObject @object)
        {
            return (bool)@object.GetValue(SelectTextOnFocusProperty);
        }

        public static void SetSelectTextOnFocus(DependencyObject @object, bool value)
        {
            @object.SetValue(SelectTextOnFocusProperty, value);
        }

        /// <summary>
        /// This callback runs only when the value actually changes, so handlers are not subscribed
        /// twice. Objects that are not a TextBox are ignored.
        /// </summary>
        private static
            void SelectTextOnFocusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as TextBox;
            if (textBox == null)
                return;

            // A null or non-bool value is treated as false.
            if (e.NewValue as bool? ?? false)
            {
                textBox.GotKeyboardFocus += OnKeyboardFocusSelectText;
                textBox.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
            }
            else
            {
                textBox.GotKeyboardFocus -= OnKeyboardFocusSelectText;
                textBox.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;
            }
        }


        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dependencyObject = GetParentFromVisualTree(e.OriginalSource);

            if (dependencyObject == null)
                return;

            var textBox = dependencyObject as TextBox;
            // An already focused TextBox keeps normal click behaviour, so the user can still place
            // the caret or drag a selection.
            if (textBox != null && !textBox.IsKeyboardFocusWithin)
            {
                textBox.Focus();
                e.Handled = true;
            }
        }

        // Finds the parent of a given item using the visual tree.
        private static DependencyObject GetParentFromVisualTree(object source)
        {
            // The click source is usually an inner visual part of the TextBox, so this walks up
            // until it reaches one. It returns null if there is none or the source is not a
            // UIElement.
            DependencyObject parent = source as UIElement;

            while (parent != null && !(parent is TextBox))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent;
        }


        private static void OnKeyboardFocusSelectText(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Acts only when the TextBox itself is the focus target.
            var textBox = e.OriginalSource as TextBox;

            if (textBox != null)
                textBox.SelectAll();
            
        }
    }
}
