/*
 * A modal window for editing the PublishOperationSettings held in Model. OK and Cancel close it
 * with DialogResult true or false, the value ShowDialog returns.
 */
namespace Priveria.PhotoKioskGenerator {
    using System.Windows;
    using Priveria.PhotoMill.Model.OperationsSettings;
    
    /// <summary>
    /// Interaction logic for PublishDialog.xaml
    /// </summary>
    public partial class PublishDialog : Window {
        /// <summary>
        /// Registered as a dependency property, so the window's XAML bindings reach the settings.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PublishOperationSettings), typeof(PublishDialog));
        public PublishDialog() {
            InitializeComponent();
        }
        public PublishOperationSettings Model {
            get { return (PublishOperationSettings)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
        private void btOk_Click(object sender, RoutedEventArgs e) {
            // DialogResult can be set only while the window was opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }
        private void btCancel_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }
    }
}
