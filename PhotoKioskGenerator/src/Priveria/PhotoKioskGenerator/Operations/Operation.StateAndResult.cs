using System;

namespace Priveria.PhotoKioskGenerator.Operations
{
    /// <summary>
    /// Flags values, so a state can combine Waiting with a lifecycle bit; test with the helpers,
    /// not equality.
    /// </summary>
    [Flags]
    public enum OperationState
    {
        [System.ComponentModel.Description("Awaiting Start")]
        AwaitingStart = 0,
        [System.ComponentModel.Description("Starting ...")]
        Starting            = 0x01, // Start() has been called
        [System.ComponentModel.Description("In Progress")]
        InProgress          = 0x02, // Operation is running
        [System.ComponentModel.Description("Finishing ...")]
        Finishing           = 0x04, // Operation is performing cleanup
        [System.ComponentModel.Description("Finished")]
        Finished            = 0x08, // Operation is no longer performing any processing
        [System.ComponentModel.Description("Waiting ...")]
        Waiting             = 0x100 // Operation is waiting for other operations to complete
    }
    /// <summary>
    /// Flags values: Error may accompany Success or Failure, and ErrorIsCritical is meant to appear
    /// with Failure.
    /// </summary>
    [Flags]
    public enum OperationResult
    {
        [System.ComponentModel.Description("Result Pending ...")]
        PENDING             = 0x00, // There is no result yet
        [System.ComponentModel.Description("Operation Failed")]
        Failure             = 0x01,
        [System.ComponentModel.Description("Operation Succeeded")]
        Success             = 0x02,
        [System.ComponentModel.Description("Operation Timed Out")]
        TimedOut            = 0x04,
        [System.ComponentModel.Description("Operation was Cancelled")]
        Cancelled           = 0x08,
        [System.ComponentModel.Description("Error(s) Encountered")]
        Error               = 0x10, // Single or multiple errors occurred
        [System.ComponentModel.Description("Non-Recoverable Error Encountered")]
        ErrorIsCritical     = 0x20  // Unrecoverable errors. Operation fails in addition to the error.
    }
}
