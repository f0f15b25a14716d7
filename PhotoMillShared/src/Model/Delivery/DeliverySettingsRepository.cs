/*
 * Repository of delivery settings stored as files in DeliverySettingsDirectory with the
 * DeliverySettings file extension; loading and lookup come from the generic base class.
 */
namespace Priveria.PhotoMill.Model.Delivery
{
	public sealed class DeliverySettingsRepository : 
		PersistentModelObjectByIdRepository<DeliverySettings, DeliverySettingsRepository>
	{
		public DeliverySettingsRepository(ApplicationSettings applicationSettings) : base(applicationSettings)
		{
		}

		protected override string DoGetRepositoryDirectory()
		{
			return ApplicationSettings.DeliverySettingsDirectory;
		}
		
		protected override string DoGetItemFileExtension()
		{
			return DeliverySettings.FileExtension;
		}
	}
}
