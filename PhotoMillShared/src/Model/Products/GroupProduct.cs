using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.Products
{
    /// <summary>
    /// A group product combines one or more products into an attachable addon.
    /// </summary>
    public sealed class GroupProduct : Product
    {
		/// <summary>Initializes a new instance of the <see cref="GroupProduct" /> class.</summary>
        [JsonConstructor]
        private GroupProduct()
        {
        }
		/// <summary>Initializes a new instance of the <see cref="GroupProduct" /> class.</summary>
		/// <param name="applicationSettings">The application settings.</param>
        public GroupProduct( ApplicationSettings applicationSettings ) : base( applicationSettings )
        {
            Products = new ProductCollection();
        }

		/// <summary>Gets the type (normal,addon,group,virtual or hidden).</summary>
		/// <value>The type.</value>
        public override ProductType Type { get { return ProductType.AddOn; } }
        /// <summary>Gets the set of products in the product group.</summary>
        /// <value>The products.</value>
        [DataMember]
        public ProductCollection Products { get; private set; }
    }
}
