/*
 * Models an order with a generated number base, a random password, a Customer contact, notes, an
 * item list and an event. Number base and password joined together form the Identifier. Setters go
 * through AssignPropertyValue and raise notifications for the derived Identifier and NotesSummary
 * when the value changes. SetOrderDetails and GetOrderDetails move values to and from the flat
 * OrderDetails object, while ApplyDetails and Copy move them between orders, sharing the Items
 * list and, below full depth, the Customer. Validation covers only the Customer, through its
 * IsValid.
 */
using Priveria.Extensions.System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Priveria.PhotoMill.Communication.Model;
using System;
using Newtonsoft.Json;
using Priveria.PhotoMill.Model.ImageCollections;
using Priveria.PhotoMill.NumberSystems;
using System.Runtime.Serialization;
using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Model.Contacts;

namespace Priveria.PhotoMill.Model.Orders
{
     /// <summary>
     /// Identifies an order in the system as well as its customer
     /// </summary>
     [DataContract]
     public class Order : SerializableModelObject, ICopyable<Order>
     {
          private Event _event;

          private string _orderNumberBase;

          private string _password;

          private Contact _customer;

         private string _notes;
         
          private List<OrderItem> _items;

          /// <summary>
          /// Worked out on every read and left out of JSON, for example number base "1001" plus
          /// password "57" gives "100157", with no separator.
          /// </summary>
          [JsonIgnore]
          public string Identifier
          {
               get
               {
                    return GetIdentifier(this.OrderNumberBase, this.Password);
               }
          }

          [DataMember]
          public string OrderNumberBase
          {
               get { return this._orderNumberBase; }
               private set
               {
                    // Identifier depends on this value, so its listeners are told as well, but
                    // only when the assignment reports a change.
                    if (this.AssignPropertyValue("OrderNumberBase", value, ref this._orderNumberBase))
                         this.OnPropertyChanged("Identifier");
               }
          }

          [DataMember]
          public string Password
          {
               get { return this._password; }
               private set
               {
                    if (this.AssignPropertyValue("Password", value, ref this._password))
                         this.OnPropertyChanged("Identifier");
               }
          }

        [DataMember]
        [JsonConverter(typeof(EventReferenceJsonConverter))]
        public Event Event
        {
            get { return this._event; }
            set
            {
                this.AssignPropertyValue("Event", value, ref this._event);
            }
        }

        [DataMember]
        public Contact Customer
        {
            get { return this._customer; }
            set
            {
                this.AssignPropertyValue("Customer", value, ref this._customer);
            }
        }

        [DataMember]
        public List<OrderItem> Items
        {
            get { return this._items; }
            private set
            {
                this.AssignPropertyValue("Items", value, ref this._items);
            }
        }

        [DataMember]
        public string Notes
        {
               get { return this._notes; }
               set
               {
                    if (this.AssignPropertyValue("Notes", value, ref this._notes))
                         this.OnPropertyChanged("NotesSummary");
               }
          }

          /// <summary>
          /// Left out of JSON and rebuilt from Notes on every read. The Notes setter raises a
          /// change for it.
          /// </summary>
          [JsonIgnore]
          public string NotesSummary
          {
               get
               {
                    // Null or empty notes give "" instead of a null summary.
                    if (string.IsNullOrEmpty(this.Notes))
                         return "";
                    var truncatedText = this.Notes.Truncate(50, "...");
                    // Truncation happens before the replacement. Only the "\r\n" pair becomes a
                    // space, and a lone "\n" or "\r" stays as it is.
                    truncatedText = truncatedText.Replace("\r\n", " ");
                    return truncatedText;
               }
          }


          /// <summary>
          /// For JSON only: none of the setup in the constructors below runs, so Customer, Password
          /// and the settings are not set here.
          /// </summary>
          [JsonConstructor]
          public Order() { }

          /// <summary>
          /// The chained constructor runs first, optionally generating a number and always creating
          /// a password and an empty Customer. SetOrderDetails then merges the details, so any
          /// non-empty values replace the generated ones.
          /// </summary>
          public Order(ApplicationSettings applicationSettings, OrderDetails orderDetails, bool generateOrderNumber = false) : this(applicationSettings, generateOrderNumber)
          {
               this.SetOrderDetails(orderDetails);
          }

          public Order(ApplicationSettings applicationSettings, bool generateOrderNumber = true) : base(applicationSettings)
          {
               if (generateOrderNumber)
                    this.SetOrderNumberBase();
               // Set even when no order number is generated, so every order built through here
               // gets a password.
               this.Password = PhotoNumberSystem.GetRandomNumber(2);
               this.Customer = new Contact(applicationSettings);
          }

          /// <summary>
          /// Asks ApplicationSettings.State for a new number only when none is set yet or
          /// allowChange is true, so an existing "1001" is kept when called with the default.
          /// </summary>
          public void SetOrderNumberBase(bool allowChange = false)
          {
               if (string.IsNullOrEmpty(this.OrderNumberBase) || allowChange)
                    this.OrderNumberBase = this.ApplicationSettings.State.GetNewOrderNumber();
          }

