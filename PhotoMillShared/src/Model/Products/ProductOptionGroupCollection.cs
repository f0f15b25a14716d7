/*
 * Collection of product option groups looked up by Id; adding a second group with the same Id
 * throws.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.Products
{
	[DataContract]
	public sealed class ProductOptionGroupCollection : KeyedCollection<Guid, ProductOptionGroup>
	{
		protected override Guid GetKeyForItem(ProductOptionGroup item)
		{
			return item.Id;
		}
	}
}
