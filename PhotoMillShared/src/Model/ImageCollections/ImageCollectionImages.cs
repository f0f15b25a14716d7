using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using Priveria.Extensions.System.Threading;
using Priveria.PhotoMill.Communication;

namespace Priveria.PhotoMill.Model.ImageCollections
{
	/// <summary>Holds a collection of images in an image collection.</summary>
	public class ImageCollectionImages : ImageCollectionChildModelObject, INotifyCollectionChanged
	{
		/// <summary>Synchronizes access to the collection.</summary>
		protected ReaderWriterLockSlim DataLocker = new ReaderWriterLockSlim();
		/// <summary>Holds images in this collection, keyed by FileFingerprint.</summary>
        private Dictionary<string, IList<ImageCollectionImage>> _imagesByFingerprint;
		/// <summary>Holds a list of images in this collection.</summary>
        private List<ImageCollectionImage> _images;
		/// <summary>True if the collection is unsorted, False otherwise.</summary>
        private bool _imagesNeedsSort;

		/// <summary>Initializes a new instance of the <see cref="ImageCollectionImages" /> class.</summary>
		/// <param name="imageCollection">The image collection.</param>
        public ImageCollectionImages( ImageCollection imageCollection ) : base( imageCollection )
        {
        }

		/// <summary>Returns whether the collection contains the given image.</summary>
		/// <param name="image">The image.</param>
		/// <returns>True if it does, False otherwise.</returns>
        public bool Contains( ImageCollectionImage image )
        {
	        // Contains holds no lock of its own; EnsureImagesCollections takes the write lock for
	        // its setup, and the lookup below takes its own upgradeable read lock.
	        if ( image == null ) throw new ArgumentNullException( "image" );
            bool autoload = true;
	        bool clear = false;
			EnsureImagesCollections( clear, autoload );
	        // Several images can share a fingerprint, so each candidate is compared by file rather
	        // than taking the fingerprint match as proof.
	        var images = GetImagesByFingerprint( image.FileFingerprint );
	        foreach ( var registeredImage in images )
		        if ( registeredImage.EqualsFile( image, true ) )
			        return true;
	        return false;
        }

