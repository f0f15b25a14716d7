/*
 * Bundles a flag-valued result code with a list of user messages so any remote call can report
 * outcome and explanations in one serializable object. Shared ready-made instances cover the
 * common outcomes with no messages; callers add messages by growing the array one entry at a time,
 * and IsSuccess and IsDataChanged test single flags of Result.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

using Priveria.PhotoMill.Communication;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Communication
{
    /// <summary>
    /// A composite type meant to communicate the results of a remote operation,
    /// it's result and any applicable operation-specific messages.  Designed to be
    /// serializable and compatible with various extant communications layers common
    /// to mobile devices, as well as WCF
    /// </summary>
    [Serializable]
    [DataContract]
    public class RemoteOperationResult
    {
        private UserMessage[]  _messages;

        /// <summary>
        /// These shared instances are the same object for every caller, so AddMessage or
        /// ClearMessages on one of them changes it everywhere it is used.
        /// </summary>
        public static readonly RemoteOperationResult Success = 
            new RemoteOperationResult(RemoteOperationResultCode.Success, new UserMessage[0]);
        public static readonly RemoteOperationResult SuccessWithDataChange = 
            new RemoteOperationResult(RemoteOperationResultCode.Success | RemoteOperationResultCode.DataChanged, new UserMessage[0]);
        public static readonly RemoteOperationResult Cancelled =
            new RemoteOperationResult(RemoteOperationResultCode.Success | RemoteOperationResultCode.Cancelled, new UserMessage[0]);
        public static readonly RemoteOperationResult Failure = 
            new RemoteOperationResult(RemoteOperationResultCode.Failure, new UserMessage[0]);

        /// <summary>
        /// Wraps one message built from the id, context, text and format arguments into a
        /// one-element array.
        /// </summary>
        public RemoteOperationResult(RemoteOperationResultCode result, String messageId, String messageContext, String messageText, params String[] messageArgs)
        {
            this.Result = result;
            UserMessage[] messages = {new UserMessage(messageId, messageContext, messageText, messageArgs)};
            
            Messages = messages;
        }

        /// <summary>
        /// Passing null explicitly for messages leaves Messages null; MessagesText and AddMessage
        /// both handle that case.
        /// </summary>
        public RemoteOperationResult(RemoteOperationResultCode result, params UserMessage[] messages)
        {
            this.Result = result;
            this.Messages = messages;
        }

        [DataMember]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public RemoteOperationResultCode Result { get; set; }

        [DataMember]
        public UserMessage[] Messages
        {
            get { return _messages; }
            private set { _messages = value; }
        }

        public String MessagesText
        {
            get
            {
                // A null array gives an empty string; otherwise each message's ToString() ends
                // with a line break.
                if (Messages == null) return "";
                StringBuilder messageBuilder = new StringBuilder();
                foreach (UserMessage message in Messages)
                    messageBuilder.AppendLine(message.ToString());
                return messageBuilder.ToString();
            }
        }

        public void AddMessage(UserMessage message)
        {
            if (Messages == null)
            {
                UserMessage[] messages = { message };
                Messages = messages;
                return;
            }

            // Array.Resize allocates a new array one longer and copies the old entries, so each
            // add costs time proportional to the current count.
            Array.Resize<UserMessage>(ref _messages, _messages.Length + 1);
            _messages[_messages.Length - 1] = message;
        }

        public void ClearMessages() { _messages = new UserMessage[0]; }

        public bool IsSuccess {
            // Tests only the Success bit, so Cancelled (Success | Cancelled) also reports
            // IsSuccess true, and Failure reports false.
            get { return (Result & RemoteOperationResultCode.Success) == RemoteOperationResultCode.Success; }
        }

        public bool IsDataChanged
        {
            get { return (Result & RemoteOperationResultCode.DataChanged) == RemoteOperationResultCode.DataChanged; }
        }
    }
}
