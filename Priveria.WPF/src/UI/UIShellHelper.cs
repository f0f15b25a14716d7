/*
 * Opens web links and local paths through Process.Start, showing a warning box instead of throwing
 * when a path cannot be used. OpenHyperlinkTag passes a link's Tag string to OpenUrlOrPath. That
 * method sends http and https URIs straight to Process.Start and everything else to OpenDirectory
 * with auto-creation on.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Windows.Documents;

namespace Priveria.WPF.UI
{
    public static class UIShellHelper
    {
        /// <summary>
        /// Accepts only absolute file URIs on this machine. UNC paths to other hosts and relative
        /// paths fail with a message, as does a folder that cannot be created. An existing file is
        /// opened too. Returns true only after the shell was asked to open the path.
        /// </summary>
        public static bool OpenDirectory(string directory, bool autoCreate)
        {
            var uriResult = (Uri)null;
            var result = Uri.TryCreate(directory, UriKind.Absolute, out uriResult);

            // The raw string, not the parsed Uri, is used below for the existence checks, the
            // folder creation and the shell call.
            if (result && uriResult != null && uriResult.IsFile && uriResult.IsLoopback)
            {
                // An existing file also passes this test, so it skips creation and is opened
                // directly.
                if (!Directory.Exists(directory) && !File.Exists(directory))
                {
                    if (autoCreate)
                    {
                        try
                        {
                            Directory.CreateDirectory(directory);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(
                                string.Format("The folder \"{0}\" could not be created: {1}", directory, ex.Message),
                                "Cannot open location",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);

                            // Creation failures are reported to the user rather than rethrown.
                            return false;
                        }
                    }
                    else
                    {
                        MessageBox.Show(
                            string.Format("The path \"{0}\" could not be found on this computer", directory),
                            "Cannot open location",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                        return false;
                    }
                }
            }
            else
            {
                MessageBox.Show(
                            string.Format("The path \"{0}\" is not a valid URL or directory on this computer. Is it a valid path?", directory),
                            "Cannot open location",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                return false;
            }

            // Exceptions from Process.Start are not caught here and reach the caller.
            Process.Start(directory);
            return true;
        }
        public static void OpenHyperlinkTag(Hyperlink link)
        {
            // A Tag that is missing or not a string becomes null, which OpenUrlOrPath reports with
            // an error box.
            var linkPath = link.Tag as string;
            OpenUrlOrPath(linkPath);
        }
        public static void OpenUrlOrPath(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                MessageBox.Show("Could not determine the path to navigate to", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            
            var uriResult = (Uri)null;
            var result = Uri.TryCreate(value, UriKind.Absolute, out uriResult);
            // Input that is not an absolute URI gets an empty scheme and falls through to
            // OpenDirectory, which then shows its invalid-path warning. A non-web scheme such as
            // "mailto" takes the same route and fails there, because it is not a file URI.
            var scheme = result && uriResult != null ? uriResult.Scheme.ToLower() : "";

            if (scheme == "http" || scheme == "https")
                Process.Start(value); //on website link
            else
                OpenDirectory(value, true);
        }
    }
}
