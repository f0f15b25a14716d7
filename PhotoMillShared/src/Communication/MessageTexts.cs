/*
 * Holds the fixed user-facing message strings as static readonly fields on one static class,
 * grouped by prefix: remote procedure server errors, order placement, customer and contact
 * validation, image collection titles, and slideshow publish settings. The few that contain {0}
 * are composite format strings. Callers fill them with one argument, for example through
 * string.Format.
 */
namespace Priveria.PhotoMill.Communication
{
    public static class MessageTexts
    {
        /// <summary>
        /// {0} takes the error details, and the escaped quotes put literal quotation marks around
        /// them. Any literal brace added to a string used with string.Format must be doubled, or
        /// formatting throws.
        /// </summary>
        public static readonly string RpcUnknownError = "Unexpected Error in PhotoMill Server. Details were: \"{0}\"";
        public static readonly string RpcNoResponse =
            "Could not communicate with PhotoMill Remote Procedure Server";
        public static readonly string RpcNoEventLoaded = "PhotoMill does not have a current photographic event loaded. You must create or open an event before orders can be received.";
        /// <summary>
        /// {0} takes the order number.
        /// </summary>
        public static readonly string OrderAddSuccess = "Your order has been placed successfully. Your order number is {0}";
        public static readonly string OrderCustomerEmailConfirmationEmpty = "You must enter your email address a second time, into the \"confirmation\" field";
        public static readonly string OrderCustomerEmailConfirmationMismatch = "You have mis-typed your email address into one of the two email fields. Please fix the incorrect email address.";
        public static readonly string ImageCollectionTitleEmpty = "You must enter a title";
        public static readonly string ImageCollectionTitleDefaultUnchanged = "You must change the default title by typing over any placeholders with the relevant information";
        public static readonly string OrderCustomerInvalid = "Please correct the highlighted problems with the customer details";
        public static readonly string ContactNameFirstEmpty = "You must enter a customer first name";
        public static readonly string ContactPhoneInvalid = "Please enter a valid phone number";
        public static readonly string ContactEmailEmpty = "You must enter your email address";
        public static readonly string ContactEmailInvalid = "You must enter a valid email address";
        /// <summary>
        /// The wording accepts zero, so only a negative spacing value fits this message.
        /// </summary>
        public static readonly string PublishOperationSettingsSlideshowInterstitialSlideSpacingLT0 = "You must enter a number zero or greater";
        public static readonly string PublishOperationSettingsSlideshowInterstitialSlidePathInvalid = "The folder specified for interstitial slides does not exist or cannot be opened";
        /// <summary>
        /// The text names JPEG images only, even though the check behind it is not in this class.
        /// </summary>
        public static readonly string PublishOperationSettingsSlideshowInterstitialSlidePathNoImages = "The folder specified for interstitial slides does not contain any images. You should select a folder containing at least one JPEG image";
    }
}
