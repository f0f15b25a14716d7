/*
 * A labelled, ordered group of products with minimum and maximum selection counts.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.Products
{
	[DataContract]
	public sealed class ProductOptionGroup
	{
		[JsonConstructor]
		private ProductOptionGroup()
		{
		}

		/// <summary>
		/// Each new group gets a fresh Guid and an empty product list; the JSON constructor leaves
		/// both to the deserializer.
		/// </summary>
		public ProductOptionGroup(ApplicationSettings applicationSettings)
		{
			Id = Guid.NewGuid();
			Products = new ProductCollection();
		}

		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Label { get; set; }


		[DataMember]
		public int DisplayOrder { get; set; }


		[DataMember]
		public int MinimumProductsSelectable { get; set; }


		[DataMember]
		public int MaximumProductsSelectable { get; set; }


		[DataMember]
		[JsonProperty(TypeNameHandling = TypeNameHandling.Auto, ItemTypeNameHandling = TypeNameHandling.Objects)]
		public ProductCollection Products { get; private set; }

	}
}
