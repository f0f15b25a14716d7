using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Priveria.Extensions.System;
using Priveria.Extensions.System.Threading;
using Priveria.PhotoMill.Model;

namespace Priveria.PhotoKioskGenerator.Operations
{
    public abstract class Operation
    {
        private Thread _workerThread;
        private OperationState _state;
        private String _stateMessage;
        private String _label;
        private OperationResult _result;
        private String _resultMessage;
        private StringBuilder _resultLog;
        private DateTime _timeStarted;
        private DateTime _timeFinished;
        private DateTime _timeLastUpdated;
        private DateTime _timeExpiry;
        private DateTime _timeContinueSchedule;
        private TimeSpan _timeoutDuration;
        private OperationController _controller;
        private ModelObject _operationSettings;
        private Int32 _progress;
        private Int32 _order;

        public abstract Boolean CanRunMultipleInstances { get; }

        public event OperationEventHandler OperationChanged;
        
        protected readonly ReaderWriterLockSlim DataLocker = new ReaderWriterLockSlim();

        private readonly EventWaitHandle _workerThreadWaitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Order matters. Settings must be set before the controller, because registering with the
        /// controller can read this operation. Start and finish times use MaxValue to mean "not
        /// yet", and the expiry uses it to mean "none set".
        /// </summary>
        protected Operation(OperationController controller, String label, ModelObject operationSettings)
        {
            // set the label without raising a change event
            SetLabel(label, false);

            // generate an ID for this operation
            Id = Guid.NewGuid();

            // store the operation settings
            OperationSettings = operationSettings;

            // assigning the controller in here causes the operation to be registered with the controller
            Controller = controller;

            // operation is not yet started or finished, and has no explicit expiry
            SetTimeStarted(DateTime.MaxValue, false);
            SetTimeFinished(DateTime.MaxValue, false);
            SetTimeExpiry(DateTime.MaxValue, false);
        }

        public Guid Id
        {
            get;
            private set;
        }

        public OperationController Controller
        {
            get
            {
                return _controller;
            }
            private set
            {
                if (_controller != null)
                {
                    throw new InvalidOperationException("Cannot re-assign Operation Controller");
                }
                if (value == null)
                {
                    throw new ArgumentNullException("value", "Operation Controller cannot be null");
                }

                _controller = value;
                // Registration happens inside the setter, so the controller sees the operation as
                // soon as it is assigned, and only once.
                _controller.RegisterOperation(this);
            }
        }

        public ModelObject OperationSettings
        {
            get
            {
                return _operationSettings;
            }
            private set
            {
                if (_operationSettings != null)
                {
                    throw new InvalidOperationException("Cannot replace operation settings after initialisation");
                }
                // Subclasses can override this to validate the settings. Overrides should keep the
                // null check, or null settings will be accepted.
                OnOperationsSettingsSetting(value);

                // set the operation properties from the settings
                _operationSettings = value;

                OnOperationsSettingsSet();
            }
        }

        protected virtual void OnOperationsSettingsSetting(ModelObject operationSettings)
        {
            if (operationSettings == null)
            {
                throw new ArgumentNullException("operationSettings", "Operation settings must not be null");
            }
        }

        protected virtual void OnOperationsSettingsSet()
        {

        }

        public Boolean CanStart
        {
            get
            {
                return DoGetCanStart();
            }
        }

        /// <summary>
        /// The scan walks back from Order - 1 to 0, so Order is used as an index into
        /// OperationsByOrder. It must match this operation's position in that array, or the wrong
        /// predecessors get checked.
        /// </summary>
        protected virtual Boolean DoGetCanStart()
        {
            Operation[] operations = Controller.OperationsByOrder;
            Int32 thisOperationIndex = Order;

            // check each operation until we reach this point in the sorted operation list
            // this method will return true when either;
            //    [a] no higher priority (eg no previous) operations are in progress, OR
            //    [b] every higher priority (eg every previous) operation cannot start, OR
            //    [c] there are no operations with a higher priority (eg no previous) operations at all
            for (Int32 i = thisOperationIndex - 1; i >= 0; i--)
            {
                Operation previousOperation = operations[i];

                // if the previous (or any) operation is in progress, this operation cannot start until that operation has completed
                if (previousOperation.IsInProgress)
                {
                    return false;
                }

                // This is a recursive check. Each pending predecessor runs its own CanStart scan
                // over the operations ahead of it, so the cost grows with the depth of the queue.
                if (previousOperation.IsPending && previousOperation.CanStart)
                {
                    // if the previous operation can start and hasn't had the chance, we must wait
                    return false;
                }
            }

            // no higher-priority operations are in progress and they are all unable to start
            return true;
        }

        #region State

        public OperationState State
        {
            get
            {
                return DataLocker.GetThreadSafeValue(ref _state, false);
            }
        }

