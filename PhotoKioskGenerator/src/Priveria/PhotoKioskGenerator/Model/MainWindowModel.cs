using System.ComponentModel;
using PhotoKioskGenerator;
using Priveria.PhotoMill.Model.ImageCollections;
using Priveria.PhotoMill.ViewModel;

namespace Priveria.PhotoKioskGenerator.Model
{
    /// <summary>
    /// Backs the main window: the current event and collection live in the App, so the gallery
    /// server and the remote server follow them; this model passes the App's changes on.
    /// </summary>
    public class MainWindowModel : INotifyPropertyChanged
    {
        private OrdersListModel _ordersListModel;

        public MainWindowModel(App application)
        {
            Application = application;
            Application.PropertyChanged += OnApplicationPropertyChanged;
            OrdersListModel = new OrdersListModel(application.CurrentEvent);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public App Application { get; private set; }

        /// <summary>
        /// Setting the event hands it to the App, which makes its default collection current, and
        /// to the orders list's model, which lists the event's orders.
        /// </summary>
        public Event CurrentEvent
        {
            get { return Application.CurrentEvent; }
            set
            {
                Application.CurrentEvent = value;
                OnPropertyChanged("CurrentEvent");
                OrdersListModel.CurrentEvent = value;
            }
        }

        public ImageCollection CurrentCollection
        {
            get { return Application.CurrentCollection; }
        }

        public OrdersListModel OrdersListModel
        {
            get { return _ordersListModel; }
            private set
            {
                _ordersListModel = value;
                OnPropertyChanged("OrdersListModel");
            }
        }

        public bool GalleryServerIsRunning
        {
            get { return Application.GalleryServerIsRunning; }
        }

        public bool GalleryServerIsStopped
        {
            get { return Application.GalleryServerIsStopped; }
        }

        public void GalleryServerStart()
        {
            Application.GalleryServerStart();
        }

        public void GalleryServerStop()
        {
            Application.GalleryServerStop();
        }

        /// <summary>
        /// The App's CurrentCollection and gallery server changes go out under the same names.
        /// </summary>
        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
