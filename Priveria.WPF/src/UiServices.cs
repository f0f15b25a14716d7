/*
 * Shows a wait cursor until the dispatcher next falls idle, and runs a nested dispatcher loop that
 * processes pending work down to Background priority. SetBusyState sets the cursor override and
 * starts a zero-interval timer at ApplicationIdle priority, whose tick clears the cursor. _isBusy
 * keeps repeated calls from starting more timers while one is pending.
 */
using System.Windows.Input;
using System.Windows.Threading;
using System;

namespace Priveria.WPF
{
    public static class UiServices
    {
        private static bool _isBusy;
        private static DispatcherOperationCallback _doEventsCallback;

        public static void SetBusyState()
        {
            DoSetBusyState(true);
        }

        private static void DoSetBusyState(bool busy)
        {
            if (busy != _isBusy)
            {
                _isBusy = busy;
                System.Windows.Input.Mouse.OverrideCursor = busy ? Cursors.Wait : null;
                if (_isBusy)
                {
                    // This constructor starts the timer itself, and its tick fires once queued
                    // work above ApplicationIdle priority has run.
                    new DispatcherTimer(TimeSpan.FromSeconds(0), DispatcherPriority.ApplicationIdle, DoSetBusyStateClearCursor, System.Windows.Application.Current.Dispatcher);
                }
            }
        }

        private static void DoSetBusyStateClearCursor(object sender, EventArgs e)
        {
            var timer = sender as DispatcherTimer;
            if (timer != null)
            {
                DoSetBusyState(false);
                // Stopping the timer makes clearing the cursor a one-off.
                timer.Stop();
            }
        }

        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            // The Background callback only ends the frame, so PushFrame returns once queued work
            // of higher priority has run.
            DispatcherOperation op = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, DoEventsCallback, frame);
            Dispatcher.PushFrame(frame);
            if (op.Status != DispatcherOperationStatus.Completed)
            {
                // If the frame ended before the callback ran, aborting removes the still-queued
                // callback.
                op.Abort();
            }
        }

        private static DispatcherOperationCallback DoEventsCallback
        {
            get
            {
                // The callback is created once and reused by every DoEvents call.
                return _doEventsCallback ?? (_doEventsCallback = new DispatcherOperationCallback(DoEventsExitFrame));
            }
        }

        private static object DoEventsExitFrame(object state)
        {
            var frame = (DispatcherFrame)state;
            frame.Continue = false;
            return null;
        }
    }
}
