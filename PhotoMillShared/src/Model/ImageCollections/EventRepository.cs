/*
 * Loads and indexes Event items from the application's events directory. Each event's file sits in
 * a subdirectory of that directory and uses Event.FileExtension. A key read from a file path is
 * the file name without its extension, and is then passed through
 * ImageCollection.GetBasePathRelative.
 */
namespace Priveria.PhotoMill.Model.ImageCollections
{
    using Priveria.PhotoMill.Communication;

    public class EventRepository : PersistentModelObjectByNameRepository<Event, EventRepository>
    {
        public EventRepository(ApplicationSettings applicationSettings)
            : base(applicationSettings)
        {
        }

        /// <summary>
        /// True makes the base repository search the events directory recursively and put each
        /// item's file in a folder named after the item.
        /// </summary>
        public override bool IsOrganizedBySubdirectory
        {
            get
            {
                return true;
            }
        }

        protected override string DoGetRepositoryDirectory()
        {
            return ApplicationSettings.EventsDirectory;
        }

        protected override string DoGetItemFileExtension()
        {
            return Event.FileExtension;
        }

        protected override bool DoTryGetItemKey(string filePath, out string key)
        {
            var result = base.DoTryGetItemKey(filePath, out key);
            if (!result)
            {
                return false;
            }

            key = ImageCollection.GetBasePathRelative(key);
            return true;
        }
    }
}
