using System.Runtime.InteropServices;

namespace LoginGui.Views.Helpers
{
  /// <summary>
  /// The user32 MINMAXINFO structure that WM_GETMINMAXINFO points to.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct Win32MinMaxInfo
  {
    public Win32Point ptReserved;
    public Win32Point ptMaxSize;
    public Win32Point ptMaxPosition;
    public Win32Point ptMinTrackSize;
    public Win32Point ptMaxTrackSize;
  }

  /// <summary>
  /// The user32 POINT structure.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct Win32Point
  {
    public int x;
    public int y;
  }
}
