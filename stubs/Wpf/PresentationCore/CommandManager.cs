// Part of the stand-in for WPF's PresentationCore (see PresentationCore.cs), for the tests of 004's
// licence-management view models: asking the commands to be checked again raises RequerySuggested for
// those that listen (WPF raises it later, on the window's thread; there is no window here).
namespace System.Windows.Input
{
    public static class CommandManager
    {
        public static event EventHandler RequerySuggested;

        public static void InvalidateRequerySuggested()
        {
            RequerySuggested?.Invoke(null, EventArgs.Empty);
        }
    }
}
