/*
 * Holds a message for the user made of a type, an id, a context, display text and format
 * arguments, serializable both as a data contract and as JSON, where the type is written as its
 * enum name. The id-based constructor works out the type from the id's prefix through
 * GetMessageType and then hands every value to the full constructor. The obsolete constructor
 * fills in a fixed placeholder id and an empty context. ToString returns the text when there is
 * any and otherwise the id in brackets.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Communication
{
     /// <summary>
     /// A message from the application to be displayed to the user
     /// </summary>
     [Serializable]
     [DataContract]
     public sealed class UserMessage 
     {
          [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
          [DataMember]
          public UserMessageType MessageType { get; private set; }

          [DataMember]
          public string Id { get; private set; }

          [DataMember]
          public string Context { get; set; }

          [DataMember]
          public string Text { get; private set; }

          [DataMember]
          public string[] Args { get; private set; }

          public override string ToString()
          {
               if (!string.IsNullOrEmpty(this.Text))
                    return this.Text;
               // Used when Text is null or empty, so for example Id "error.save" with no text
               // prints as "[error.save]".
               return $"[{this.Id}]";
          }

          /// <summary>
          /// For untranslated messages only. Calls to this constructor should be upgraded to a constructor that accepts message Ids
          /// </summary>
          [Obsolete("This is for untranslated messages only. Calls to this constructor should be upgraded to a constructor that accepts message Ids")]
          public UserMessage(UserMessageType messageType, string text) : this(messageType, "UNDEFINED", "", text) { }

          /// <summary>
          /// The type comes from the id itself, so an id such as "info.saved" gives an Information
          /// message without it being passed in.
          /// </summary>
          public UserMessage(string id, string context, string text, params string[] args) : this(GetMessageType(id), id, context, text, args) { }

          public UserMessage(UserMessageType messageType, string id, string context, string text, params string[] args)
          {
               this.MessageType = messageType;
               this.Id = id;
               this.Context = context;
               this.Text = text;
               this.Args = args;
          }

          /// <summary>
          /// messageId must not be null, because IndexOf is called on it straight away.
          /// </summary>
          public static UserMessageType GetMessageType(string messageId)
          {
               var dotIndex = messageId.IndexOf('.');
               // An id that starts with a dot, such as ".info", has an empty prefix and is
               // UNSPECIFIED.
               if (dotIndex == 0) return UserMessageType.UNSPECIFIED;
               // With no dot the whole id is the prefix, so "Success" gives Confirmation and
               // "usererror.name" gives ValidationError.
               var idPrefix = dotIndex > 0 ? messageId.Substring(0, dotIndex) : messageId;
               // Lower-casing makes the match ignore case, so "ERROR.x" and "error.x" both map to
               // SystemError.
               switch (idPrefix.ToLower())
               {
                    case "error":
                    case "systemerror":
                         return UserMessageType.SystemError;
                    case "usererror":
                    case "validationerror":
                         return UserMessageType.ValidationError;
                    case "message":
                    case "info":
                         return UserMessageType.Information;
                    case "success":
                    case "confirm":
                    case "confirmation":
                         return UserMessageType.Confirmation;
                    default:
                         return UserMessageType.UNSPECIFIED;
               }
          }
     }
}
