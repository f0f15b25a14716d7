/*
 * Settings for an image-resize operation on one collection. The constructor fills JobsArguments
 * from the collection's own job arguments via CopyAs, and a later replacement raises a change
 * notification. Validation reports no properties and no errors.
 */
using Priveria.Extensions.System;
using Priveria.PhotoMill.Model.ImageProcessing;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.OperationsSettings
{
	public class ImageResizeOperationSettings : ImageCollections.ImageCollectionChildModelObject
	{
		private JobsArguments _jobsArguments;

		public ImageResizeOperationSettings(ImageCollections.ImageCollection imageCollection)
			: base(imageCollection)
		{
			JobsArguments = imageCollection.JobsArguments.CopyAs<ImageProcessing.JobsArguments>();
		}

		public JobsArguments JobsArguments
		{
			get { return _jobsArguments; }
			private set
			{
				// Reference comparison: assigning the same object raises no notification.
				if (_jobsArguments == value) return;

				_jobsArguments = value;
				OnPropertyChanged("JobsArguments");
			}
		}

		#region Validation Methods

		protected override string[] DoGetValidationPropertyNames()
		{
			return new string[0];
		}

		protected override Communication.UserMessage DoGetValidationObjectError()
		{
			return null;
		}

		protected override Communication.UserMessage DoGetValidationPropertyError(string propertyName)
		{
			return null;
		}

		#endregion
	}
}
