using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using LoginGui.Views.Helpers;

namespace LoginGui.Views
{
  /// <summary>
  /// This window houses all login page pages, and is essentially a wrapper.
  /// </summary>
  /// <remarks>
  /// This window must be made visible as the first user experience, and will be a container for all login pages.
  /// This window should not do much, since individual pages (user controls) will handle user events.
  /// </remarks>
  public partial class MainWindow : Window
  {
    public MainWindow()
    {
      InitializeComponent();

      // The handle exists only once the source is initialized, so the hook cannot be added in the
      // constructor.
      SourceInitialized += AddWindowprocHook;
      Closing += WindowClosing;
    }

    private void WindowClosing(object sender, CancelEventArgs e)
    {
      // Unhooks and detaches both handlers so a closing window leaves no callbacks behind.
      RemoveWindowProcHook();
      SourceInitialized -= AddWindowprocHook;
      Closing -= WindowClosing;
    }

    #region Window adjustments for maximizing

    [DllImport("user32")]
    internal static extern bool GetMonitorInfo(IntPtr hMonitor, Win32MonitorInfo lpmi);

    [DllImport("User32")]
    internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

    private void AddWindowprocHook(object sender, EventArgs e)
    {
      var handle = new WindowInteropHelper(this).Handle;
      var src = HwndSource.FromHwnd(handle);
      if (src != null)
      {
        src.AddHook(WindowProc);
      }
    }

    private void RemoveWindowProcHook()
    {
      var handle = new WindowInteropHelper(this).Handle;
      var src = HwndSource.FromHwnd(handle);
      if (src != null)
      {
        src.RemoveHook(WindowProc);
      }
    }

    static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      switch (msg)
      {
        // 0x0024 is WM_GETMINMAXINFO, sent before a resize or maximize to ask for the size limits.
        case 0x0024:
          WmGetMinMaxInfo(hwnd, lParam);
          handled = true;
          break;
      }

      // Returning zero tells Windows the message was processed.
      return (IntPtr)0;
    }

    private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
    {
      // lParam points to a structure owned by Windows; it is copied out, edited, then written
      // back.
      var mmi = (Win32MinMaxInfo)Marshal.PtrToStructure(lParam, typeof(Win32MinMaxInfo));

      var monitor = MonitorFromWindow(hwnd, 02); // 02 => MONITOR_DEFAULTTONEAREST

      if (monitor != IntPtr.Zero)
      {
        var monitorInfo = new Win32MonitorInfo();
        GetMonitorInfo(monitor, monitorInfo);
        var rcWorkArea = monitorInfo.rcWork;
        var rcMonitorArea = monitorInfo.rcMonitor;
        // Position is relative to the monitor, so a taskbar on the left or top shifts the origin,
        // e.g. work left 40, monitor left 0 gives x 40.
        mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
        mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
        // Size is the work area, so a maximized window never covers the taskbar.
        mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
        mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
      }

      // With no monitor found the unchanged copy is written back and the default limits stand.
      Marshal.StructureToPtr(mmi, lParam, true);
    }

    #endregion
  }
}
