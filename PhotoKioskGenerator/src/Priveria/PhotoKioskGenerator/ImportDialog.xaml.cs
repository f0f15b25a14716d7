/*
 * A modal window for editing the ImageImportOperationSettings held in Model. OK and Cancel close
 * it with DialogResult true or false, which ShowDialog returns.
 */
namespace Priveria.PhotoKioskGenerator {
    using System.Windows;
    using Priveria.PhotoMill.Model.OperationsSettings;
    
    /// <summary>
    /// Interaction logic for ImportDialog.xaml
    /// </summary>
    public partial class ImportDialog : Window {
        /// <summary>
        /// A dependency property, so the window's XAML can bind its controls to the settings
        /// object.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(ImageImportOperationSettings), typeof(ImportDialog));
        public ImportDialog() {
            InitializeComponent();
        }
        public ImageImportOperationSettings Model {
            get { return (ImageImportOperationSettings)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
        private void btOk_Click(object sender, RoutedEventArgs e) {
            // DialogResult can be set only on a window opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }
        private void btCancel_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }
    }
}
