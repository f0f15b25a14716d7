using System.Collections.ObjectModel;
using Priveria.Extensions.System;

namespace Priveria.PhotoMill.Communication
{
    /// <summary>Contains ids that represent message entries.</summary>
    /// 
    /// <remarks>
    /// <para>
    /// Any code in the PhotoMill application that needs to display a UI 
    /// message to the user OR create a new entry in the application log 
    /// .txt file, MUST use an id here. Refer to this as the central 
    /// category for all message UI and logging.
    /// </para>
    /// 
    /// <para>
    /// Note that these ids must be unique. They are constant ids that 
    /// should not be modified or recycled once assigned to a specific 
    /// message/usage. 
    /// </para>
    /// </remarks>
    public static class MessageIds
    {
        #region RPC Errors

        /// <summary>Occurs when a problem is encountered while making an RPC call to the server.</summary>
        public static readonly string RpcUnknownError = "Error.Rpc.Unknown";
        /// <summary>Occurs when an RPC call to the server did not return any response.</summary>
        public static readonly string RpcNoResponse = "Error.Rpc.NoResponse";
        /// <summary>Occurs when an RPC call does not specify the current event but the client does not have one loaded.</summary>
        public static readonly string RpcNoEventLoaded = "Error.Rpc.NoEventLoaded";

        #endregion
        #region Order Stuff
        /// <summary>"Order added successfully".</summary>
        public static readonly string OrderAddSuccess = "Confirmation.Order.Add.Success";

        #region Validation Errors
        /// <summary>Occurs when the user has not entered a confirmation email. Because of this we do not know that it is a valid email assress.</summary>
        public static readonly string OrderCustomerEmailConfirmationEmpty = "ValidationError.Order.Customer.EmailConfirmation.Empty";
        /// <summary>Occurs when the user has entered mismatching email strings</summary>
        public static readonly string OrderCustomerEmailConfirmationMismatch = "ValidationError.Order.Customer.EmailConfirmation.Mismatch";
        #endregion

        #endregion
        #region Image Collection Stuff
        #region Validation Errors
        /// <summary>Occurs when the user sets a blank Title for the Image Collection</summary>
        public static readonly string ImageCollectionTitleEmpty = "ValidationError.ImageCollection.Title.Empty";
        /// <summary>Occurs when the user has failed to set the collection title.</summary>
        public static readonly string ImageCollectionTitleDefaultUnchanged = "ValidationError.ImageCollection.Title.DefaultUnchanged";
        #endregion
        #endregion
        #region Contact/Customer Validation Errors
        /// <summary>Occurs when there is a problem with a Billing Address.</summary>
		public static readonly string OrderCustomerInvalid = "ValidationError.Order.Customer.Invalid";
        /// <summary>Occurs when a contact first name is empty</summary>
        public static readonly string ContactNameFirstEmpty = "ValidationError.Contact.NameFirst.Empty";
        /// <summary>Occurs when a contact phone number is not in the expected format</summary>
		public static readonly string ContactPhoneInvalid = "ValidationError.Contact.Phone.Invalid";
        /// <summary>Occurs when a contact email address is empty</summary>
        public static readonly string ContactEmailEmpty = "ValidationError.Contact.Email.Empty";
        /// <summary>Occurs when a contact email address is not in an expected format.</summary>
        public static readonly string ContactEmailInvalid = "ValidationError.Contact.Email.Invalid";
        #endregion
        #region Publish Operation Settings Validation Errors
        /// <summary>Occurs when the user has set negative slide spacing for the slideshow.</summary>
        public static readonly string PublishOperationSettingsSlideshowInterstitialSlideSpacingLT0
            = "ValidationError.PublishOperationSettings.SlideshowInterstitialSlideSpacing.LT0";
        /// <summary>Occurs when the user has specified a path for the slideshow template images folder that does not exist.</summary>
        public static readonly string PublishOperationSettingsSlideshowInterstitialSlidePathInvalid
            = "ValidationError.PublishOperationSettings.SlideshowInterstitialSlidePath.Invalid";
        /// <summary>Occurs when the user has specified a path for the slideshow template images folder that contains no images.</summary>
        public static readonly string PublishOperationSettingsSlideshowInterstitialSlidePathNoImages
            = "ValidationError.PublishOperationSettings.SlideshowInterstitialSlidePath.NoImages";

        #endregion
    }
}
