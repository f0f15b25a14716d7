/*
 * Holds the settings for one image import run on an image collection: the source folder, whether
 * files are moved, and the publish settings. Each setter returns early when the value is unchanged
 * and calls OnPropertyChanged only when the value really changes.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Priveria.PhotoMill.Model.ImageCollections;

namespace Priveria.PhotoMill.Model.OperationsSettings
{
  public sealed class ImageImportOperationSettings : ImageCollectionChildModelObject
  {
    /// <summary>
    /// Construction throws ArgumentOutOfRangeException when neither the collection's input folder
    /// nor its default folder exists.
    /// </summary>
    public ImageImportOperationSettings(ImageCollection imageCollection) : base(imageCollection)
    {
      // Falls back to the default folder because the setter throws for a folder that does not
      // exist.
      InputDirectory = Directory.Exists(imageCollection.InputDirectory)
                       ? imageCollection.InputDirectory
                       : imageCollection.InputDirectoryDefault;
      PublishSettings = new PublishOperationSettings(imageCollection);
    }

    public string InputDirectory
    {
      get { return _inputDirectory; }
      set
      {
        // Setting the current path again returns here first, so the existence check is skipped
        // even if the folder has since been removed.
        if (_inputDirectory == value)
        {
          return;
        }
        // The value is checked before it is stored, so a failed set keeps the previous path.
        if (!Directory.Exists(value))
        {
          throw new ArgumentOutOfRangeException("value", string.Format("The folder {0} does not exist, or cannot be accessed", value));
        }
        _inputDirectory = value;

        OnPropertyChanged("InputDirectory");
      }
    }

    public bool MoveFiles
    {
      get { return _moveFiles; }
      set
      {
        if (_moveFiles == value)
        {
          return;
        }
        _moveFiles = value;
        OnPropertyChanged("MoveFiles");
      }
    }

    public PublishOperationSettings PublishSettings
    {
      get { return _publishSettings; }
      set
      {
        // Compares references, so a separate but equal settings object still replaces the old one
        // and raises a change.
        if (ReferenceEquals(_publishSettings, value))
        {
          return;
        }
        _publishSettings = value;
        OnPropertyChanged("PublishSettings");
      }
    }

    private string _inputDirectory;
    private bool _moveFiles;
    private PublishOperationSettings _publishSettings;

    /// <summary>
    /// An empty name list and null errors mean this object reports no validation problems.
    /// </summary>
    protected override string[] DoGetValidationPropertyNames()
    {
      return new string[] { };
    }

    protected override global::Priveria.PhotoMill.Communication.UserMessage DoGetValidationObjectError()
    {
      return null;
    }

    protected override global::Priveria.PhotoMill.Communication.UserMessage DoGetValidationPropertyError(string propertyName)
    {
      return null;
    }
  }
}
