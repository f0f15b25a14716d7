using System;
using System.Linq;
using Priveria.PhotoMill.Communication.Model;
using System.ServiceModel;

namespace Priveria.PhotoMill.Communication
{
	/// <summary>
	/// RemoteClient
	/// Also known as the "Proxy" class.
	/// Remote allows consumers (potentially untrusted input sources) to make use of the functionality offered by PhotoMill host process core assemblies.
	/// </summary>
	public class PhotoMillRemoteClient : IRemote, IDisposable
	{
		private System.ServiceModel.ChannelFactory<IRemote> _remoteChannelFactory;
		private IRemote _remoteChannel;


		public PhotoMillRemoteClient()
		{

		}




		#region Connection



		/// <summary>
		/// Connect
		/// </summary>
		/// <returns>bool indicating successful connected state as a result of the call</returns>
		public bool Connect()
		{
			// shut down any existing connection
			if (_remoteChannelFactory != null) Disconnect();

			// assemble a new connection
			_remoteChannelFactory = new ChannelFactory<IRemote>(new NetNamedPipeBinding(), new EndpointAddress(PhotoMillRemote.ServiceEndpointUri));
			// The channel left from an earlier factory is closed before a new one replaces it.
			CloseChannel();
			return OpenChannel();
		}


		private bool OpenChannel()
		{
			_remoteChannel = _remoteChannelFactory.CreateChannel();
			var localChannel = _remoteChannel as ICommunicationObject;
			if (localChannel == null) return false;
			// Opening connects to the server, so a server that is not running leaves no channel
			// and the call reports no response.
			try
			{
				localChannel.Open();
				return true;
			}
			catch (CommunicationException)
			{
				localChannel.Abort();
				_remoteChannel = null;
				return false;
			}
		}


		private bool CloseChannel()
		{
			var localChannel = _remoteChannel as ICommunicationObject;
			if (localChannel == null) return false;
			// A channel that is already closing counts as closed, and Close is not called on it
			// again.
			if (localChannel.State == CommunicationState.Closed || localChannel.State == CommunicationState.Closing) return true;
			// A faulted channel cannot be closed, only aborted.
			if (localChannel.State == CommunicationState.Faulted)
			{
				localChannel.Abort();
				return true;
			}

			localChannel.Close(TimeSpan.FromMilliseconds(3000));
			return localChannel.State == CommunicationState.Closed;
		}



		/// <summary>
		/// Disconnect
		/// </summary>
		public void Disconnect()
		{
			try
			{
				if (_remoteChannel != null) CloseChannel();
				if (_remoteChannelFactory != null)
				{
					// Closing a faulted or closed factory throws, so those states are skipped and
					// the factory reference is dropped anyway.
					if (_remoteChannelFactory.State != CommunicationState.Faulted && _remoteChannelFactory.State != CommunicationState.Closed)
					{
						_remoteChannelFactory.Close(new TimeSpan(0, 1, 0));
					}

					_remoteChannelFactory = null;
				}
			}
			catch (Exception)
			{
			}
		}

		private RemoteOperationResult EnsureRemoteChannel()
		{
			// A channel faulted by a failed call or a server restart is replaced by a new connection.
			if (_remoteChannel == null || (_remoteChannel as ICommunicationObject)?.State == CommunicationState.Faulted) Connect();
			// A connection failure is turned into a failure result, so callers only need to check
			// IsSuccess.
			if (_remoteChannel == null) return new RemoteOperationResult(RemoteOperationResultCode.Failure, MessageIds.RpcNoResponse, "", MessageTexts.RpcNoResponse);

			return RemoteOperationResult.Success;
		}


		#endregion

		#region IRemote Members


		/// <summary>
		/// Client Consumer API Method SendText
		/// </summary>
		/// <param name="text">Not null text</param>
		/// <returns>Remote response from the serializable remote host object</returns>
		public RemoteOperationResult SendText(string text)
		{
			var result = EnsureRemoteChannel();
			if (!result.IsSuccess) return result;

			return _remoteChannel.SendText(text);
		}

		public RemoteOperationResult AddOrder(OrderDetails orderDetails, out OrderDetails order)
		{
			var result = EnsureRemoteChannel();
			if (!result.IsSuccess)
			{
				// Out parameters must be assigned on every return path, including failure.
				order = null;
				return result;
			}

			var addResult = _remoteChannel.AddOrder(orderDetails, out order);

			return addResult;
		}

		public RemoteOperationResult GetOrder(string orderNumber, out OrderDetails order)
		{
			var result = EnsureRemoteChannel();
			if (!result.IsSuccess)
			{
				order = null;
				return result;
			}

			return _remoteChannel.GetOrder(orderNumber, out order);
		}

		public RemoteOperationResult GetProducts(out ProductDetailsCollection productsDetails)
		{
			var result = EnsureRemoteChannel();
			if (!result.IsSuccess)
			{
				productsDetails = null;
				return result;
			}

			return _remoteChannel.GetProducts(out productsDetails);
		}
		#endregion


		public RemoteOperationResult GetDebugInfo(out string debugInfo)
		{
			var result = EnsureRemoteChannel();
			if (!result.IsSuccess)
			{
				debugInfo = "";
				return result;
			}

			return _remoteChannel.GetDebugInfo(out debugInfo);
		}

		public void Dispose()
		{
			if (_remoteChannelFactory != null) Disconnect();
		}
	}
}
