/*
 * Copies the values of a Product into a flat, serializable snapshot for clients, and offers a
 * collection that indexes such snapshots by their Id. The copy is taken once, in the constructor,
 * so later changes to the Product are not seen by an existing ProductDetails.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using Priveria.PhotoMill.Model;
using Priveria.PhotoMill.Model.Orders;
using Priveria.PhotoMill.Model.Products;
using Priveria.PhotoMill.Model.ImageCollections;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Communication.Model
{
    [Serializable]
    public class ProductDetailsCollection : System.Collections.ObjectModel.KeyedCollection<Guid, ProductDetails>
    {
        /// <summary>
        /// KeyedCollection stores each item under its Id at insert time, so adding two details with
        /// the same Id throws ArgumentException.
        /// </summary>
        protected override Guid GetKeyForItem(ProductDetails item)
        {
            return item.Id; 
        }
    }

    [DataContract]
    public class ProductDetails
    {
        [JsonConstructor]
        public ProductDetails() { }

        /// <summary>
        /// Takes a field-by-field copy; the product's pricing model, type and image limits are
        /// copied as values, not linked.
        /// </summary>
        public ProductDetails(Product product)
        {
            Id = product.Id;
            Name = product.Name;
            Label = product.Label;
            Description = product.Description;
            Price = product.Price;
            PricingModel = product.PricingModel;
            Type = product.Type;
            MinimumImages = product.MinimumImages;
            MaxiumumImages = product.MaximumImages;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String Label { get; set; }

        [DataMember]
        public String Description { get; set; }

        [DataMember]
        public decimal Price { get; set; }

        [DataMember]
        public ProductPricingModel PricingModel { get; set; }

        [DataMember]
        public ProductType Type { get; set; }

        /// <summary>
        /// The property name as spelled here is the serialized member name, so renaming it changes
        /// what DataContract and JSON payloads contain.
        /// </summary>
        [DataMember]
        public int MaxiumumImages { get; set; }

        [DataMember]
        public int MinimumImages { get; set; }
    }
}