        /// <summary>
        /// Try to get the specified image
        /// </summary>
        /// <param name="fileFingerprint">The fingerprint of the desired image.</param>
        /// <param name="images">If the method returns true, this is the images that were found to have the specified fingerprint. Otherwise it is an empty array.</param>
        /// <returns>True if the image collection contains the image, False otherwise.</returns>
        public bool TryGetImagesByFingerprint( string fileFingerprint, out ImageCollectionImage[] images )
        {
            // An upgradeable lock is needed because EnsureImagesCollections may enter the write
            // lock; a plain read lock would throw on that upgrade under the default no-recursion
            // policy.
            DataLocker.EnterUpgradeableReadLock();
            try
            {
                bool autoload = true;
                EnsureImagesCollections( false, autoload );

                IList<ImageCollectionImage> registeredImages;
                if ( _imagesByFingerprint.TryGetValue( fileFingerprint, out registeredImages ) )
                {
                    // Stored lists are either the single-slot array made on first registration or
                    // the List it is promoted to, so the cast covers both shapes and the caller
                    // always gets a separate array.
                    images = registeredImages as ImageCollectionImage[] ?? ( (List<ImageCollectionImage>)registeredImages ).ToArray();
                    return true;
                }
                else
                {
                    // A missing fingerprint yields an empty array, never null, so callers can
                    // iterate without checking.
                    images = new ImageCollectionImage[0];
                    return false;
                }
            }
            finally
            {
                DataLocker.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// The thread safe internal work method of TryGetImagesByFingerprint. This must not be called without first
        /// putting a lock on DataLocker using EnterReadLock or EnterWriteLock (either is okay, since this method
        /// only reads from the resultant collection and does not modify it. If you wish to use autoCreate, enter a
        /// write lock instead.
        /// </summary>
        /// <param name="fileFingerprint">The fingerprint of the desired images.</param>
        /// <param name="result">Returns the images that were found with the specified fingerprint. If false is returned from the function and autoCreate is true, this is a newly created single-slot array that has been added for the fingerprint.</param>
        /// <param name="autoCreate">If the collection does not exist, create one and add it to the Dictionary with the specified fingerprint</param>
        /// <returns>True if the collection was found in the dictionary, False if it was not found.</returns>
        private bool DoTryGetImagesByFingerprint( string fileFingerprint, out IList<ImageCollectionImage> result, bool autoCreate )
        {
            // The caller must hold the lock; this touches the dictionary directly.
            if ( _imagesByFingerprint.TryGetValue( fileFingerprint, out result ) )
                return true;

            if ( autoCreate )
            {
                // The new slot is stored as null and returned; the caller must fill index 0
                // straight away, or lookups will see a null image for this fingerprint.
                result = new[] { (ImageCollectionImage)null };
                _imagesByFingerprint.Add( fileFingerprint, result );
                return false;
            }
            result = null;

            return false;
        }

        /// <summary>
        /// Gets the images with specifed fingerprint.
        /// </summary>
        /// <param name="fileFingerprint">The fingerprint of the desired image.</param>
        /// <returns>An array containing all images with a fingerprint matching the one given</returns>
		public ImageCollectionImage[] GetImagesByFingerprint( string fileFingerprint )
        {
            ImageCollectionImage[] images;
            // The return value is ignored because the out array is empty, never null, when nothing
            // is found.
            TryGetImagesByFingerprint( fileFingerprint, out images );
            return images;
        }

		/// <summary>Returns a copy of the array of images in this collection.</summary>
		/// <returns>An array of images.</returns>
        public ImageCollectionImage[] GetImages()
        {
            bool upgradeable = true;
            // The copy is taken under the lock so callers can enumerate it while other threads
            // keep registering images.
            return DataLocker.GetThreadSafeValue( DoGetImages,
                                                  upgradeable );
        }

		/// <summary>Returns a copy of the array of images in this collection.</summary>
		/// <returns>An array of images.</returns>
        private ImageCollectionImage[] DoGetImages()
        {
            bool autoload = true;
            EnsureImagesCollections( false, autoload );
            return _images.ToArray();
        }

		/// <summary>Registers the image with this collection.</summary>
		/// <param name="image">The image.</param>
        public void RegisterImage( ImageCollectionImage image )
        {
            // The first lookup creates the collections and loads the catalog, which may already
            // hold this image's file; an image found there is not registered twice.
            if ( Contains( image ) )
                return;
            DataLocker.SetThreadSafeValue( DoRegisterImage,
                                           image );
        }

		/// <summary>Refreshes the collection.</summary>
        public void Refresh()
        {
            if ( !Directory.Exists( this.ImageCatalogPath ) )
                return;

            // The folder is read before any lock is taken, so slow disk access does not block
            // readers.
            var images = ImageCollectionImage.GetImages( ImageCatalogPath, ImageClass.CollectionImage, "*.jpg" );
            DataLocker.SetThreadSafeValue( DoSetImages, images );
        }
             
        /// <summary>Unsafe internal work function for SetImages.</summary>
        /// <param name="images">The new array of images</param>
        /// <returns>True once the new array of images has been set.</returns>
        private bool DoSetImages( ImageCollectionImage[] images )
        {
            bool clear = true;
            bool autoload = false;
            // Clear first and turn off autoload, so the reset does not start a second Refresh from
            // inside this one.
            EnsureImagesCollections( clear, autoload );
            for ( int n = 0 ; n < images.Length ; n++ )
            {
                bool suppressChangeEvent = true;
                // One Reset is raised after the loop instead of an Add for each image.
                DoRegisterImage( images[n], suppressChangeEvent );
            }
            // Index-based Add events cannot describe a bulk load, so ordering is left to the next
            // EnsureImagesCollections.
            _imagesNeedsSort = true;
            OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
            return true;
        }

        /// <summary>ImageCollectionImage collection sorter comparison.</summary>
		/// <param name="imageA">The image a.</param>
		/// <param name="imageB">The image b.</param>
		/// <returns></returns>
        private static int ImagesComparer( ImageCollectionImage imageA, ImageCollectionImage imageB )
        {
            string titleA = Path.GetFileNameWithoutExtension( imageA.FilePath );
            string titleB = Path.GetFileNameWithoutExtension( imageB.FilePath );
            // Sorting is by file name without the extension, ignoring case under the current
            // culture, so "b.jpg" and "B.jpg" compare equal and the order can differ between
            // cultures.
            return string.Compare( titleA, titleB, StringComparison.CurrentCultureIgnoreCase );
        }

        /// <summary>Performs the image registration and raises the change event.</summary>
		/// <param name="image">The image.</param>
		/// <returns></returns>
        private bool DoRegisterImage( ImageCollectionImage image )
        {
            return DoRegisterImage( image, false );
        }

		/// <summary>Performs the image registration.</summary>
		/// <param name="image">The image.</param>
		/// <param name="suppressChangeEvent">true to suppress the change event.</param>
		/// <returns>true if it succeeds, false if it fails</returns>
		private bool DoRegisterImage( ImageCollectionImage image, bool suppressChangeEvent )
        {
            if ( string.IsNullOrEmpty( image.FileCollectionName ) )
                throw new ArgumentException( string.Format( "Cannot register image \"{0}\" with the collection because it does not have a filename",
                                                            image.FileImportPath ) );
            // Only files already in the catalog folder are accepted; the path is checked against
            // ImageCatalogPath, not the import path.
            if ( !File.Exists( Path.Combine( ImageCatalogPath, image.FileCollectionName ) ) )
                throw new ArgumentException( string.Format( "Cannot register image \"{0}\" with the collection. The filename does not exist in the Image Collection's OriginalImages folder", image.FileCollectionName ) );

            IList<ImageCollectionImage> register;
            bool autoCreate = true;
            // True means the fingerprint already had images; false means a single-slot array was
            // just created and must be filled.
            if ( DoTryGetImagesByFingerprint( image.FileFingerprint, out register, autoCreate ) )
            {
                //Make sure we have a list that we can add to
                var currentList = register as List<ImageCollectionImage>;
                if ( currentList == null )
                {
                    //Switch from array to list
                    currentList = new List<ImageCollectionImage>( register );
                    _imagesByFingerprint[image.FileFingerprint] = currentList;
                }
                currentList.Add( image );
            }
            else
            {
                register[0] = image;
            }

            // CollectionIndex is the position at append time; the later sort renumbers it.
            image.CollectionIndex = _images.Count;
            _images.Add( image );
            // The sort is deferred until the next EnsureImagesCollections, so a burst of
            // registrations sorts once.
            _imagesNeedsSort = true;
            if ( !suppressChangeEvent )
                OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Add,
                                                                           image,
                                                                           image.CollectionIndex ) );
            return true;
        }

