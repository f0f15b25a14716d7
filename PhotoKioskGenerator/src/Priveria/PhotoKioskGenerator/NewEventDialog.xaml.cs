/*
 * A modal dialog that holds an ImageCollection in its Model property and reports whether the user
 * confirmed or cancelled through DialogResult.
 */
namespace Priveria.PhotoKioskGenerator {
    using System.Windows;
    using System.Windows.Controls;
    using Priveria.PhotoKioskGenerator;
    using Priveria.PhotoKioskGenerator.Properties;
    using Priveria.PhotoMill.Model.ImageCollections;
    
    /// <summary>
    /// Interaction logic for NewEventDialog.xaml
    /// </summary>
    public partial class NewEventDialog : Window {
        /// <summary>
        /// Registering Model as a dependency property lets WPF data binding read and update the
        /// collection.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(ImageCollection), typeof(NewEventDialog));
        public NewEventDialog() {
            InitializeComponent();
        }
        public ImageCollection Model {
            get { return (ImageCollection)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
        private void btOk_Click(object sender, RoutedEventArgs e) {
            // This makes ShowDialog return true to the caller.
            this.DialogResult = true;
            this.Close();
        }
        private void btCancel_Click(object sender, RoutedEventArgs e) {
            // This makes ShowDialog return false.
            this.DialogResult = false;
            this.Close();
        }
    }
}
