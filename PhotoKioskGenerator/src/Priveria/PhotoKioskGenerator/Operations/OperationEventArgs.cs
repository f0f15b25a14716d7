/*
 * Defines the event signature operations use to report a change. Each notification carries the
 * operation itself and which of its properties changed, which the controller's handler checks to
 * react to State changes of finished operations.
 */
using System;

namespace Priveria.PhotoKioskGenerator.Operations
{
    public delegate void OperationEventHandler(object sender, OperationEventArgs e);

    public class OperationEventArgs : EventArgs
    {
        #region -- Construction --

        public OperationEventArgs(Operation operation, OperationChangeType changeType)
        {
            Operation = operation;
            ChangeType = changeType;
        }
        #endregion

        public Operation Operation
        { get; private set; }

        public OperationChangeType ChangeType
        { get; private set; }
    }

    public enum OperationChangeType
    {
        Label = 1,
        State,
        StateMessage,
        Progress,
        /// <summary>
        /// Result is set explicitly to 6, which leaves 5 unassigned; the members after it continue
        /// from there, ending with Order at 15.
        /// </summary>
        Result = 6,
        ResultMessage,
        ResultLog,
        TimeLastUpdated,
        TimeStarted,
        TimeFinished,
        TimeExpiry,
        TimeoutDuration,
        TimeContinueSchedule,
        Order
    }
}
