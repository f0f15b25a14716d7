using System;

namespace Priveria.WPF.Controls
{
    /// <summary>
    ///     Defines the event args used as part of a Save trigger event
    /// </summary>
    public class ContainerWindowSaveEventArgs : EventArgs
    {
        public ContainerWindowSaveEventArgs(ContainerWindow window)
        {
            Window = window;
            // With no window, Key is an empty string rather than null.
            Key = window != null ? window.Key : "";
        }

        /// <summary>
        ///     Returns the Window that has triggered this Save event arg
        /// </summary>
        public ContainerWindow Window { get; private set; }

        /// <summary>
        ///     Returns the key which the save event is to be associated to...
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        ///     Gets or sets the overall Save Result that should be reported back to the WPF Window
        /// </summary>
        public ContainerWindowSaveResult SaveResult { get; set; }

        /// <summary>
        ///     Gets or sets the SaveError message. This should be set when the Window wasn't able to save properly
        /// </summary>
        public string SaveErrorMessage { get; set; }

        /// <summary>
        ///     Gets or sets whether or not the event has been handled. If the event has been handled, the system won't take any
        ///     additional action
        /// </summary>
        public bool IsHandled { get; set; }

        /// <summary>
        ///     Sets the save result as being handled
        /// </summary>
        /// <param name="result">The save result</param>
        /// <param name="errorMessage">The error message to display with the save result</param>
        public void SetSaveResult(ContainerWindowSaveResult result, string errorMessage)
        {
            IsHandled = true;
            SaveResult = result;
            // The error message is kept only for Failure; other results always clear it to an
            // empty string.
            SaveErrorMessage = result == ContainerWindowSaveResult.Failure ? errorMessage : "";
        }
    }
}
