// Stand-in for WPF's PresentationFramework, which Mono does not have: it lets the tests of 015 LoginGui
// run its view models under Mono, copied beside the tests in place of the real assembly (the build
// compiles against the real reference assemblies). It is no part of the program; WPF itself runs only
// on Windows. It holds just the types and members that the tested code touches: controls keep their
// properties, XAML is not loaded (so named elements stay null), nothing is drawn and no window shows.
using System.ComponentModel;
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum WindowState { Normal, Minimized, Maximized }

    public class Application
    {
        /// <summary>Does not load the XAML: the component keeps only what its code sets.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
        }
    }

    public class FrameworkElement : UIElement
    {
        public object DataContext { get; set; }
    }

    public class Window : Controls.ContentControl
    {
        private bool? m_dialogResult;
        private bool m_closed;

        public event EventHandler SourceInitialized;
        public event CancelEventHandler Closing;

        public WindowState WindowState { get; set; }

        /// <summary>As in WPF, setting a result closes the window.</summary>
        public bool? DialogResult
        {
            get { return m_dialogResult; }
            set
            {
                m_dialogResult = value;
                Close();
            }
        }

        public void Close()
        {
            if (m_closed)
            {
                return;
            }
            var e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            m_closed = !e.Cancel;
        }

        public bool? ShowDialog()
        {
            throw new NotSupportedException("No window can be shown here.");
        }
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement { }
    public class ContentControl : Control { }
    public class UserControl : ContentControl { }
    public class ContentPresenter : FrameworkElement { }
    public class Border : FrameworkElement { }
    public class Grid : FrameworkElement { }
    public class StackPanel : FrameworkElement { }
    public class Label : ContentControl { }
    public class TextBlock : FrameworkElement { }
    public class TextBox : Control { }
    public class PasswordBox : Control { }
    public class Button : ContentControl { }
    public class CheckBox : ContentControl { }
    public class Separator : Control { }
}

namespace System.Windows.Interop
{
    /// <summary>A window here has no native handle.</summary>
    public class WindowInteropHelper
    {
        public WindowInteropHelper(Window window)
        {
        }

        public IntPtr Handle { get { return IntPtr.Zero; } }
    }
}
