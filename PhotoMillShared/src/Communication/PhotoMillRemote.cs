using System;

namespace Priveria.PhotoMill.Communication
{
	public static class PhotoMillRemote
	{
		public static readonly string Protocol = "net.pipe";
		public static readonly string Host = "localhost";
		public static readonly string EndpointPath = "PhotoMillRemote";

		public static readonly string EndpointBindingName = "PhotoMillRemoteBinding";

		public static readonly string ProtocolSeparator = @"://";
		public static readonly string PathSeparator = @"/";

		/// <summary>
		/// Static initialisers run in textual order, so these URIs must stay below the strings they
		/// concatenate.
		/// </summary>
		public static readonly Uri ServiceHostUri = new Uri(Protocol + ProtocolSeparator + Host);
		public static readonly Uri ServiceEndpointUri = new Uri(Protocol + ProtocolSeparator + Host + PathSeparator + EndpointPath);
	}
}
