/*
 * Models a contact with a Guid id, first and last name, birth month and year, phone and email.
 * Each setter goes through the base AssignPropertyValue, and the phone and email setters raise a
 * change notification for each other when that call returns true. The validation hooks check first
 * name, phone and email, one property at a time. ApplyDetails copies values into an existing
 * instance, while Copy builds a new one, and both route every value through the setters so that
 * notifications fire.
 */
using Priveria.Extensions.System;
using Priveria.Extensions.System.Net;
using Priveria.PhotoMill.Communication;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.Contacts
{
     [DataContract(IsReference = true)]
     public class Contact : SerializableModelObject, ICopyable<Contact>
     {
          private string _nameFirst;

          private string _nameLast;

          private int _birthMonth;

          private int _birthYear;

          private string _phone;

          private string _email;

          private System.Guid _id;

          /// <summary>
          /// Only this constructor assigns a fresh Guid. The protected JSON constructor below
          /// leaves every field at its default for the deserializer to fill.
          /// </summary>
          public Contact(ApplicationSettings applicationSettings): base(applicationSettings)
          {
               this.Id = System.Guid.NewGuid();
          }

          [JsonConstructor]
          protected Contact()
          { }

          [DataMember]
          public System.Guid Id
          {
               get
               {
                    return this._id;
               }
               set
               {
                    this.AssignPropertyValue(nameof(Id), value, ref this._id);
               }
          }
      
          [DataMember]
          public string NameFirst
          {
               get
               {
                    return this._nameFirst;
               }
               set
               {
                    this.AssignPropertyValue(nameof(NameFirst), value, ref this._nameFirst);
               }
          }

         [DataMember]
         public string NameLast
          {
               get
               {
                    return this._nameLast;
               }
               set
               {
                    this.AssignPropertyValue(nameof(NameLast), value, ref this._nameLast);
               }
          }

         [DataMember]
         public int BirthMonth
          {
               get
               {
                    return this._birthMonth;
               }
               set
               {
                    this.AssignPropertyValue(nameof(BirthMonth), value, ref this._birthMonth);
               }
          }

         [DataMember]
         public int BirthYear
          {
               get
               {
                    return this._birthYear;
               }
               set
               {
                    this.AssignPropertyValue(nameof(BirthYear), value, ref this._birthYear);
               }
          }
      
          [DataMember]
          public string Phone
          {
               get
               {
                    return this._phone;
               }
               set
               {
                    // A change to Phone is also announced as a change to Email, but only when
                    // AssignPropertyValue returns true.
                    if (this.AssignPropertyValue(nameof(Phone), value, ref this._phone))
                         this.OnPropertyChanged(nameof(this.Email));
               }
          }
      
          [DataMember]
          public string Email
          {
               get
               {
                    return this._email;
               }
               set
               {
                    // The mirror of the Phone setter, so a listener on either property hears about
                    // a change to the other.
                    if (this.AssignPropertyValue(nameof(Email), value, ref this._email))
                         this.OnPropertyChanged(nameof(this.Phone));
               }
          }
     
          protected override string[] DoGetValidationPropertyNames()
          {
               // Only these three properties are validated, so NameLast, the birth fields and Id
               // are never checked.
               return new string[] { nameof(this.NameFirst), nameof(this.Phone), nameof(this.Email) };
          }

          protected override UserMessage DoGetValidationObjectError()
          {
               return null;
          }

          /// <summary>
          /// Returns null when the property passes or when its name is not one of the cases below.
          /// </summary>
          protected override UserMessage DoGetValidationPropertyError(string propertyName)
          {
               switch (propertyName)
               {
                    case nameof(NameFirst):
                         if (string.IsNullOrEmpty(this.NameFirst))
                              return new UserMessage(UserMessageType.ValidationError, MessageIds.ContactNameFirstEmpty, propertyName, MessageTexts.ContactNameFirstEmpty);
                         break;
                    case nameof(Phone):
                         // An empty phone is allowed, but a non-empty one needs at least 6
                         // characters: "12345" fails and "123456" passes. The rejected value is
                         // passed on as the message argument.
                         if (!string.IsNullOrEmpty(this.Phone) && this.Phone.Length < 6)
                              return new UserMessage(UserMessageType.ValidationError, MessageIds.ContactPhoneInvalid, propertyName, MessageTexts.ContactPhoneInvalid, this.Phone);
                         break;
                    case nameof(Email):
                         // Email is required, so null or "" gives the empty error, and a non-empty
                         // value then has to pass IsValidEmailAddress(true).
                         if (string.IsNullOrEmpty(this.Email))
                              return new UserMessage(UserMessageType.ValidationError, MessageIds.ContactEmailEmpty, propertyName, MessageTexts.ContactEmailEmpty);
                         else
                              if (!this.Email.IsValidEmailAddress(true))
                              return new UserMessage(UserMessageType.ValidationError, MessageIds.ContactEmailInvalid, propertyName, MessageTexts.ContactEmailInvalid, this.Email);
                         break;
               }
               return null;
          }

          /// <summary>
          /// The two flags pick which groups are copied, and contact must be non-null whenever
          /// either flag is true. Each value goes through its setter, so changes raise
          /// notifications one by one, with Email set before Phone.
          /// </summary>
          public void ApplyDetails(Contact contact, bool applyIdProperties = true, bool applyUserProperties = true)
          {
               if(applyIdProperties)
               {
                    this.Id = contact.Id;
               }

               if(applyUserProperties)
               {
                    this.NameFirst = contact.NameFirst;
                    this.NameLast = contact.NameLast;
                    this.Email = contact.Email;
                    this.Phone = contact.Phone;
                    this.BirthMonth = contact.BirthMonth;
                    this.BirthYear = contact.BirthYear;
               }
          }

          /// <summary>
          /// The constructor gives the new contact a fresh Guid. With CopyDepth.None that Guid
          /// stays and every other field keeps its default. With any other depth all fields are
          /// copied, and Id is overwritten last, so the copy has the same identity as the original.
          /// </summary>
          public Contact Copy(CopyDepth depth)
          {
               var newContact = new Contact(this.ApplicationSettings);

               if (depth != CopyDepth.None)
               {
                    newContact.NameFirst = this.NameFirst;
                    newContact.NameLast = this.NameLast;
                    newContact.Email = this.Email;
                    newContact.Phone = this.Phone;
                    newContact.BirthMonth = this.BirthMonth;
                    newContact.BirthYear = this.BirthYear;
                    newContact.Id = this.Id;
               }

               return newContact;
          }

          public TResult CopyAs<TResult>(CopyDepth depth) where TResult : Contact
          {
               // The plain Contact built by Copy is converted with CastTo, which is asked to throw
               // rather than return a default.
               return this.Copy(depth).CastTo<TResult>(throwException: true);
          }

          /// <summary>
          /// Untyped ICopyable entry point that gives the same result as Copy.
          /// </summary>
          public ICopyable CopyObject(CopyDepth depth)
          {
               return this.Copy(depth);
          }
     }
}
