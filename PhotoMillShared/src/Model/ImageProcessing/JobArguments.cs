/*
 * Abstract base for the arguments of one job in a set, stored as XML attributes for Label, Order
 * and IncludeInBatch. XmlInclude lets the XML serializer handle the ImageProcessingJobArguments
 * subtype. The copy step fills in these shared fields.
 */
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Priveria.Extensions.System;

namespace Priveria.PhotoMill.Model.ImageProcessing
{
    /// <summary>
    /// Provides instructions for individual jobs that constitute a Job Group
    /// </summary>
    [XmlInclude(typeof(ImageProcessingJobArguments))]
    public abstract class JobArguments : CopyableObject<JobArguments>
    {
          private JobsArguments _parentSet;

          /// <summary>
          /// Not written to or read from XML, so after deserialization it stays null until code
          /// sets it.
          /// </summary>
          [XmlIgnore]
          public JobsArguments ParentSet
          {
               get { return this._parentSet; }
               set { this._parentSet = value; }
          }

          [XmlAttribute("Label")]
          public string Label { get; set; }
    
          [XmlAttribute("Order")]
          public int Order { get; set; }
    
          [XmlAttribute("IncludeInBatch")]
          public bool IncludeInBatch { get; set; }
    
          protected override void DoFillCopyInstance(JobArguments target, CopyDepth depth)
          {
               // The copy points to the same parent set object and does not duplicate it.
               target.ParentSet = this.ParentSet;
               target.Label = this.Label;
               target.Order = this.Order;
               target.IncludeInBatch = this.IncludeInBatch;
          }
     }
}
