/*
 * Carries one order's customer contact fields, chosen image names, product selection and prices
 * across the data-contract boundary; every property is a plain DataMember with a public setter and
 * no logic, so the sender fills it and the receiver reads it unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace Priveria.PhotoMill.Communication.Model
{
    [DataContract]
    public sealed class OrderDetails
    {
        [DataMember]
        public String OrderNumber { get; set; }

        [DataMember]
        public String Password { get; set; }

        [DataMember]
        public String Identifier { get; set; }

        [DataMember]
        public String CustomerNameFirst { get; set; }

        [DataMember]
        public String CustomerNameLast { get; set; }

        [DataMember]
        public String CustomerEmail { get; set; }

        /// <summary>
        /// Both email values are carried; nothing in this class compares them.
        /// </summary>
        [DataMember]
        public String CustomerEmailConfirmation { get; set; }

        [DataMember]
        public String CustomerPhone { get; set; }

        [DataMember]
        public String[] Images { get; set; }

        /// <summary>
        /// ProductId and ProductDetails are set independently, and nothing here checks that
        /// ProductDetails.Id equals ProductId.
        /// </summary>
        [DataMember]
        public Guid ProductId { get; set; }

        [DataMember]
        public ProductDetails ProductDetails { get; set; }

        [DataMember]
        public decimal PriceRetail { get; set; }

        [DataMember]
        public decimal PriceDiscount { get; set; }

        [DataMember]
        public decimal Price { get; set; }
    }
}
