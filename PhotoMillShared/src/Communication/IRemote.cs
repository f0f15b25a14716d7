using System;
using System.Linq;
using System.ServiceModel;
using Priveria.PhotoMill.Communication.Model;

namespace Priveria.PhotoMill.Communication
{
  /// <summary>
  /// Represents a service that can be called remotely to process incoming customer orders
  /// </summary>
  [ServiceContract]
  public interface IRemote
  {
    /// <summary>
    /// Allows any type of testing to be done by passing text that will either be displayed directly to the main application user interface,
    /// or accepted by the application via a console log
    /// </summary>
    /// <param name="text">Text to send</param>
    /// <returns>An operation result signalling success or failure</returns>
    [OperationContract]
    RemoteOperationResult SendText(string text);

    /// <summary>
    /// Submits a new order to PhotoMill
    /// </summary>
    /// <param name="orderDetails">The order to be submitted</param>
    /// <param name="order">The order once accepted. This may be a modification of the ordey passed in if the application is configured accordingly</param>
    /// <returns>An operation result signalling success or failure</returns>
    [OperationContract]
    RemoteOperationResult AddOrder(OrderDetails orderDetails, out OrderDetails order);

    /// <summary>
    /// Queries an existing order from PhotoMill
    /// </summary>
    /// <param name="orderNumber">Order number to query</param>
    /// <param name="order">The order when retrieved</param>
    /// <returns>An operation result signalling success or failure</returns>
    [OperationContract]
    RemoteOperationResult GetOrder(string orderNumber, out OrderDetails order);

    /// <summary>
    /// Retreives a list of products available for ordering from PhotoMill
    /// </summary>
    /// <param name="productsDetails">The products when retrieved</param>
    /// <returns>An operation result signalling success or failure</returns>
    [OperationContract]
    RemoteOperationResult GetProducts(out ProductDetailsCollection productsDetails);

    /// <summary>
    /// Retreives debugging information from PhotoMill
    /// </summary>
    /// <param name="debugInfo">The debugging information when retrieved</param>
    /// <returns>An operation result signalling success or failure</returns>
    [OperationContract]
    RemoteOperationResult GetDebugInfo(out String debugInfo);
  }


  #region Communication Classes

  /// <summary>
  /// Flags: values combine, e.g. Success | DataChanged = 9. The value 4 is unused.
  /// </summary>
  [Serializable]
  [Flags]
  public enum RemoteOperationResultCode
  {
    Success = 1,
    Failure = 2,
    DataChanged = 8,
    Cancelled = 16
  }

  /// <summary>
  /// UNSPECIFIED = 0 is the default value of an unset field.
  /// </summary>
  [Serializable]
  public enum UserMessageType
  {
    UNSPECIFIED = 0,
    Information = 1,
    Confirmation = 2,
    ValidationError = 3,
    SystemError = 4
  }

  #endregion

}
