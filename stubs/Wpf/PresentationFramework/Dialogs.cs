// Part of the stand-in for WPF's PresentationFramework (see PresentationFramework.cs), for the tests of
// 004's licence-management view models: the message box and the save dialog that they touch. There is
// no one here to answer a dialog: the message box can't be shown, and the save dialog takes the name
// it proposes, as pressing Save would. Values are those of WPF.
namespace System.Windows
{
    public enum MessageBoxButton { YesNo = 4 }
    public enum MessageBoxImage { Warning = 0x30 }
    public enum MessageBoxResult { Cancel = 2, No = 7 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            throw new NotSupportedException("No window can be shown here.");
        }
    }
}

namespace Microsoft.Win32
{
    using System;
    using System.IO;

    public abstract class CommonDialog
    {
        public bool? ShowDialog()
        {
            return RunDialog();
        }

        protected abstract bool RunDialog();
    }

    public abstract class FileDialog : CommonDialog
    {
        public string FileName { get; set; } = string.Empty;
        public string DefaultExt { get; set; } = string.Empty;
    }

    public sealed class SaveFileDialog : FileDialog
    {
        /// <summary>
        /// Accepts FileName in the current directory, with DefaultExt added when it has no
        /// extension, and says so.
        /// </summary>
        protected override bool RunDialog()
        {
            string fileName = Path.GetFullPath(FileName);
            if (!Path.HasExtension(fileName) && DefaultExt.Length > 0)
            {
                fileName += DefaultExt.StartsWith(".") ? DefaultExt : "." + DefaultExt;
            }
            FileName = fileName;
            return true;
        }
    }
}
