/*
 * Defines product kinds; StringEnumConverter makes Newtonsoft.Json write and read them as names,
 * not numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Priveria.PhotoMill.Model.Products
{
    [Serializable]
    /// <summary>
    /// The type of product.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ProductType
    {
        /// <summary>
        /// UNDEFINED has value 0, so an unassigned ProductType defaults to it.
        /// </summary>
        UNDEFINED,
        Primary,
        AddOn
    }
}
