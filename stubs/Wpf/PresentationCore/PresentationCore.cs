// Stand-in for WPF's PresentationCore, which Mono does not have: it lets the tests of 015 LoginGui run
// its view models under Mono. It is no part of the program; WPF itself runs only on Windows. It holds
// just the members that the tested code calls; nothing is drawn.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public class UIElement
    {
        public bool IsEnabled { get; set; } = true;

        public bool Focus()
        {
            return true;
        }
    }
}

namespace System.Windows.Interop
{
    public delegate IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);

    /// <summary>There are no native windows, so no handle has a source.</summary>
    public class HwndSource
    {
        public static HwndSource FromHwnd(IntPtr hwnd)
        {
            return null;
        }

        public void AddHook(HwndSourceHook hook)
        {
        }

        public void RemoveHook(HwndSourceHook hook)
        {
        }
    }
}
