/*
 * Represents one line of an order: a product id, a quantity and the images it uses. A non-primary
 * item can borrow the images of another item through ImagesSource. The class reports no validation
 * errors.
 */
using System;

namespace Priveria.PhotoMill.Model.Orders
{
    using Newtonsoft.Json;

    using Priveria.PhotoMill.Communication;

    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// IsReference makes shared OrderItem instances, such as one item being another's ImagesSource,
    /// serialise once and be restored as the same instance.
    /// </summary>
    [DataContract(IsReference=true)]
    public class OrderItem : SerializableModelObject
    {
        private OrderItem _imagesSource;
        private OrderItemImageCollection _imagesSelected;

        [JsonConstructor]
        protected OrderItem()
        {
        }

        /// <summary>
        /// order must not be null, and its ApplicationSettings go to the base constructor, which
        /// rejects null. The item starts with no image source and an empty selection.
        /// </summary>
        protected OrderItem(Order order)
            : base(order.ApplicationSettings)
        {
            this.Order = order;

            ImagesSource = null;
            ImagesSelected = new OrderItemImageCollection();
        }

        [DataMember]
        [JsonProperty(IsReference = true)]
        public Order Order
        {
            get;
            set;
        }

        [DataMember]
        public Guid ProductId
        {
            get;
            set;
        }

        [DataMember]
        public int Quantity
        {
            get;
            set;
        }

        [DataMember]
        public bool IsPrimaryOrderItem
        {
            get;
            set;
        }

        /// <summary>
        /// Example: a non-primary item with ImagesSource set and no selected images returns the
        /// source's Images, which may in turn resolve through that item's own source. A primary
        /// item, or one without a source, returns its own ImagesSelected.
        /// </summary>
        [JsonIgnore]
        public OrderItemImageCollection Images
        {
            get
            {
                if (!IsPrimaryOrderItem && ImagesSource != null)
                {
                    if (_imagesSelected == null || ImagesSelected.Count == 0)
                    {
                        return ImagesSource.Images;
                    }
                }
                return ImagesSelected;
            }
        }

        [DataMember]
        public OrderItemImageCollection ImagesSelected
        {
            get
            {
                return _imagesSelected;
            }
            set
            {
                _imagesSelected = value;
            }
        }

        /// <summary>
        /// Serialised as a reference to another OrderItem; it is only consulted by Images when
        /// IsPrimaryOrderItem is false.
        /// </summary>
        [DataMember]
        public OrderItem ImagesSource
        {
            get
            {
                return _imagesSource;
            }
            set
            {
                _imagesSource = value;
            }
        }

        protected override string[] DoGetValidationPropertyNames()
        {
            return new string[0];
        }

        protected override UserMessage DoGetValidationObjectError()
        {
            return null;
        }

        protected override UserMessage DoGetValidationPropertyError(string propertyName)
        {
            return null;
        }
    }
}