        protected void SetState(OperationState value, Boolean raiseOperationChangedEvent, Boolean appendToResultLog = true)
        {
            if ( DataLocker.SetThreadSafeValue(ref _state, value) )
            {
                if (appendToResultLog)
                {
                    AppendResultLog("Operation state changed to: \"{0}\"", new object[] { value });
                }

                FlagUpdated(OperationChangeType.State, raiseOperationChangedEvent);
            }
        }
        #endregion 

        #region Progress

        /// <summary>
        /// The progress from 0 - 100
        /// </summary>
        public Int32 Progress
        {
            get
            {
                return DataLocker.GetThreadSafeValue(ref _progress, false);
            }
        }

        /// <summary>
        /// Negative values throw and values above 100 are capped at 100, so callers can overshoot
        /// without checking.
        /// </summary>
        protected void SetProgress(Int32 value, Boolean raiseOperationChangedEvent)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException("value", "Progress must be a number from 0 to 100");
            }
            if (value > 100)
            {
                value = 100;
            }

            if ( DataLocker.SetThreadSafeValue(ref _progress, value) )
            {
                FlagUpdated(OperationChangeType.Progress, raiseOperationChangedEvent);
            }
        }

        /// <summary>
        /// Sets the progress based on the ratio of items / totalitems (0.0 -> 1.0 range)
        /// </summary>
        /// <param name="items">Number of items processed thus far</param>
        /// <param name="totalItems">Total items in workload</param>
        protected void SetProgress(Int32 items, Int32 totalItems, Boolean raiseOperationChangedEvent)
        {
            if (totalItems < 0)
            {
                throw new ArgumentOutOfRangeException("totalItems", "Total items for operation progress calculation must be zero or more");
            }
            if (items < 0)
            {
                throw new ArgumentOutOfRangeException("items", "Items processed for operation progress calculation must be zero or more");
            }

            // Rounds to the nearest percent instead of truncating: adding totalItems before
            // dividing by 2*totalItems adds half a step. For example, 1 of 3 gives (200 + 3) / 6 =
            // 33, and 2 of 3 gives (400 + 3) / 6 = 67. When totalItems is zero the work counts as
            // complete, so the result is 100. items * 200 overflows Int32 once items goes above
            // about 10.7 million.
            Int32 newProgress =( ( totalItems > 0 ) ? ( ( ( items * 200 ) + totalItems ) / (totalItems * 2) ) : 100 );
            SetProgress(newProgress, raiseOperationChangedEvent);
        }
        #endregion

        /// <summary>
        /// Optional inter-operation ordering (for prioritisation in the controller)
        /// </summary>
        public Int32 Order
        {
            get
            {
                return DataLocker.GetThreadSafeValue(ref _order, false);
            }
            set
            {
                Boolean raiseOperationChangedEvent = true;
                SetOrder(value, raiseOperationChangedEvent);
            }
        }

        protected void SetOrder(Int32 value, Boolean raiseOperationChangedEvent)
        {
            // Order must be a valid index into the controller's queue, from 0 to OperationsCount -
            // 1. Because the controller already counts this operation, an empty queue still allows
            // 0.
            Int32 maxOrder = (Controller != null) ? Controller.OperationsCount - 1 : Int32.MaxValue - 1;
            if (value < 0 || value > maxOrder)
            {
                throw new ArgumentOutOfRangeException("value", "Order must fall within the Operations queue size");
            }
            

            if ( DataLocker.SetThreadSafeValue(ref _order, value))
            {
                FlagUpdated(OperationChangeType.Order, raiseOperationChangedEvent);
            }
        }

        /// <summary>
        /// Returns whether the operation is in progress (not awaiting start and not finished)
        /// </summary>
        public Boolean IsInProgress
        {
            get
            {
                return OperationStateIsInProgress(State);
            }
        }

        /// <summary>
        /// Returns whether the operation has finished (can only ever return true once for an operation, after which the result is known)
        /// </summary>
        public Boolean IsFinished
        {
            get
            {
                return OperationStateIsFinished(State);
            }
        }

        public Boolean IsFinishingOrFinished
        {
            get
            {
                return OperationStateIsFinishingOrFinished(State);
            }
        }

        public Boolean IsPending
        {
            get
            {
                return OperationStateIsPending(State);
            }
        }

        public Boolean IsPendingOrInProgress
        {
            get
            {
                return OperationStateIsPendingOrInProgress(State);
            }
        }

        public bool IsWaiting
        {
            get
            {
                return OperationStateIsWaiting(State);
            }
        }

        public bool Start()
        {
            if (!CanStart)
            {
                return false;
            }

            // Starting is set on the calling thread before the worker runs. A second Start call
            // then fails the CanStart check, because this operation is no longer pending, and
            // FlagStarting would throw on it in any case.
            FlagStarting(true);

            var thread = new Thread(Process)
                             {
                                 Name = String.Format("{0} Processing Thread [{1}]", GetType().Name, Id),
                                 IsBackground = true
                             };
            thread.Start();
            
            return true;
        }

        public void Continue()
        {
            _workerThreadWaitHandle.Set();
        }

        public void Cancel(bool cancelledByUser = true)
        {
            Abort(OperationResult.Cancelled, (cancelledByUser ? "Operation was cancelled by user" : "Operation was cancelled by system"));
        }

        protected void Process()
        {
            try
            {
                // The worker thread is recorded so that Abort from another thread can join it or
                // abort it. It is cleared in finally so a later Abort won't target a dead thread.
                _workerThread = Thread.CurrentThread;

                FlagStarted();

                DoProcess();

                // after processing ceases, the operation must be in Finishing or Finished state
                // if not, some process called exit and forgot to indicate the operation result
                if (!IsFinishingOrFinished)
                {
                    throw new Exception("Operation processing ceased without setting Finished or Finishing.");

                }

                if (IsFinished)
                {
                    // nothing to do ...
                }
                else
                {
                    // complete the operation processing
                    OperationResult result = Result;
                    // A Finishing operation still needs a result, such as one set by Abort, before
                    // it can be marked Finished.
                    if (result == OperationResult.PENDING)
                    {
                        throw new Exception("Operation processing ceased without setting Finished or Finishing.");
                    }
                    FlagFinished();
                }
            }
            catch (Exception ex)
            {
                // this may occur after Thread.Abort is called on an operation, to allow the process to abort (rollback)
                if (ex is ThreadAbortException)
                {
                    // ResetAbort cancels the automatic rethrow of ThreadAbortException, so the
                    // handler below can still log and publish a failed result.
                    Thread.ResetAbort();
                }

                // Errors while reporting the failure are swallowed. This keeps an exception from
                // escaping the background thread, which would end the process.
                try
                {
                    AppendResultLog(@"An unexpected error occured during processing and the operation was terminated. Detail of the error were as follows:
Error: {0}
Stack Trace{1}", new object[] { ex.Message, ex.StackTrace }, false, true);

                    FlagFinished(OperationResult.Failure | OperationResult.Error | OperationResult.ErrorIsCritical, "An unexpected error occured during processing. Check the result detail for more information.");
                }
                catch
                {
                }
            }
            finally
            {
                _workerThread = null;
            }
        }

        protected virtual void DoProcess()
        {
            String resultMessage;
            OperationResult result = DoProcess(out resultMessage);

            FlagFinished(result, resultMessage);
        }

        protected abstract OperationResult DoProcess(out String resultMessage);

        public String Label
        {
            get
            {
                return DataLocker.GetThreadSafeValue(ref _label, false);
            }
        }

        protected void SetLabel(String value, Boolean raiseOperationChangedEvent)
        {
            if (DataLocker.SetThreadSafeValue(ref _label, value))
            {
                if (raiseOperationChangedEvent)
                {
                    OnOperationChanged(OperationChangeType.Label);
                }
            }
        }


        #region Result

            /// <summary>
            /// The result of the operation
            /// </summary>
        public OperationResult Result
        {
            get
            {
                return DataLocker.GetThreadSafeValue(ref _result, false);
            }
        }

        private void SetResult(OperationResult value, Boolean raiseOperationChangedEvent)
        {
         if (DataLocker.SetThreadSafeValue(ref _result, value))
         {
             if (raiseOperationChangedEvent)
             {
                 OnOperationChanged(OperationChangeType.Result);
             }
         }
        }
        #endregion
        
        #region Result Log

        public String ResultLog
        {
            get
            {
                DataLocker.EnterReadLock();
                try
                {
                    return _resultLog != null ? _resultLog.ToString() : "";
                }
                finally
                {
                    DataLocker.ExitReadLock();
                }
            }
        }

        protected void AppendResultLog(String logTextFormat, object[] arguments, Boolean prependTime = true, Boolean endOfLine = true)
        {
            String text = String.Format(logTextFormat, arguments);
            AppendResultLog(text, prependTime, endOfLine);
        }

        protected void AppendResultLog(String logText, Boolean prependTime = true, Boolean endOfLine = true)
        {
            Boolean wasLocked;
            // This joins a write lock the caller already holds, such as the timed locks in Abort,
            // and only releases a lock it took itself.
            DataLocker.EnsureWriteLock(out wasLocked);

            try
            {
                if (_resultLog == null)
                {
                    _resultLog = new StringBuilder();
                }

                if (prependTime)
                {
                    // Local time is used for log readability, while the stored time fields are in
                    // UTC.
                    _resultLog.AppendFormat("{0:dd-MMM-yyyy @ HH:mm:ss} > ", DateTime.Now);
                }

                if (endOfLine)
                {
                    _resultLog.AppendLine(logText);
                }
                else
                {
                    _resultLog.Append(logText);
                }    
            }
            finally
            {
                if (wasLocked)
                {
                    DataLocker.ExitWriteLock();
                }
            }
        }

        protected void ClearResultLog()
        {
            DataLocker.EnterWriteLock();

            try
            {
                if (_resultLog == null)
                {
                    return;
                }

                _resultLog.Clear();
            }
            finally
            {
                DataLocker.ExitWriteLock();
            }
        }

        #endregion

        #region Result Message

        /// <summary>
        /// A message indicating the result details - shown with the result
        /// </summary>
        public String ResultMessage
        {
            get
            {
                return DataLocker.GetThreadSafeValue(ref _resultMessage, false);
            }
        }

        protected virtual void SetResultMessage(String value, Boolean raiseOperationChangedEvent)
        {
            if (DataLocker.SetThreadSafeValue(ref _resultMessage, value))
            {
                if (raiseOperationChangedEvent)
                {
                    OnOperationChanged(OperationChangeType.ResultMessage);
                }
            }
        }

        #endregion

        #region State Message

        public virtual String StateMessage
        {
            get
            {
                DataLocker.EnterReadLock();
                try
                {
                    return _stateMessage;
                }
                finally
                {
                    DataLocker.ExitReadLock();
                }
            }
        }

        protected virtual void SetStateMessage(String value, Boolean raiseOperationChangedEvent, Boolean appendToResultLog = true)
        {
            // The result log only gets an entry when the change event is raised as well.
            if (DataLocker.SetThreadSafeValue(ref _stateMessage, value))
            {
                if (raiseOperationChangedEvent)
                {
                    if (appendToResultLog)
                    {
                        AppendResultLog("Status Updated: \"{0}\"", new object[] { value });
                    }

                    OnOperationChanged(OperationChangeType.StateMessage);
                }
            }
        }


        #endregion

        #region Operation time management

        #region TimeoutDuration / Expiry / TimeLastUpdated

        /// <summary>
        /// Returns whether timeout is enforced (time limit was set to other than TimeSpan.MaxValue)
        /// </summary>
        public Boolean IsTimeoutEnforced
        {
            get
            {
                // MaxValue means no timeout. TimeoutDuration defaults to zero, so an operation
                // that never sets it counts as enforced with no time allowed.
                return TimeoutDuration < TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// The time the operation was last updated (updates every setting);
        /// </summary>
        public DateTime TimeLastUpdated
        {
            get
            {
                return DataLocker.GetThreadSafeValue(ref _timeLastUpdated, false);
            }
            set
            {
                Boolean raiseOperationChangedEvent = true;
                SetTimeLastUpdated(value, raiseOperationChangedEvent);
            }
        }

        protected void SetTimeLastUpdated(DateTime value, Boolean raiseOperationChangedEvent)
        {
            if (DataLocker.SetThreadSafeValue(ref _timeLastUpdated, value))
            {
                if (raiseOperationChangedEvent)
                {
                    OnOperationChanged(OperationChangeType.TimeLastUpdated);    
                }
            }
        }

        /// <summary>
        /// The DateTime of the start of processing the operation.
        /// NOTE: This time is set when the operation FIRST processes - it does not indicate the start in the awaiting operations queue, but the start of actual processing.
        /// </summary>
        public DateTime TimeStarted
        {
            get
            {
                return DataLocker.GetThreadSafeValue(ref _timeStarted, false);
            }
        }

        private void SetTimeStarted(DateTime value, Boolean raiseOperationChangedEvent)
        {
            if ( DataLocker.SetThreadSafeValue(ref _timeStarted, value) )
            {
                if (raiseOperationChangedEvent)
                {
                    OnOperationChanged(OperationChangeType.TimeStarted);
                }
            }
        }

        /// <summary>
        /// The DateTime of the completion of processing the operation
        /// </summary>
        public DateTime TimeFinished
        {
            get
            {
                return DataLocker.GetThreadSafeValue(ref _timeFinished, false);
            }
        }

        private void SetTimeFinished(DateTime value, Boolean raiseOperationChangedEvent)
        {
            if ( DataLocker.SetThreadSafeValue(ref _timeFinished, value) )
            {
                if (raiseOperationChangedEvent)
                {
                    OnOperationChanged(OperationChangeType.TimeFinished);
                }
            }
        }

        /// <summary>
        /// The time delay permitted from the time of the start of the operation before the operation has expired and must be aborted
        /// </summary>
        public TimeSpan TimeoutDuration
        {
            get
            {
                return DataLocker.GetThreadSafeValue(ref _timeoutDuration, false);
            }
            set
            {
                Boolean raiseOperationChangedEvent = true;
                SetTimeoutDuration(value, raiseOperationChangedEvent);
            }
        }

        protected void SetTimeoutDuration(TimeSpan value, Boolean raiseOperationChangedEvent)
        {
            if (DataLocker.SetThreadSafeValue(ref _timeoutDuration, value))
            {
                if (raiseOperationChangedEvent)
                {
                    OnOperationChanged(OperationChangeType.TimeoutDuration);
                }
            }
        }

        /// <summary>
        /// The date-time of when the operation should next re-evaluate whether it can start
        /// </summary>
        public DateTime TimeContinueSchedule
        {
            get
            {
                return DataLocker.GetThreadSafeValue(ref _timeContinueSchedule, false);
            }
            set
            {
                Boolean raiseOperationChangedEvent = true;
                SetTimeContinueSchedule(value, raiseOperationChangedEvent);
            }
        }

        protected void SetTimeContinueSchedule(DateTime value, Boolean raiseOperationChangedEvent)
        {
            if (DataLocker.SetThreadSafeValue(ref _timeContinueSchedule, value))
            {
                if (raiseOperationChangedEvent)
                {
                    OnOperationChanged(OperationChangeType.TimeContinueSchedule);
                }
            }
        }


        /// <summary>
        /// The time direct explicit expiry time (in addition to timeout duration)
        /// </summary>
        public DateTime TimeExpiry
        {
            get
            {
                // must acquire a read-lock before reading anything
                Boolean haveLock = !DataLocker.IsReadLockHeld && !DataLocker.IsUpgradeableReadLockHeld && !DataLocker.IsWriteLockHeld;
                if (haveLock)
                {
                    DataLocker.EnterReadLock();
                }
                try
                {
                    DateTime started = TimeStarted;
                    // The timeout only counts while the operation is in progress and has really
                    // started. Before that, TimeStarted holds MaxValue, and adding a duration to
                    // it would overflow.
                    DateTime timeoutDurationExpiry = (IsTimeoutEnforced && IsInProgress && started < DateTime.MaxValue) ? started.Add(TimeoutDuration) : DateTime.MaxValue;

                    // explicit expiry and timeout must have a limit at or before the value for timeoutduration (maxvalue when not enforced)
                    return timeoutDurationExpiry < _timeExpiry ? timeoutDurationExpiry : _timeExpiry;
                }
                finally
                {
                    if (haveLock)
                    {
                        DataLocker.ExitReadLock();
                    }
                }
            }
            set
            {
                Boolean raiseOperationChangedEvent = true;
                SetTimeExpiry(value, raiseOperationChangedEvent);
            }
        }

        protected void SetTimeExpiry(DateTime value, Boolean raiseOperationChangedEvent, Boolean appendToResultLog = true)
        {
            if (DataLocker.SetThreadSafeValue(ref _timeExpiry, value))
            {
                if (raiseOperationChangedEvent)
                {
                    if (appendToResultLog)
                    {
                        AppendResultLog("Set operation expiry time to {0:MM/dd/yy @ H:mm:ss zzz}", new object[] { value.ToLocalTime() });
                    }

                    OnOperationChanged(OperationChangeType.TimeExpiry);
                }
            }
        }

        /// <summary>
        /// Every state or progress change stamps TimeLastUpdated in UTC without raising its own
        /// event. The event raised is the one for the specific change.
        /// </summary>
        private void FlagUpdated(OperationChangeType changeType, Boolean raiseChangedEvent = true)
        {
            // update the last updated time
            Boolean raiseOperationChangedEvent = false;
            SetTimeLastUpdated(DateTime.UtcNow, raiseOperationChangedEvent);

            if (raiseChangedEvent)
            {
                OnOperationChanged(changeType);
            }
        }

        protected void FlagWaiting(Boolean waiting, TimeSpan waitDuration = default(TimeSpan), bool externalLock = false)
        {
            // A wait duration only makes sense while waiting. A zero duration means waiting with
            // no scheduled continue time.
            if (waitDuration.Ticks > 0 && !waiting)
            {
                throw new ArgumentException("Cannot specify wait timeout without setting waiting to true");
            }

            // The write lock is taken here unless the caller passes externalLock. Even with
            // externalLock, it is still taken when the caller holds an upgradeable read lock,
            // because that lock only allows the upgrade to write and does not allow writes on its
            // own.
            Boolean haveLock = !externalLock || DataLocker.IsUpgradeableReadLockHeld;
            if (haveLock)
            {
                DataLocker.EnterWriteLock();
            }

            try
            {
                OperationState state = State;
                // A finished operation is allowed so that a late waiting call after Abort is
                // ignored instead of throwing.
                if (!OperationStateIsInProgress(state) && !OperationStateIsFinished(state))
                {
                    throw new InvalidOperationException("Cannot flag waiting state for an operation that is not in progress");
                }

                // if the operation has just finished, decline to flag as waiting
                if (OperationStateIsFinished(state))
                {
                    waiting = false;
                    waitDuration = default(TimeSpan);
                }

                // set state as waiting
                if (waiting)
                {
                    state |= OperationState.Waiting ;
                }
                else
                {
                    state &= ~OperationState.Waiting;
                }

                // set the time at which waiting is expected to finish
                DateTime contSchedule = waitDuration.Ticks > 0 ? DateTime.UtcNow.Add(waitDuration) : DateTime.MinValue;
                Boolean raiseOperationChangedEvent = false;
                SetTimeContinueSchedule(contSchedule, raiseOperationChangedEvent);
                
                // event notified of changei s the Updated event, not the relevant specific event
                Boolean raiseOperationChangedEvent2 = false;
                Boolean appendToResultLog = true;
                SetState(state, raiseOperationChangedEvent2, appendToResultLog);
            }
            finally
            {
                if (haveLock)
                {
                    ExitDataWriteLock();
                }
            }

            // The change event fires only after the write lock is released, so listeners can read
            // properties without blocking on this thread's lock. The event is reported as
            // TimeLastUpdated and covers both the state and the schedule changes above.
            OnOperationChanged(OperationChangeType.TimeLastUpdated);
        }
        #endregion

        #endregion

        #region Abort

        /// <summary>
        /// (Internal call method) Aborts the processing of the operation
        /// </summary>
        private Boolean Abort(OperationResult failureReason, String failureStateMessage)
        {
            // This check is not made under the lock, so an operation that finishes just after it
            // is still marked Finishing and failed below.
            if (IsFinished)
            {
                // no attempt to abort an already finished operation
                return false;
            }

            // Log writes in Abort use timed lock attempts and skip the log entry if the lock can't
            // be had. This keeps an abort from hanging behind a worker that holds the data lock.
            if (DataLocker.TryEnterWriteLock(15000))
            {
                try
                {
                    AppendResultLog("Operation Abort called, with failure reason \"{0}\" and description \"{1}\"", new object[] { failureReason, failureStateMessage });
                }
                finally
                {
                    DataLocker.ExitWriteLock();
                }
            }

            // Finishing is set before the result so the worker can see it and wind down. The
            // result is written without events, because FlagFinished raises them later.
            FlagFinishing();

            Boolean raiseOperationChangedEvent = false;
            SetResult(OperationResult.Failure | failureReason, raiseOperationChangedEvent);

            SetResultMessage(failureStateMessage, raiseOperationChangedEvent);
            
            // if already processing on a separate worker thread, stop processing and finish
            Thread workerThread = _workerThread;
            // The worker is only joined when Abort runs on a different thread. Joining your own
            // thread would deadlock.
            if (workerThread != null && workerThread != Thread.CurrentThread)
            {
                if (DataLocker.TryEnterWriteLock(5000))
                {
                    try
                    {
                        AppendResultLog("Operation is currently processing. Attempting to gracefully stop worker thread");
                    }
                    finally
                    {
                        DataLocker.ExitWriteLock();
                    }
                }

                // first try to resume the thread by sending the signal and waiting for abort confirmation
                Boolean abortSucceeded = false;
                // Up to three rounds are tried, each signalling the wait handle to wake a worker
                // blocked in a wait and then allowing 15 seconds for it to exit. That adds up to
                // about 45 seconds before a hard abort.
                for (Int32 i = 0; i < 3; i++)
                {
                    Continue();

                    if (workerThread.Join(15000))
                    {
                        abortSucceeded = true;

                        if (!DataLocker.TryEnterWriteLock(5000))
                        {
                            break;
                        }
                        try
                        {
                            AppendResultLog("Attempt #{0} to gracefully close worker thread was successful", new object[] { i });
                        }
                        finally
                        {
                            DataLocker.ExitWriteLock();
                        }

                        break;
                    }

                    if (DataLocker.TryEnterWriteLock(5000))
                    {
                        try
                        {
                            AppendResultLog("Attempt #{0} to gracefully close worker thread FAILED", new object[] { i });
                        }
                        finally
                        {
                            DataLocker.ExitWriteLock();
                        }
                    }
                }

                // if the thread didn't stop, attempt a harsh abort
                if (!abortSucceeded)
                {
                    if (DataLocker.TryEnterWriteLock(5000))
                    {
                        try
                        {
                            AppendResultLog("All attempts to gracefully close worker thread failed. ABORTING THREAD ...");
                        }
                        finally
                        {
                            DataLocker.ExitWriteLock();
                        }
                    }

                    // Thread.Abort raises ThreadAbortException in the worker. Process catches it,
                    // calls ResetAbort, and records the operation as a critical failure.
                    workerThread.Abort();
                }
            }

            // if the operation has still not properly concluded, inject a FlagFinished result
            if (!IsFinished)
            {
                if (workerThread != null)
                {
                    AppendResultLog("FLAGGING Finished from Abort() method. Worker thread may have needed forceable Abort!");
                }
                FlagFinished(OperationResult.Failure | failureReason, failureStateMessage);
            }

            OnOperationAborted();
            return true;
        }

        /// <summary>
        /// Flags the operation as finishing in order to allow any clean-up to take place
        /// </summary>
        protected void FlagFinishing()
        {
            Boolean raiseOperationChangedEvent = true;
            Boolean appendToResultLog = true;
            SetState(OperationState.Finishing, raiseOperationChangedEvent, appendToResultLog);
        }

        /// <summary>
        /// Flags the operation as FINISHED and PUBLISHES THE RESULT
        /// </summary>
        protected void FlagFinished(OperationResult result, String resultMessage)
        {
            // The result must include Success or Failure. Flags such as Error or Cancelled count
            // only when combined with one of them.
            if ((result & OperationResult.Failure) != OperationResult.Failure && (result & OperationResult.Success) != OperationResult.Success)
            {
                throw new ArgumentException("Invalid result code. Final result must contain either Success or Failure", "result");
            }

            Boolean raiseOperationChangedEvent = true;
            SetResult(result, raiseOperationChangedEvent);
            SetResultMessage(resultMessage, raiseOperationChangedEvent);

            FlagFinished();
        }

        protected void FlagFinished()
        {
            if ((Result & OperationResult.Failure) != OperationResult.Failure && (Result & OperationResult.Success) != OperationResult.Success)
            {
                throw new InvalidOperationException("Invalid result code. Cannot FLAG operation complete without a Failure or Success result specified");
            }

            // update all the finish-related times
            Boolean raiseOperationChangedEvent = true;
            SetTimeFinished(DateTime.UtcNow, raiseOperationChangedEvent);

            // set the state (do it after everything else, including time finished, so it's not possible to confuse an outside polling thread that the operation has finished if it also checks FINISHED times, etc)
            Boolean raiseOperationChangedEvent2 = true;
            Boolean appendToResultLog = true;
            SetState(OperationState.Finished, raiseOperationChangedEvent2, appendToResultLog);

            // remove the state message (it should only exist while the operation is still finishing / running / waiting)
            SetStateMessage("", raiseOperationChangedEvent2);

            // write a log message indicating the result and result message
            AppendResultLog("Operation Complete. Result was {0} \"{1}\"", new object[] { Result, ResultMessage });
        }


        /// <summary>
        /// Updates the state of the operation to preparing to enter an in-progress state, which can then be polled for
        /// </summary>
        protected void FlagStarting(bool raiseOperationChangedEvent)
        {
            // check state
            OperationState state = State;
            // Only an AwaitingStart operation can start. The zero-initialised state counts as
            // this, which assumes AwaitingStart is the default enum value.
            if (state != OperationState.AwaitingStart)
            {
                throw new InvalidOperationException(String.Format("Cannot flag operation as Starting because it is not currently Awaiting Start. Current state is {0}", state));
            }

            SetState(OperationState.Starting, raiseOperationChangedEvent);
        }

        /// <summary>
        /// Marks the operation as started and sets various settings that indicate the operation has been started
        /// </summary>
        protected void FlagStarted()
        {
            OperationState state = State;
            // FlagStarted runs on the worker thread and requires the Starting state that Start
            // set. An Abort made in between makes this throw, and Process then records that as a
            // failure.
            if (state != OperationState.Starting)
            {
                throw new InvalidOperationException(String.Format("Cannot flag operation as Starting because it is not currently Starting. Current state is {0}", state));
            }

            DateTime timeStarted = DateTime.UtcNow;
            TimeSpan timeoutDuration = TimeoutDuration;
            
            // Expiry is read before the state changes to InProgress. At that point the getter
            // still sees the operation as not in progress, so it returns only the explicit
            // _timeExpiry.
            DateTime expiry = TimeExpiry;
            // the expiry is brought forward to the start time plus the timeout duration when that is earlier (maxvalue when not enforced)
            DateTime timeoutDurationExpiry = timeoutDuration < TimeSpan.MaxValue ? timeStarted.Add(timeoutDuration) : DateTime.MaxValue;

            Boolean raiseOperationChangedEvent = true;
            // State changes to InProgress before TimeStarted is set. A listener reacting to this
            // event can still see TimeStarted as MaxValue.
            SetState(OperationState.InProgress, raiseOperationChangedEvent);

            raiseOperationChangedEvent = true;
            SetTimeStarted(timeStarted, raiseOperationChangedEvent);

            raiseOperationChangedEvent = true;
            SetTimeLastUpdated(TimeStarted, raiseOperationChangedEvent);
            
            raiseOperationChangedEvent = true;
            SetProgress(0, raiseOperationChangedEvent);

            // The expiry is only ever brought forward, never moved later. An explicit earlier
            // expiry stays in place.
            if (timeoutDuration < TimeSpan.MaxValue)
            {
                if (timeoutDurationExpiry < expiry)
                {
                    raiseOperationChangedEvent = true;
                    SetTimeExpiry(timeoutDurationExpiry, raiseOperationChangedEvent);
                }
            }
        }

        protected virtual void OnOperationAborted()
        {
        }

        protected virtual void OnOperationChanged(OperationChangeType changeType)
        {
            OnOperationChanged(new OperationEventArgs(this, changeType));
        }

        private void OnOperationChanged(OperationEventArgs e)
        {
            OperationEventHandler eh = OperationChanged;
            if (eh != null)
            {
                // Handlers run on whichever thread made the change, which is often the worker
                // thread. WPF listeners must marshal to the dispatcher themselves.
                eh(this, e);
            }
        }

        #endregion

        #region Datalocker exposure

        public void EnterDataReadLock()
        {
            DataLocker.EnterReadLock();
        }

        public void EnterDataUpgradeableReadLock()
        {
            DataLocker.EnterUpgradeableReadLock();
        }

        public void EnterDataWriteLock()
        {
            DataLocker.EnterWriteLock();
        }

        public void ExitDataReadLock()
        {
            DataLocker.ExitReadLock();
        }

        public void ExitDataUpgradeableReadLock()
        {
            DataLocker.ExitUpgradeableReadLock();
        }

        public void ExitDataWriteLock()
        {
            DataLocker.ExitWriteLock();
        }

        #endregion

        #region Utility methods

        public static String GetOperationStateDescription(OperationState state, String delimiter = ", ")
        {
            return state.ToStringDescription(delimiter);
        }

        public static String GetOperationResultDescription(OperationResult result, String delimiter = ", ")
        {
            // ErrorIsCritical is dropped from the text description only. The stored result keeps
            // it.
            if (result.HasFlag(OperationResult.ErrorIsCritical))
            {
                result &= ~OperationResult.ErrorIsCritical;
            }
            return result.ToStringDescription(delimiter);
        }

        /// <summary>
        /// Returns whether the state maps to starting (while the precise flag bits associated with the state are awaiting start, in progress and finished. 
        /// </summary>
        public static bool OperationStateIsStarting(OperationState state)
        {
            return (state & OperationState.Starting) == OperationState.Starting;
        }
        /// <summary>
        /// Returns whether the state maps to In Progress (while the precise flag bits associated with the state are awaiting start, in progress and finished. 
        /// </summary>
        public static bool OperationStateIsInProgress(OperationState state)
        {
            // The Finished bit overrides the others, so a state that carries both Finishing and
            // Finished counts as finished, not in progress.
            return !OperationStateIsFinished(state) && (state & ( OperationState.Starting |  OperationState.InProgress | OperationState.Finishing )) != 0 ;
        }

        /// <summary>
        /// Returns whether the state maps to Finished (while the precise flag bits associated with the state are awaiting start, in progress and finished.
        /// </summary>
        public static bool OperationStateIsFinished(OperationState state)
        {
            return (state & OperationState.Finished) == OperationState.Finished;
        }

        /// <summary>
        /// Returns whether the state maps to Awaiting Start state
        /// </summary>
        public static bool OperationStateIsPending(OperationState state)
        {
            // This is an exact match, so any extra bit, such as Waiting, makes it not pending.
            return state == OperationState.AwaitingStart;
        }

        /// <summary>
        /// Returns whether the state maps to Pending or In Progress
        /// </summary>
        public static bool OperationStateIsPendingOrInProgress(OperationState state)
        {
            return OperationStateIsInProgress(state) || OperationStateIsPending(state);
        }
        
        /// <summary>
        /// Returns whether the state maps to finishing
        /// </summary>
        public static bool OperationStateIsFinishing(OperationState state)
        {
            return (state & OperationState.Finishing) == OperationState.Finishing;
        }

        /// <summary>
        /// Returns whether the state maps to being finishing or finished
        /// </summary>
        public static bool OperationStateIsFinishingOrFinished(OperationState state)
        {
            return OperationStateIsFinishing(state) || OperationStateIsFinished(state);
        }

        /// <summary>
        /// Returns whether the state maps to waiting
        /// </summary>
        public static bool OperationStateIsWaiting(OperationState state)
        {
            return (state & OperationState.Waiting) == OperationState.Waiting;
        }
        #endregion
    }
}
