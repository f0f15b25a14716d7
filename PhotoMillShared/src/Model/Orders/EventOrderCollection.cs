/*
 * Keeps the customer orders of one event as a persistent object whose file extension is pmorders
 * and whose repository is the event's content directory. The event is held as a reference together
 * with its id, and setting it also makes this object's Name and Id match the event. Orders can be
 * exported to CSV. Archiving copies the saved file and writes a CSV export into an archive folder
 * that mirrors the repository's path below the data directory base.
 */
using System;
using System.IO;
using CsvHelper;
using Newtonsoft.Json;
using Priveria.Extensions.System.IO;
using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Model.ImageCollections;

namespace Priveria.PhotoMill.Model.Orders
{
  public class EventOrderCollection : PersistentModelObject<EventOrderCollection>
  {
    private Event _event;
    private Guid _eventId;

    /// <summary>
    /// Used by JSON deserialization. It leaves Orders unset, and OnDeserialized fills it in.
    /// </summary>
    [JsonConstructor]
    protected EventOrderCollection()
    { }

    /// <summary>
    /// pmEvent must not be null, because its ApplicationSettings is read for the base constructor
    /// before the Event setter runs.
    /// </summary>
    public EventOrderCollection(Event pmEvent) : base(pmEvent.ApplicationSettings)
    {
      Event = pmEvent;
      Orders = new OrderCollection();
    }

    protected override void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
    {
      base.OnDeserialized(context);
      if (Orders == null)
      {
        // Avoid null reference since we have older pmorders files in the wild
        Orders = new OrderCollection();
      }
    }

    /// <summary>
    /// Overwrites any existing file, then writes a header row and one row per order in collection
    /// order. Every order needs a non-null Customer, because its fields are read directly.
    /// </summary>
    public void ExportCsv(string filePath)
    {
      using (var w = new StreamWriter(filePath, false))
      {
        using (var csvWriter = new CsvWriter(w))
        {
          csvWriter.WriteField("Order Number");
          csvWriter.WriteField("First Name");
          csvWriter.WriteField("Last Name");
          csvWriter.WriteField("Email");
          csvWriter.WriteField("Phone");
          csvWriter.WriteField("Notes");
          csvWriter.NextRecord();
          foreach (var order in Orders)
          {
            csvWriter.WriteField(order.Identifier);
            csvWriter.WriteField(order.Customer.NameFirst);
            csvWriter.WriteField(order.Customer.NameLast);
            csvWriter.WriteField(order.Customer.Email);
            csvWriter.WriteField(order.Customer.Phone);
            csvWriter.WriteField(order.Notes);
            csvWriter.NextRecord();
          }
        }
      }
    }

    /// <summary>
    /// Private but serialized for JSON and data contracts; the JSON Order values write EventId
    /// before Event.
    /// </summary>
    [JsonProperty(Order = 100)]
    [System.Runtime.Serialization.DataMember]
    private Guid EventId
    {
      get { return _eventId; }
      set { _eventId = value; }
    }

    [JsonProperty(Order = 200)]
    [JsonConverter(typeof(EventReferenceJsonConverter))]
    [System.Runtime.Serialization.DataMember]
    public Event Event
    {
      // Both accessors pass _event and _eventId by reference to base class helpers, together with
      // the event library in ApplicationSettings.
      get { return DoGetPersistentObjectByNameReference(ref _event, ref _eventId, ApplicationSettings.Events); }
      set
      {
        if (DoSetPersistentObjectByNameReference(value, ref _event, ref _eventId, ApplicationSettings.Events,
                                              "Event {0} is not the same event that was previously linked to this orders Collection. Have two different events from two different computers been given the same name?"))
        {
          // Runs only when the set helper returns true. Name and Id then mirror the event, or
          // become "default" and an empty Guid when the event is null.
          Name = _event != null ? _event.Name : "default";
          Id = _event != null ? _event.Id : Guid.Empty;
        }
      }
    }

    [System.Runtime.Serialization.DataMember]
    public OrderCollection Orders { get; set; }

    /// <summary>
    /// These overrides report no validation properties and no object or property errors.
    /// </summary>
    protected override string[] DoGetValidationPropertyNames()
    {
      return new string[] { };
    }

    protected override UserMessage DoGetValidationObjectError()
    {
      return null;
    }

    protected override UserMessage DoGetValidationPropertyError(string propertyName)
    {
      return null;
    }

    #region Resource Management

    public static readonly string FileExtension = "pmorders";
    public static readonly string FileMask = "*." + FileExtension;

    protected override string DoGetFileExtension()
    {
      return FileExtension;
    }

    /// <summary>
    /// Combines the event's content directory with the lower-cased event name and the extension, so
    /// an event named Gala gives gala.pmorders in that folder.
    /// </summary>
    public static string GetFilePath(Event pmEvent)
    {
      var outputDirectory = GetRepositoryDirectory(pmEvent);
      var filename = GetFileName(pmEvent) + "." + FileExtension;
      return Path.Combine(outputDirectory, filename);
    }

    public static string GetFileName(Event pmEvent)
    {
      // ToLower uses the current culture.
      return pmEvent.Name.ToLower();
    }

    public static string GetRepositoryDirectory(Event pmEvent)
    {
      return pmEvent.ContentDirectory;
    }

    protected override string DoGetRepositoryDirectory()
    {
      return GetRepositoryDirectory(Event);
    }

    /// <summary>
    /// Copies the saved file from disk, overwriting any earlier archive copy, so in-memory changes
    /// not yet saved are missing from that copy. orders.csv, in contrast, is written from the
    /// in-memory Orders into the folder that EnsureArchiveDirectory returns.
    /// </summary>
    protected override void DoArchive(ArchiveContext context)
    {
      var archiveSubDirectory = EnsureArchiveDirectory(context);
      var archiveFilePath = DoGetArchiveFilePath(context);
      File.Copy(DoGetFilePath(), archiveFilePath, true);
      ExportCsv(Path.Combine(archiveSubDirectory, @"orders.csv"));
    }

    /// <summary>
    /// Places the archive under the archive base at the repository directory's path relative to
    /// DataDirectoryBase, as computed by GetRelativePathTo.
    /// </summary>
    protected override string DoGetArchiveDirectory(ArchiveContext context)
    {
      var relativeRepositoryPath = ApplicationSettings.DataDirectoryBase.GetRelativePathTo(DoGetRepositoryDirectory());
      var archivePath = Path.Combine(context.ArchiveDirectoryBase, relativeRepositoryPath);
      return archivePath;
    }

    #endregion
  }
}
