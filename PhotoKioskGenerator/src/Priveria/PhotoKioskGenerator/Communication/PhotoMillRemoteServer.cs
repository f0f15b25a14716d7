/*
 * Exposes the kiosk application to other local processes over a named-pipe WCF endpoint. A
 * dedicated listen thread opens a ServiceHost around this single object and sleeps until Stop
 * aborts it; the host is then closed. Incoming IRemote calls read the application's current event,
 * validate and add orders, list products and return debug text, and they turn exceptions into
 * Failure results instead of letting them propagate. Adding an order is passed to the UI
 * dispatcher thread. When the host faults, the application is asked to stop and restart the server
 * after a pause.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Diagnostics;
using System.Threading;
using PhotoKioskGenerator;
using Priveria.PhotoMill;
using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Communication.Model;
using Priveria.PhotoMill.Model.Orders;

namespace Priveria.PhotoKioskGenerator.Communication
{
    /// <summary>
    /// Single instancing is required because the host wraps this existing object rather than a
    /// service type, so every client call shares the one Application and LogWriter.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed class PhotoMillRemoteServer : IRemote
    {
        #region -- Constants --

        private const string C_MODULE_NAME = "PhotoMill Remote Process Server";

        #endregion

        /// <summary>
        /// The application must not be null, because the setter throws. A null logWriter is
        /// accepted and turns logging off.
        /// </summary>
        public PhotoMillRemoteServer(IApplication application, ILogWriter logWriter)
        {
            Application = application;
            LogWriter = logWriter;
        }

        public ILogWriter LogWriter
        { get; private set; }

        IApplication _application;
        public IApplication Application
        {
            get
            {
                return _application;
            }

            private set
            {
                if (value == null)
                    throw new ArgumentNullException("Application");

                _application = value;
            }
        }

        #region -- ServiceHost --

        ServiceHost _serviceHost;

        #endregion

        #region -- Lifecycle --

        /// <summary>
        /// Holds the thread that owns the open host. Stop does not clear it, so Start calls Stop
        /// whenever it is non-null, even after an earlier Stop.
        /// </summary>
        Thread _listenThread;

        /// <summary>
        /// Calling Start again stops the current listen thread first, so at most one host is
        /// opened by this path.
        /// </summary>
        public void Start()
        {
            if (_listenThread != null)
                Stop();

            _listenThread  = new Thread(ListenOnThread);
            _listenThread.Name = "PhotoMill Remote Server Listen Thread";
            // Threads are foreground by default, so while the listen thread sleeps the process
            // cannot end unless Stop is called.
            _listenThread.Start();
        }

        /// <summary>
        /// Abort lands in ListenOnThread's catch, which resets it so the thread ends normally and
        /// the finally closes the host. Stop waits for that, so the host is closed when it returns.
        /// </summary>
        public void Stop()
        {
            if (_listenThread != null)
            {
                _listenThread.Abort();
                _listenThread.Join();
            }
        }

        ServiceHost OpenServiceHost()
        {
            // Passing this instance to ServiceHost is what needs the Single instance mode. The
            // base address and endpoint path both come from PhotoMillRemote, and
            // NetNamedPipeBinding only accepts clients on the same machine.
            var serviceHost = new ServiceHost(this, new Uri[] { PhotoMillRemote.ServiceHostUri });
            serviceHost.AddServiceEndpoint(typeof (IRemote), new NetNamedPipeBinding(), PhotoMillRemote.EndpointPath);
            // The fault handler is attached before Open, so a fault while listening triggers the
            // restart path; CloseServiceHost detaches it again.
            serviceHost.Faulted += OnServiceHostFaulted;
            serviceHost.Open();
            LogMessage(String.Format("{0} Started. Now listening for connections at \"{1}\"",
                C_MODULE_NAME, serviceHost.Description.Endpoints[0].Address), EventLogEntryType.Information);
            return serviceHost;
        }

        /// <summary>
        /// Close is only attempted when Opened; any other host, a faulted one among them, is
        /// aborted so its listener is released.
        /// </summary>
        void CloseServiceHost(ServiceHost host)
        {
            if (host == null)
                return;

            if (host.State == CommunicationState.Opened)
                host.Close();
            else
                host.Abort();

            host.Faulted -= OnServiceHostFaulted;
        }

        void ListenOnThread()
        {
            ServiceHost serviceHost = null;
            try
            {
                serviceHost = OpenServiceHost();
                // The host needs no work from this thread, so sleeping forever just keeps the
                // thread alive until Stop aborts it.
                Thread.Sleep(Timeout.Infinite);
            }
            catch (ThreadAbortException)
            {
                // Cancelling the abort lets the finally block close the host and the Stopped
                // message still be logged, instead of the abort being raised again at the end of
                // the catch.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                // Any other failure, such as Open throwing, is reported to the application as
                // critical, and then the thread ends.
                Application.OnCriticalException(ex, C_MODULE_NAME);
            }
            finally
            {
                CloseServiceHost(serviceHost);
            }

            LogMessage(String.Format("{0} Stopped", C_MODULE_NAME), EventLogEntryType.Information);
        }

        /// <summary>
        /// The restart goes through the application rather than calling Start directly, with a
        /// 10-second pause between stop and start that blocks the thread raising Faulted. A failure
        /// in either step is only reported as a warning and is not retried.
        /// </summary>
        void OnServiceHostFaulted(object sender, EventArgs e)
        {
            LogMessage(String.Format("{0} Entered Faulted State. Restarting ...",
                C_MODULE_NAME), EventLogEntryType.Warning);

            try
            {
                this.Application.RemoteServerStop();
                Thread.Sleep(10000);
                this.Application.RemoteServerStart();
            }
            catch (Exception ex)
            {
                Application.OnWarningException(ex, C_MODULE_NAME);
            }
        }

        #endregion

        #region -- IRemote Members --

        /// <summary>
        /// Success means only that ShowMessage returned without throwing.
        /// </summary>
        public RemoteOperationResult SendText(string text)
        {
            try
            {
                Application.ShowMessage(text);
                return RemoteOperationResult.Success;
            }
            catch (Exception ex)
            {
                return GetErrorResult(ex);
            }
        }

        /// <summary>
        /// Returns Failure without changing the event when no event is loaded or the customer data
        /// fails validation. Otherwise it assigns an order number base, appends the order on the UI
        /// thread and returns the order's details.
        /// </summary>
        public RemoteOperationResult AddOrder(OrderDetails orderDetails, out OrderDetails order)
        {
            order = null;

            try
            {
                // Check EventId
                if (Application.CurrentEvent == null)
                    return new RemoteOperationResult(
                        RemoteOperationResultCode.Failure,
                        MessageIds.RpcNoEventLoaded, "",
                        MessageTexts.RpcNoEventLoaded);

                var orderModel = new Order(Application.Settings, orderDetails, false);
                // The IDataErrorInfo view is used below: its indexer gives the error text for a
                // property, and an empty result means Email passed validation.
                IDataErrorInfo customer = orderModel.Customer;

                var errors = new List<UserMessage>();
                // Only these four customer fields are checked. Each error id has "Contact."
                // replaced by "Order.Customer.", and its context becomes "Customer." plus the
                // property, for example Customer.Email.
                foreach (var property in new string[] { "NameFirst", "NameLast", "Email", "Phone" })
                {
                    var validationError = orderModel.Customer.GetValidationPropertyError(property);
                    if (validationError == null)
                        continue;

                    var id = validationError.Id.Replace("Contact.", "Order.Customer.");
                    errors.Add(new UserMessage(validationError.MessageType, id, String.Concat("Customer.", property), validationError.Text, validationError.Args));
                }

                // If there is a valid email address, it has to be confirmed
                if (!String.IsNullOrEmpty(orderModel.Customer.Email) && String.IsNullOrEmpty(customer["Email"]))
                {
                    if (String.IsNullOrEmpty(orderDetails.CustomerEmailConfirmation))
                    {
                        errors.Add(new UserMessage(
                            MessageIds.OrderCustomerEmailConfirmationEmpty,
                            MessageContexts.CustomerEmailConfirmation,
                            MessageTexts.OrderCustomerEmailConfirmationEmpty));
                    }
                    else if (!String.Equals(orderModel.Customer.Email, orderDetails.CustomerEmailConfirmation, StringComparison.OrdinalIgnoreCase))
                    {
                        errors.Add(new UserMessage(
                            MessageIds.OrderCustomerEmailConfirmationMismatch,
                            MessageContexts.CustomerEmailConfirmation,
                            MessageTexts.OrderCustomerEmailConfirmationMismatch,
                            orderDetails.CustomerEmailConfirmation, orderModel.Customer.Email));
                    }
                }

                // All field errors are returned together, not just the first.
                if (errors.Count > 0)
                    return new RemoteOperationResult(RemoteOperationResultCode.Failure, errors.ToArray());

                orderModel.SetOrderNumberBase(false);

                // Important: We have to call the AddOrder method on the Main/Application thread because it is bound and locked to it.
                App.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ParameterizedThreadStart)this.DoAddOrder, orderModel);
                // Dispatcher.Invoke is synchronous, so DoAddOrder has already added and saved the
                // order when these details are read.
                order = orderModel.GetOrderDetails();
                return RemoteOperationResult.Success;
            }
            catch (Exception ex)
            {
                return GetErrorResult(ex);
            }

        }

        /// <summary>
        /// Takes an object because it is invoked as a ParameterizedThreadStart; the cast helper
        /// turns it back into an Order before it is added to the current event and the order list
        /// is saved.
        /// </summary>
        void DoAddOrder(object orderModel)
        {
            var order = Extensions.System.Converters.CastTo<Order>(orderModel, true);
            Application.CurrentEvent.Orders.Orders.Add(order);
            Application.CurrentEvent.Orders.Save();
        }

        public RemoteOperationResult GetOrder(string orderNumber, out OrderDetails order)
        {
            order = null;

            try
            {
                if (Application.CurrentEvent == null)
                    return new RemoteOperationResult(RemoteOperationResultCode.Failure, MessageIds.RpcNoEventLoaded, "", MessageTexts.RpcNoEventLoaded);

                // An unknown order number is not an error: the result is Success with no order.
                var orders = Application.CurrentEvent.Orders.Orders;
                if (orders.Contains(orderNumber))
                    order = orders[orderNumber].GetOrderDetails();

                return RemoteOperationResult.Success;
            }
            catch (Exception ex)
            {
                return GetErrorResult(ex);
            }
        }

        /// <summary>
        /// The products that the current event offers.
        /// </summary>
        public RemoteOperationResult GetProducts(out ProductDetailsCollection productsDetails)
        {
            productsDetails = null;

            try
            {
                if (Application.CurrentEvent == null)
                    return new RemoteOperationResult(RemoteOperationResultCode.Failure, MessageIds.RpcNoEventLoaded, "", MessageTexts.RpcNoEventLoaded);

                // The collection is created only after the event check, so a Failure leaves
                // productsDetails null, while an event with no products yields an empty
                // collection.
                productsDetails = new ProductDetailsCollection();
                foreach (var product in Application.CurrentEvent.ProductsAvailable)
                    productsDetails.Add(new ProductDetails(product));

                return RemoteOperationResult.Success;
            }
            catch (Exception ex)
            {
                return GetErrorResult(ex);
            }
        }

        /// <summary>
        /// Unlike the other operations, this one does not depend on a loaded event.
        /// </summary>
        public RemoteOperationResult GetDebugInfo(out string debugInfo)
        {
            debugInfo = Application.DebugInfo;
            return RemoteOperationResult.Success;
        }

        #endregion

        #region -- Private MemberFunctions --

        /// <summary>
        /// The exception message appears twice: formatted into the RpcUnknownError text and passed
        /// alone as an argument. The exception itself is not logged here.
        /// </summary>
        RemoteOperationResult GetErrorResult(Exception ex)
        {
            return new RemoteOperationResult(
                    RemoteOperationResultCode.Failure,
                    MessageIds.RpcUnknownError, "",
                    String.Format(MessageTexts.RpcUnknownError, ex.Message),
                    ex.Message);
        }

        /// <summary>
        /// All logging goes through here, so a null LogWriter silently disables output.
        /// </summary>
        private void LogMessage(string message, EventLogEntryType logEntryType, int? messageId = null)
        {
            if (LogWriter == null)
                return;

            LogWriter.LogMessage(message, logEntryType, messageId);
        }

        #endregion
    }
}