		/// <summary>Gets lis of file names available in the Image Catalog folder.</summary>
		/// <value>The image catalog filenames.</value>
		public string[] ImageCatalogFilenames
        {
            get
            {
                // A missing collection makes ImageCatalogPath an empty string, so both cases
                // return no files instead of letting GetFiles throw.
                if ( string.IsNullOrEmpty( ImageCatalogPath ) || !Directory.Exists( ImageCatalogPath ) )
                    return new string[0];
                return Directory.GetFiles( ImageCatalogPath, "*.jpg" );
            }
        }

		/// <summary>Gets number of image collection items that were successfully loaded</summary>
		/// <value>The image catalog item count.</value>
		public int ImageCatalogItemCount
        {
            get
            {
                // The list stays null until first use, and this property does not force a load.
                if ( _images == null ) return 0;
                return _images.Count;
            }
        }

		/// <summary>Gets number of image files available in the Image Catalog folder</summary>
		/// <value>The image catalog file count.</value>
		public int ImageCatalogFileCount
        {
            get { return this.ImageCatalogFilenames.Length; }
        }

        /// <summary>Gets Image Catalog folder path.</summary>
        /// <value>The image catalog path.</value>
        public string ImageCatalogPath
        {
            get{
                if(this.ImageCollection!=null)
                return this.ImageCollection.ImageCatalogPath;
                return "";
            }
        }

