using System.Runtime.InteropServices;

namespace LoginGui.Views.Helpers
{
  /// <summary>
  /// The user32 MONITORINFO structure that GetMonitorInfo fills (a class, so it goes by reference).
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal class Win32MonitorInfo
  {
    public int cbSize = Marshal.SizeOf(typeof(Win32MonitorInfo));
    public Win32Rect rcMonitor;
    public Win32Rect rcWork;
    public int dwFlags;
  }

  /// <summary>
  /// The user32 RECT structure.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct Win32Rect
  {
    public int left;
    public int top;
    public int right;
    public int bottom;
  }
}