          /// <summary>
          /// With merge true, null or empty fields in orderDetails leave the current values alone.
          /// With merge false every field is copied, nulls included. For example, CustomerEmail ""
          /// keeps the existing email when merging but clears it otherwise. Customer must already
          /// exist.
          /// </summary>
          public void SetOrderDetails(OrderDetails orderDetails, bool merge = true)
          {
               if (!merge || !string.IsNullOrEmpty(orderDetails.OrderNumber))
                    this.OrderNumberBase = orderDetails.OrderNumber;

               if (!merge || !string.IsNullOrEmpty(orderDetails.Password))
                    this.Password = orderDetails.Password;

               if (!merge || !string.IsNullOrEmpty(orderDetails.CustomerNameFirst))
                    this.Customer.NameFirst = orderDetails.CustomerNameFirst;

               if (!merge || !string.IsNullOrEmpty(orderDetails.CustomerNameLast))
                    this.Customer.NameLast = orderDetails.CustomerNameLast;

               if (!merge || !string.IsNullOrEmpty(orderDetails.CustomerEmail))
                    this.Customer.Email = orderDetails.CustomerEmail;

               if (!merge || !string.IsNullOrEmpty(orderDetails.CustomerPhone))
                    this.Customer.Phone = orderDetails.CustomerPhone;
          }

          /// <summary>
          /// A flat snapshot that includes the computed Identifier, and leaves out notes, items,
          /// event and the customer's birth fields and Id.
          /// </summary>
          public OrderDetails GetOrderDetails()
          {
               OrderDetails orderDetails;
               orderDetails = new OrderDetails()
               {
                    Identifier = this.Identifier,
                    OrderNumber = this.OrderNumberBase,
                    Password = this.Password,
                    CustomerNameFirst = this.Customer.NameFirst,
                    CustomerNameLast = this.Customer.NameLast,
                    CustomerEmail = this.Customer.Email,
                    CustomerPhone = this.Customer.Phone
               };
               return orderDetails;
          }

          public static string GetIdentifier(string orderNumberBase, string password)
          {
               // Plain concatenation, where a null part counts as empty, so null plus "57" gives
               // "57".
               return orderNumberBase + password;
          }

          protected override string[] DoGetValidationPropertyNames()
          {
               return new string[] { nameof(this.Customer) };
          }

          protected override UserMessage DoGetValidationObjectError()
          {
               return null;
          }

          protected override UserMessage DoGetValidationPropertyError(string propertyName)
          {
               switch (propertyName)
               {
                    case nameof(Customer):
                         // Customer must be non-null here, and this error only says that the
                         // contact is invalid, not which of its fields failed.
                         if(!this.Customer.IsValid)
                              return new UserMessage(UserMessageType.ValidationError, MessageIds.OrderCustomerInvalid, propertyName, MessageTexts.OrderCustomerInvalid);
                         break;
               }
               return null;
          }

           /// <summary>
           /// Each flag turns on one group of values to take from order, which must be non-null.
           /// The two contact flags are passed straight through to Contact.ApplyDetails.
           /// </summary>
           public void ApplyDetails(Order order, bool applyIdProperties = true, bool applyUserProperties = true, bool applyContactIdProperties = true, bool applyContactUserProperties = true, bool applyItems = true)
          {
               if(applyIdProperties)
               {
                    this.OrderNumberBase = order.OrderNumberBase;
                    this.Password = order.Password;
               }

               if(applyUserProperties)
               {
                    this.Notes = order.Notes;
               }

               // The customer is updated in place, so existing references to it see the new
               // values. Items are shared with the other order, as Copy shares them.
               if(applyContactIdProperties || applyContactUserProperties)
               {
                    this.Customer.ApplyDetails(order.Customer, applyContactIdProperties, applyContactUserProperties);
               }

               if(applyItems)
               {
                    this.Items = order.Items;
               }
          }

          /// <summary>
          /// The constructor call creates a new random password and an empty Customer but no order
          /// number. With CopyDepth.None those stay as they are. Any other depth copies the number
          /// base, password and notes. Full gives the copy its own Customer copy, which keeps the
          /// same contact Id, while other depths share the Customer object, and Items is always the
          /// same list.
          /// </summary>
          public Order Copy(CopyDepth depth)
          {
               Order newOrder;
               newOrder = new Order(this.ApplicationSettings, generateOrderNumber: false);

               if (depth != CopyDepth.None)
               {
                    newOrder.OrderNumberBase = this.OrderNumberBase;
                    newOrder.Password = this.Password;
               }

               if (depth != CopyDepth.None)
               {
                    newOrder.Notes = this.Notes;
                    // Only Full depth copies the contact, so changes to the customer of a shallow
                    // copy also show up in the original.
                    newOrder.Customer = depth == CopyDepth.Full ? this.Customer.Copy(CopyDepth.Full) : this.Customer;
                    newOrder.Items = this.Items;
               }
               return newOrder;
          }

          public TResult CopyAs<TResult>(CopyDepth depth) where TResult : Order
          {
               return this.Copy(depth).CastTo<TResult>(throwException: true);
          }

          public ICopyable CopyObject(CopyDepth depth)
          {
               return this.Copy(depth);
          }
     }
}
