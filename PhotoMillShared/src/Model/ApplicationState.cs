/*
 * Keeps the machine-wide settings in one file, application.pmstate under the data base directory,
 * through the persistence base class: the machine name, the order number prefix, the HTTP host
 * name and a running order sequence. Initialize writes the defaults and Load reads the file back.
 * Each GetNewOrderNumber call advances the sequence and saves the whole state before returning the
 * number. The state has no validation rules and no archive work of its own.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.NumberSystems;

namespace Priveria.PhotoMill.Model
{
	public sealed class ApplicationState : PersistentModelObject<ApplicationState>
	{
		[JsonConstructor]
		private ApplicationState()
		{ }

		public ApplicationState(ApplicationSettings applicationSettings)
			: base(applicationSettings)
		{
		}

		[DataMember]
		public string OrderNumberPrefix { get; set; }

		/// <summary>
		/// Guarded by _sequenceLocker. The property and GetNewOrderNumber take the same lock, which
		/// is re-entrant on one thread, so the nested lock inside GetNewOrderNumber does not block.
		/// </summary>
		private int _orderNumberSequence;
        private Object _sequenceLocker = new Object();
        
		[DataMember]
		private int OrderNumberSequence
		{
			get
			{
				lock(_sequenceLocker)
				{
					return _orderNumberSequence;
				}
			}
			set
			{
				lock(_sequenceLocker)
				{
					_orderNumberSequence = value;
				}
			}
		}
		

		[DataMember]
		public string HttpServerHostname { get; set; }

		public string GetNewOrderNumber()
		{
			lock(_sequenceLocker)
			{
				// The increment, the store and the save all happen under one lock, so two callers
				// on this object cannot draw the same sequence. With the default prefix, an
				// encoded value of two characters such as K7 is padded to 00K7 and gives PX100K7;
				// values of four or more characters are left unpadded.
				var sequence = OrderNumberSequence + 1;
				OrderNumberSequence = sequence;
				Save();
				
				var orderNumberEncoded = OrderNumberSystem.Encode(sequence);
				var orderNumber = orderNumberEncoded.PadLeft(4, '0');
				
				return OrderNumberPrefix + orderNumber;
			}
		}

		protected override UserMessage DoGetValidationObjectError()
		{
			return null;
		}

		protected override UserMessage DoGetValidationPropertyError(string propertyName)
		{
			return null;
		}

		protected override string[] DoGetValidationPropertyNames()
		{
			return new string[0];
		}

		protected override string DoGetFileExtension()
		{
			return FileExtension;
		}

		protected override string DoGetRepositoryDirectory()
		{
			return GetFileDirectory(ApplicationSettings);
		}

		protected override string DoGetFilePath()
		{
			return GetFilePath(ApplicationSettings);
		}

		public static ApplicationState Load(ApplicationSettings applicationSettings)
		{
			var filePath = GetFilePath(applicationSettings);
			return Load(applicationSettings, filePath);
		}

		public static bool IsInitialized(ApplicationSettings applicationSettings)
		{
			var filePath = GetFilePath(applicationSettings);
			return File.Exists(filePath);
		}

		public static ApplicationState Initialize(ApplicationSettings applicationSettings)
		{
			var applicationState = new ApplicationState(applicationSettings) { Name = Environment.MachineName, OrderNumberPrefix = "PX1", HttpServerHostname = "localhost" };
			applicationState.Save();
			return applicationState;
		}

		public static readonly string FileExtension = "pmstate";
		public static readonly string FileMask = "*." + FileExtension;

		public static string GetFilePath(ApplicationSettings applicationSettings)
		{
			return Path.Combine(GetFileDirectory(applicationSettings), "application." + FileExtension);
		}

		private static string GetFileDirectory(ApplicationSettings applicationSettings)
		{
			return applicationSettings.DataDirectoryBase; 
		}

		protected override string DoGetArchiveDirectory(ArchiveContext context)
		{
			return context.ArchiveDirectoryBase;
		}

		protected override void DoArchive(ArchiveContext context)
		{
		}
	}
}
