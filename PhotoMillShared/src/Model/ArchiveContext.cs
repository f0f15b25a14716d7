/*
 * Holds the drive an archive run writes to and derives the versioned archive root on it, e.g.
 * "E:\PhotoMill Archive\V2".
 */
using System.IO;

namespace Priveria.PhotoMill.Model
{
	public class ArchiveContext
	{
		public ArchiveContext(DriveInfo destinationDrive)
		{
			ArchiveDrive = destinationDrive;
		}

		public DriveInfo ArchiveDrive { get; private set; }
		public string ArchiveDirectoryBase
		{
			get { return Path.Combine(ArchiveDrive.Name, "PhotoMill Archive", @"V2"); }
		}
	}
}
