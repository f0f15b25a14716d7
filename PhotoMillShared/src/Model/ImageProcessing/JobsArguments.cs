/*
 * Gathers the inputs for a batch of image-processing jobs and the ordered list of those jobs.
 * Input images come from one of three sources: an explicit image array, a directory of JPEG files,
 * or an image collection, with the directory taking precedence over the collection when the array
 * is unset. Jobs are only added and removed through this class, which sets each job's parent link
 * and position; the set can be written to XML and copied shallow or deep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Priveria.PhotoMill.Model.ImageCollections;
using Priveria.Extensions.System;

namespace Priveria.PhotoMill.Model.ImageProcessing
{
    public class JobsArguments : CopyableObject<JobsArguments>
    {
        /// <summary>
        /// Holds either images assigned directly or images read from the input directory;
        /// collection images are not stored here.
        /// </summary>
        private ImageCollectionImage[] _inputImageDetails;
        private String _inputDirectoryAbsolute;

        /// <summary>
        /// Each job's Order equals its index in this list at the time it was added.
        /// </summary>
        private List<JobArguments> _jobs;

        public JobsArguments(ApplicationSettings applicationSettings)
        {
            _jobs = new List<JobArguments>();
            ApplicationSettings = applicationSettings;
        }

        public JobsArguments(ApplicationSettings applicationSettings, ImageCollection imageCollection) : this(applicationSettings)
        {
            if (imageCollection == null) throw new ArgumentNullException("imageCollection");
            InputImageCollection = imageCollection;
        }

        public JobsArguments(ApplicationSettings applicationSettings, ImageCollectionImage[] imageCollectionImages) : this(applicationSettings)
        {
            if (imageCollectionImages == null) throw new ArgumentNullException("imageCollectionImages");
            InputImages = imageCollectionImages;
        }

        public JobsArguments(ApplicationSettings applicationSettings, String inputDirectoryAbsolute) : this(applicationSettings) 
        {
            // Empty or null input throws ArgumentNullException; a path that does not exist throws
            // ArgumentException from the property setter.
            if (String.IsNullOrEmpty(inputDirectoryAbsolute)) throw new ArgumentNullException("inputDirectoryAbsolute");
            // Throws argument exception
            InputDirectoryAbsolute = inputDirectoryAbsolute;
        }

        public ImageCollection InputImageCollection { get; set; }

        public String InputDirectoryAbsolute
        {
            get { return _inputDirectoryAbsolute; }
            set 
            {
                // Null or empty clears the directory without checking the file system.
                if (!String.IsNullOrEmpty(value) && !Directory.Exists(value))
                    throw new ArgumentException(String.Format("Source Image Path \"{0}\" does not exist", value));
                _inputDirectoryAbsolute = value;
            }
        }

        public ImageCollectionImage[] InputImages 
        {
            get
            {
                // Precedence: a stored array, then the directory's *.jpg files (cached), then the
                // collection's images, which are fetched again on every read; with none of these
                // the result is null.
                if (_inputImageDetails == null)
                {
                    // Use image path, if supplied, else use ImageCollection
                    if (!String.IsNullOrEmpty(InputDirectoryAbsolute) && Directory.Exists(InputDirectoryAbsolute))
                        _inputImageDetails = ImageCollectionImage.GetImages(InputDirectoryAbsolute, ImageClass.SourceImage, "*.jpg");
                    else if (InputImageCollection != null)
                        return InputImageCollection.Images.GetImages();
                }
                return _inputImageDetails;
            }
            set
            {
                _inputImageDetails = value;
            }
        }

        public String OutputDirectoryRelativeTemplate { get; set; }

        [XmlIgnore]
        public String OutputDirectory 
        {
            get
            {
                if (InputImageCollection == null) return "";
                // Output goes to the collection's BasePath; with no collection it is an empty
                // string, and XmlIgnore keeps it out of saved files.
                return InputImageCollection.BasePath;
            }
        }

        public ApplicationSettings ApplicationSettings 
        { 
            get; 
            private set; 
        }

        public IList<JobArguments> Jobs 
        {
            get
            {
                // Callers get a read-only view, so jobs can only change through AddJob and
                // RemoveJob, which keep ParentSet and Order current.
                return _jobs.AsReadOnly();
            }
            set
            {
                // Replacing the list re-adds each job through AddJob, so orders restart at 0;
                // capacity is the given count, or 5 for null.
                _jobs = new List<JobArguments>(value != null ? value.Count : 5); 
                
                if (value != null)
                    foreach (JobArguments job in value)
                        AddJob(job);
            }
        }

        public JobArguments GetJob(int idx)
        {
            return _jobs[idx];
        }

        public int Count 
        {
            get { return _jobs.Count; }
        }

        public void AddJob(JobArguments job)
        {
            // The new job's Order is the count before adding, e.g. with two jobs present it gets
            // 2.
            int newJobIdx = _jobs.Count;
            _jobs.Add(job);
            job.ParentSet = this;
            job.Order = newJobIdx;
        }

        public bool RemoveJob(JobArguments job) 
        {
            // A job not in the list returns false; a removed job gets ParentSet null and Order -1.
            int jobToRemoveIdx = _jobs.IndexOf(job);
            if (jobToRemoveIdx > -1)
            {
                _jobs.RemoveAt(jobToRemoveIdx);
                job.ParentSet = null;
                job.Order = -1;
                return true;
            }
            else return false;
        }

        public void Save(String filename)
        {
            // Serializes this object's public read/write properties with XmlSerializer,
            // overwriting the file because append is false.
            XmlSerializer serializer = new XmlSerializer(typeof(JobsArguments));

            using (TextWriter textWriter = new StreamWriter(filename, false))
                serializer.Serialize(textWriter, this);
        }

        public static void Save(JobsArguments settings, String filename)
        {
            // Static form of Save that rejects a null settings object before writing.
            if (settings == null)
                throw new ArgumentNullException("settings");
            settings.Save(filename);
            return;

        }

        protected override JobsArguments DoNewCopyInstance(CopyDepth depth)
        {
            // The new instance shares ApplicationSettings and starts with no jobs.
            return new JobsArguments(ApplicationSettings);
        }

        protected override void DoFillCopyInstance(JobsArguments target, CopyDepth depth)
        {
            // Shallow copies share the same image array and collection objects with the source.
            target._inputDirectoryAbsolute = _inputDirectoryAbsolute;
            target._inputImageDetails = _inputImageDetails;
            target.InputImageCollection = InputImageCollection;

            // Jobs are copied only for a deep copy; a shallow copy has an empty job list, and
            // deep-copied jobs get the target as parent through AddJob.
            if (depth == CopyDepth.Deep)
            {
                // Iterate through and set parent property on children as well
                foreach (JobArguments job in Jobs)
                    target.AddJob(job.CopyAs<JobArguments>(CopyDepth.Deep));
            }
        }
    }
}
