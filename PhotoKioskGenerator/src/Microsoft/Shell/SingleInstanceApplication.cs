using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one running copy of an application: the first copy claims a named mutex and opens an
    /// IPC channel; a later copy hands its command line to the first copy through that channel.
    /// </summary>
    public static class SingleInstanceApplication<TApp>
        where TApp : Application, ISingleInstanceApplication
    {
        private const string RemoteServiceName = "SingleInstanceApplicationService";

        private static Mutex _singleInstanceMutex;
        private static bool _ownsMutex;
        private static IpcServerChannel _channel;

        /// <summary>
        /// Returns true for the first copy; a later copy signals the first one and returns false.
        /// Throws a RemotingException when the first copy's channel cannot be reached.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string applicationIdentifier = uniqueName + "." + Environment.UserName;
            string channelName = applicationIdentifier + ".Channel";

            _singleInstanceMutex = new Mutex(true, applicationIdentifier, out _ownsMutex);
            if (_ownsMutex)
            {
                _channel = new IpcServerChannel(channelName);
                ChannelServices.RegisterChannel(_channel, true);
                RemotingServices.Marshal(new SingleInstanceRemoteService(), RemoteServiceName);
            }
            else
            {
                ChannelServices.RegisterChannel(new IpcClientChannel(), true);
                var firstInstance = (SingleInstanceRemoteService)RemotingServices.Connect(typeof(SingleInstanceRemoteService), "ipc://" + channelName + "/" + RemoteServiceName);
                firstInstance.SignalFirstInstance(Environment.GetCommandLineArgs());
            }
            return _ownsMutex;
        }

        public static void Cleanup()
        {
            if (_channel != null)
            {
                ChannelServices.UnregisterChannel(_channel);
                _channel = null;
            }
            if (_singleInstanceMutex != null)
            {
                if (_ownsMutex)
                    _singleInstanceMutex.ReleaseMutex();
                _singleInstanceMutex.Close();
                _singleInstanceMutex = null;
            }
        }
    }

    /// <summary>
    /// Lives in the first copy and passes a later copy's arguments to the application on its UI thread.
    /// </summary>
    internal sealed class SingleInstanceRemoteService : MarshalByRefObject
    {
        public void SignalFirstInstance(string[] args)
        {
            var application = Application.Current;
            if (application == null)
                return;

            application.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => ((ISingleInstanceApplication)application).SignalExternalCommandLineArgs(args)));
        }

        /// <summary>
        /// The service lives as long as the channel, not for the default lease.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
