/*
 * Shows an exception to the user in a modal message box and returns the button clicked. Exceptions
 * that implement IUserException get a friendly message built from their title, message and
 * description, and may offer Cancel. Any other exception gets a generic report with its message
 * and, by default, its source and stack trace.
 */
using System;
using System.Text;
using System.Windows;
using Priveria.Extensions.System.Exceptions;

namespace Priveria.WPF.Exceptions
{
    public static class ExceptionHandler
    {
        public static MessageBoxResult DisplayException(Exception ex, Window ownerWindow = null, string errorIntroductionText = null, bool includeDetailForNonUserErrors = true)
        {
            // Without an owner, the message box is parented to the application's main window.
            if (ownerWindow == null)
            {
                ownerWindow = Application.Current.MainWindow;
            }

            IUserException userEx = ex as IUserException;
            if (userEx != null)
            {
                string caption = String.IsNullOrEmpty(userEx.Title) ? "Error" : userEx.Title;

                StringBuilder sb = new StringBuilder(ex.Message);
                if (!String.IsNullOrEmpty(userEx.Description))
                {
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.AppendLine(userEx.Description);
                }

                var buttons = MessageBoxButton.OK;
                var image = MessageBoxImage.Hand;

                // Ignorable errors switch to OK/Cancel with a warning icon, so a caller can carry
                // on after OK or stop after Cancel.
                if (userEx.IsIgnorable)
                {
                    sb.AppendLine();
                    sb.AppendLine("Click OK to continue anyway, or Cancel to abort");

                    buttons = MessageBoxButton.OKCancel;
                    image = MessageBoxImage.Exclamation;
                }

                return MessageBox.Show(ownerWindow, sb.ToString(), caption, buttons, image);
            }
            else // Non-user-exception
            {
                // Falls back to a generic introduction when the caller passes null or an empty
                // string.
                StringBuilder sb = new StringBuilder(String.IsNullOrEmpty(errorIntroductionText) ? "An error occured. Details of the error were:" : errorIntroductionText);
                sb.AppendLine();
                sb.AppendLine();
                sb.Append("Description: ");
                sb.AppendLine(ex.Message);

                // Passing false limits the report to the introduction and the exception message.
                if (includeDetailForNonUserErrors)
                {
                    sb.AppendLine();
                    sb.Append("Source: ");
                    sb.AppendLine(ex.Source);

                    sb.AppendLine();
                    sb.AppendLine("Stack Trace:");
                    sb.AppendLine(ex.StackTrace);
                }

                return MessageBox.Show(ownerWindow, sb.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
