/*
 * Keeps every registered operation both in registration order and grouped by exact runtime type,
 * and runs a foreground dispatcher thread that starts operations once they are ready. The thread
 * wakes every 500 ms, or at once when a registration sets the wait handle. It takes an array copy
 * of the ordered list and calls Start on each operation that is not starting, running, finishing
 * or finished and reports CanStart. Registration also numbers the operation, puts an OperationInfo
 * at the front of an observable list and subscribes to its change events. Dispose stops the thread
 * before releasing the lock and the wait handle.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using PhotoKioskGenerator;
using Priveria.Extensions.System.Threading;

namespace Priveria.PhotoKioskGenerator.Operations
{
    public class OperationController : IDisposable
    {
        #region -- Construction --

        const int C_DISPATCHER_SCHEDULE_MILLISECONDS = 500;

        Dictionary<Type, List<Operation>> _operationsByType;
        List<Operation> _operationsByOrder;
        Thread _operationsDispatcherThread;
        /// <summary>
        /// Auto-reset, so each Set wakes the dispatcher for a single pass. Several registrations
        /// made before it wakes still cost one pass, and that pass sees all of them in the copied
        /// list.
        /// </summary>
        EventWaitHandle _operationsDispatcherWaitHandle = new AutoResetEvent(false);
        ReaderWriterLockSlim _operationsLocker = new ReaderWriterLockSlim();

        public OperationController()
        {
            _operationsByType = new Dictionary<Type, List<Operation>>();
            _operationsByOrder = new List<Operation>();
            OperationsInfo = new ObservableCollection<OperationInfo>();

            _operationsDispatcherThread = new Thread(DispatcherThreadMain);
            _operationsDispatcherThread.Name = "OperationController Dispatcher Thread";
            // Foreground, so the process keeps running until Dispose aborts this thread.
            _operationsDispatcherThread.IsBackground = false;
            _operationsDispatcherThread.Start();
        }

        protected void DispatcherThreadMain()
        {
            try
            {
                while (true)
                {
                    // The result of WaitOne is ignored: a signal and a timeout lead to the same
                    // scan, so an operation whose CanStart turns true without any registration is
                    // started within about half a second.
                    _operationsDispatcherWaitHandle.WaitOne(C_DISPATCHER_SCHEDULE_MILLISECONDS);

                    // Make a copy so we can determine 'ordered' state inside operation completed event handlers
                    // without running into issues where the data hasn't been committed yet
                    var operationsByOrder = OperationsByOrder;
                    foreach (var operation in operationsByOrder)
                    {
                        var opState = operation.State;
                        if (Operation.OperationStateIsStarting(opState) || Operation.OperationStateIsInProgress(opState) || Operation.OperationStateIsFinishingOrFinished(opState))
                            continue;

                        // The scan follows registration order, so when several operations become
                        // startable in one pass, the earlier-registered one is started first.
                        if (!operation.CanStart)
                            continue;

                        operation.Start();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Resetting the abort lets the thread leave its loop normally, so the Join in
                // Dispose returns.
                Thread.ResetAbort();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        public App Application
        {
            get { return (App)App.Current; }
        }

        #region -- Registration --

        public void RegisterOperation(Operation operation)
        {
            // Both indexes are updated inside the write lock. The handle is set only afterwards,
            // so the pass it triggers finds the new operation in its copy.
            _operationsLocker.ExecuteInWriteLock(DoRegisterOperation, operation);
            _operationsDispatcherWaitHandle.Set();
        }

        void DoRegisterOperation(Operation operation)
        {
            if (operation == null)
                throw new ArgumentNullException("operation");

            var operationsByType = DoGetOperationsByType(operation.GetType(), true);
            operationsByType.Add(operation);

            // Order is the index the operation gets in the list: the first registration gets 0 and
            // the third gets 2.
            var order = _operationsByOrder.Count;
            _operationsByOrder.Add(operation);
            operation.Order = order;
            // Inserted at the front, so the info list shows the newest operation first, the
            // reverse of the order list.
            OperationsInfo.Insert(0, new OperationInfo(Application, operation));
            operation.OperationChanged += OnOperationChanged;
        }

        private void OnOperationChanged(object sender, OperationEventArgs e)
        {
            if (e.ChangeType != OperationChangeType.State || !e.Operation.IsFinished)
                return;

            var position = GetOperationPosition(e.Operation);
        }

        #endregion

        #region -- Operations by Order --

        public Operation[] OperationsByOrder
        {
            get
            {
                return _operationsLocker.GetThreadSafeValue(DoGetOperationsByOrder, true);
            }
        }

        Operation[] DoGetOperationsByOrder()
        {
            return _operationsByOrder.ToArray();
        }

        public int OperationsCount
        {
            get
            {
                return _operationsLocker.GetThreadSafeValue(DoGetOperationsCount, false);
            }
        }

        int DoGetOperationsCount()
        {
            return _operationsByOrder.Count;
        }

        int GetOperationPosition(Operation operation)
        {
            return _operationsByOrder.IndexOf(operation);
        }
        #endregion

        #region -- Operations by Type --

        public Operation[] GetOperationsByType(Type operationType)
        {
            return _operationsLocker.ExecuteInReadLock(DoGetOperationsByType, operationType, true);
        }

        /// <summary>
        /// Returns a copy, or an empty array for a type never registered, so callers cannot change
        /// the index.
        /// </summary>
        Operation[] DoGetOperationsByType(Type operationType)
        {
            var operations = DoGetOperationsByType(operationType, false);
            if (operations == null)
                return new Operation[0];

            return operations.ToArray();
        }

        /// <summary>
        /// With autoCreate false, a missing type yields null; with true, an empty list is added and
        /// returned, which registration relies on. Keys are exact runtime types, so a subclass's
        /// operations are not listed under its base type.
        /// </summary>
        List<Operation> DoGetOperationsByType(Type operationType, bool autoCreate)
        {
            List<Operation> operations;
            if (_operationsByType.TryGetValue(operationType, out operations))
                return operations;

            if (autoCreate)
            {
                operations = new List<Operation>();
                _operationsByType.Add(operationType, operations);
            }

            return operations;
        }
        #endregion

        #region -- Progress MonitorInfo (Operations Info Collection) --

        public ObservableCollection<OperationInfo> OperationsInfo
        { get; private set; }

        #endregion

        #region -- IDisposable Members --

        public void Dispose()
        {
            if (_operationsDispatcherThread != null)
            {
                _operationsDispatcherThread.Abort();
                // The dispatcher uses the lock and the wait handle, so they are released after it ends.
                _operationsDispatcherThread.Join();
            }

            // Unsubscribing stops later changes of these operations from calling back into the
            // disposed controller.
            foreach (var operation in OperationsByOrder)
                operation.OperationChanged -= OnOperationChanged;
            _operationsDispatcherWaitHandle.Dispose();
            _operationsLocker.Dispose();
        }

        #endregion
    }
}
