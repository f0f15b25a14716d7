/*
 * Base for model objects that belong to an ImageCollection. The owner is assigned in the
 * constructor through the property setter, so a null owner is rejected there too, and
 * PropertyChanged fires only when the owner actually changes.
 */
using System;

namespace Priveria.PhotoMill.Model.ImageCollections
{
    public abstract class ImageCollectionChildModelObject : ModelObject
    {
        private ImageCollection _imageCollection;

        protected ImageCollectionChildModelObject(ImageCollection imageCollection)
        {
            ImageCollection = imageCollection;
        }

        public ImageCollection ImageCollection
        {
            get
            {
                return _imageCollection;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value", "ImageCollection cannot be null in child model object");
                }
                
                // Assigning the same collection again returns without raising PropertyChanged.
                if (_imageCollection == value)
                {
                    return;
                }

                _imageCollection = value;

                OnPropertyChanged("ImageCollection");
            }
        }
    }
}