		/// <summary>Ensures the images collections area created and loaded.</summary>
		/// <param name="clear">true to clear.</param>
		/// <param name="autoload">true to autoload.</param>
		private void EnsureImagesCollections( bool clear = false, bool autoload = true )
        {
            bool shouldRefresh = false;
            bool alreadyInWriteLock = DataLocker.IsWriteLockHeld;
            if (!alreadyInWriteLock)
                DataLocker.EnterWriteLock();
            try
            {
                bool shouldUpdate = false;
                // A refresh is only wanted when autoload is set and a collection had not yet been
                // created.
                shouldRefresh = autoload && ( _images == null || _imagesByFingerprint == null );
                if ( _images == null || clear )
                {
                    _images = new List<ImageCollectionImage>();
                    _imagesNeedsSort = false;
                    shouldUpdate = true;
                }
                if ( _imagesByFingerprint == null || clear )
                {
                    _imagesByFingerprint = new Dictionary<string, IList<ImageCollectionImage>>();
                }
                // Even then, a refresh is skipped when both collections already hold entries.
                shouldRefresh = shouldRefresh && ( _images.Count == 0 || _imagesByFingerprint.Count == 0 );
                if ( shouldUpdate )
                {
                    // The Reset is raised while the write lock is still held, so handlers that
                    // read this collection from another thread block until it is released.
                    OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
                }
            }
            finally
            {
                if ( !alreadyInWriteLock )
                    DataLocker.ExitWriteLock();
            }
            // Refresh is called after the write lock is released, because its SetThreadSafeValue
            // takes the lock again.
            if ( shouldRefresh ) Refresh();
            if ( _imagesNeedsSort )
            {
                // The sort changes _images in place, so it runs under the write lock, and each
                // image's CollectionIndex follows its new position.
                bool wasLocked;
                DataLocker.EnsureWriteLock( out wasLocked );
                try
                {
                    _images.Sort( ImagesComparer );
                    for ( int n = 0 ; n < _images.Count ; n++ )
                        _images[n].CollectionIndex = n;
                    _imagesNeedsSort = false;
                }
                finally
                {
                    if ( wasLocked )
                        DataLocker.ExitWriteLock();
                }
            }
        }

		/// <summary>Occurs when the collection changes.</summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>Triggers the change event, if there are listeners.</summary>
		/// <param name="e">Event arguments.</param>
		protected void OnCollectionChanged( NotifyCollectionChangedEventArgs e )
        {
            var eh = this.CollectionChanged;
            if ( eh != null ) eh( this, e );
        }

		/// <summary>Gets names of model properties used in validation.</summary>
		/// <returns>A list of property names.</returns>
		protected override string[] DoGetValidationPropertyNames()
		{
			return new string[ 0 ];
		}

		/// <summary>Checks the validity of the object itself.</summary>
		/// <returns>A <see cref="UserMessage" /> with the error if there is one. If there is no error, returns null.</returns>
		protected override UserMessage DoGetValidationObjectError()
		{
			return null;
		}

		/// <summary>Checks the validity of a property on the object.</summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>A <see cref="UserMessage" /> with the error if there is one. If there is no error, returns null.</returns>
		protected override UserMessage DoGetValidationPropertyError( string propertyName )
		{
			return null;
		}
	}
}
