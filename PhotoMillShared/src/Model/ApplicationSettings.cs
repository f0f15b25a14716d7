/*
 * Holds the directory paths the application works from and hands out the repositories and state
 * built on them. Each repository property builds its repository on first read, passing this
 * settings object, and keeps it, so later reads get the same instance.
 */
using System.Security;
using Newtonsoft.Json;
using Priveria.PhotoMill.Model.Delivery;
using Priveria.PhotoMill.Model.ImageCollections;
using Priveria.PhotoMill.Model.Products;

namespace Priveria.PhotoMill.Model
{
	public class ApplicationSettings
	{
		public string DataDirectoryBase { get; set; }
		public string CollectionsDirectory { get; set; }
		public string EventsDirectory { get; set; }
		public string ProductSettingsDirectory { get; set; }
		public string DeliverySettingsDirectory { get; set; }
		public string ApplicationDirectory { get; set; }
		public string GalleryTemplatesDirectory { get; set; }
		public string CollectionTemplatesDirectory { get; set; }

		private DeliverySettingsRepository _deliverySettings;
		public DeliverySettingsRepository DeliverySettings
		{
			get { return _deliverySettings ?? (_deliverySettings = new DeliverySettingsRepository(this)); }
		}

		private ProductRepository _products;
		public ProductRepository Products
		{
			get { return _products ?? (_products = new ProductRepository(this)); }
		}

		private ImageCollectionRepository _imageCollections;
		public ImageCollectionRepository ImageCollections
		{
			get { return _imageCollections ?? (_imageCollections = new ImageCollectionRepository(this)); }
		}

		private EventRepository _events;
		public EventRepository Events
		{
			get { return _events ?? (_events = new EventRepository(this)); }
		}



		private ApplicationState _state;
		public ApplicationState State
		{
			get
			{
				if (_state == null)
				{
					// If the state file under DataDirectoryBase is missing, Initialize first
					// writes one with defaults; Load then reads the state from that file in either
					// case.
					if (!ApplicationState.IsInitialized(this)) _state = ApplicationState.Initialize(this);
					_state = ApplicationState.Load(this);
				}
				return _state;
			}
		}


	}
}
