// Stand-in for Microsoft.WindowsAPICodePack.Dialogs, which no package registry serves here: the
// members the desktop program calls, handed on to WPF's OpenFileDialog for files and to WinForms'
// FolderBrowserDialog for folders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            Extensions = extensionList.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(extension => extension.Trim().TrimStart('*', '.')).ToList();
        }

        public string DisplayName { get; private set; }

        public IList<string> Extensions { get; private set; }
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public CommonOpenFileDialog()
        {
            Filters = new List<CommonFileDialogFilter>();
            FileNames = new string[0];
        }

        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        public bool EnsurePathExists { get; set; }

        public bool EnsureFileExists { get; set; }

        /// <summary>
        /// Stored but never read by ShowDialog, unlike the Code Pack's dialog, where it lets items
        /// outside the file system be chosen.
        /// </summary>
        public bool AllowNonFileSystemItems { get; set; }

        public IList<CommonFileDialogFilter> Filters { get; private set; }

        public IEnumerable<string> FileNames { get; private set; }

        public string FileName
        {
            get { return FileNames.FirstOrDefault(); }
        }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                // Folder mode uses the WinForms folder browser, so it picks one folder whatever
                // Multiselect says, unlike the Code Pack's picker, which can return several.
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory ?? "" })
                {
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileNames = new[] { dialog.SelectedPath };
                    return CommonFileDialogResult.Ok;
                }
            }

            var fileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = Title,
                InitialDirectory = InitialDirectory,
                Multiselect = Multiselect,
                CheckPathExists = EnsurePathExists,
                CheckFileExists = EnsureFileExists,
                Filter = string.Join("|", Filters.Select(filter => filter.DisplayName + "|" + string.Join(";", filter.Extensions.Select(extension => "*." + extension))))
            };
            if (fileDialog.ShowDialog() != true)
                return CommonFileDialogResult.Cancel;
            FileNames = fileDialog.FileNames;
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
        }
    }
}
