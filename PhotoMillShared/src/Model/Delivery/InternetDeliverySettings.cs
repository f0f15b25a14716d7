/*
 * Delivery settings for the internet channel: stored paths to the email text and HTML templates, a
 * content delivery server and a retention period in days.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Priveria.Extensions.System;
using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Communication.Model;

namespace Priveria.PhotoMill.Model.Delivery
{
	public class InternetDeliverySettings : DeliverySettings
	{
		[JsonConstructor]
		private InternetDeliverySettings()
		{ }

		public InternetDeliverySettings(ApplicationSettings applicationSettings)
			: base(applicationSettings)
		{
		}

		#region Image Delivery

		[DataMember]
		public string EmailTextTemplateFile { get; set; } //{DefaultDeliverySettingsDirectory\<SettingsName>\TextEmailFiles\email.template.txt>

		/// <summary>
		/// Derived, not saved. GetEffectivePath receives the stored value and a default pattern
		/// with {DeliverySettingsDirectory} and {Name} placeholders, and JsonIgnore keeps the
		/// result out of the saved file.
		/// </summary>
		[JsonIgnore]
		public string EmailTextTemplateFileEffective
		{
			get { return GetEffectivePath(EmailTextTemplateFile, @"{DeliverySettingsDirectory}\{Name}\TextEmailFiles\email.template.txt"); }
		}

		[DataMember]
		public string EmailHtmlTemplateFile { get; set; } //{DefaultDeliverySettingsDirectory\<SettingsName>\HtmlEmailFiles\email.template.htm>

		[JsonIgnore]
		public string EmailHtmlTemplateFileEffective
		{
			get { return GetEffectivePath(EmailHtmlTemplateFile, @"{DeliverySettingsDirectory}\{Name}\HtmlEmailFiles\email.template.htm"); }
		}

		[DataMember]
		public string ContentDeliveryServer { get; set; }

		[DataMember]
		public int ContentDeliveryRetentionPeriodDays { get; set; }

		#endregion
	}
}
