// Stand-in for the phone's Silverlight runtime (System.Windows and below): only the members the app calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Phone;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            Phone.Terminated = false;
        }

        public static Application Current { get; private set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }

        public void Terminate()
        {
            // The app keeps running after this call and the loop in Program stops only when it
            // next checks Terminated; on the phone, Terminate ends the process at once.
            Phone.Terminated = true;
            Report.Line("phone", "app terminated");
        }

        // Builds the component's elements from its embedded XAML ("/Assembly;component/Path.xaml").
        public static void LoadComponent(object component, Uri resourceLocator) =>
            Xaml.Fill(component, component, Xaml.Read(component.GetType().Assembly, resourceLocator.OriginalString.Split(";component/")[1]));
    }

    public class Deployment : DependencyObject { public static Deployment Current { get; } = new Deployment(); }

    public class DependencyObject { public Dispatcher Dispatcher { get; } = new Dispatcher(); }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
    }

    public class FrameworkElement : UIElement
    {
        internal bool m_loaded;
        public double Width { get; set; }
        public double Height { get; set; }
        public event RoutedEventHandler Loaded;

        // This element and all below it.
        internal IEnumerable<FrameworkElement> Tree()
        {
            IEnumerable<UIElement> children = this is Panel panel ? panel.Children
                : this is UserControl control && control.Content != null ? new[] { control.Content } : new UIElement[0];
            return children.Cast<FrameworkElement>().SelectMany(child => child.Tree()).Prepend(this);
        }

        internal void RaiseLoaded()
        {
            List<FrameworkElement> tree = Tree().ToList();
            tree.ForEach(element => element.m_loaded = true);
            tree.ForEach(element => element.Loaded?.Invoke(element, new RoutedEventArgs()));
        }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs { }

    public enum Visibility { Visible, Collapsed }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    public static class MessageBox
    {
        internal static MessageBoxResult s_answer = MessageBoxResult.OK;

        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Report.Line("messagebox", (caption + " " + messageBoxText).Trim());
            // No dialog is shown and the call returns at once, while the phone blocks until the
            // user answers.
            MessageBoxResult answer = button == MessageBoxButton.OK ? MessageBoxResult.OK : s_answer;
            s_answer = MessageBoxResult.OK;
            return answer;
        }
    }

    public struct Size
    {
        public double Width { get; set; }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost { public Content Content { get; } = new Content(); }

    public class Content
    {
        public double ActualWidth => Phone.s_width;
        public double ActualHeight => Phone.s_height;
        public int ScaleFactor => Phone.s_scaleFactor;
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        // The app has one thread here: the action runs at once.
        public void BeginInvoke(Action action) => action();
    }

    public class DispatcherTimer
    {
        private Timer m_timer;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        /// <summary>
        /// Tick runs on a thread-pool thread, alongside the caller, while the phone's
        /// DispatcherTimer ticks on the UI thread.
        /// </summary>
        public void Start() => m_timer = new Timer(_ => Tick?.Invoke(this, EventArgs.Empty), null, Interval, Interval);
    }
}

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }

        public UIElementCollection Children { get; }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly Panel m_owner;

        internal UIElementCollection(Panel owner) { m_owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            if (m_owner.m_loaded)
            {
                ((FrameworkElement)item).RaiseLoaded();
            }
        }

        protected override void RemoveItem(int index)
        {
            foreach (FrameworkElement element in ((FrameworkElement)this[index]).Tree())
            {
                element.m_loaded = false;
                if (TextBox.s_focused == element)
                {
                    TextBox.s_focused = null;
                }
            }
            base.RemoveItem(index);
        }
    }

    public class StackPanel : Panel { }

    public class DrawingSurfaceBackgroundGrid : Panel
    {
        /// <summary>
        /// Both calls are ignored here, so nothing draws or receives touch input, unlike the phone,
        /// where the provider renders behind the page and the handler gets manipulation events.
        /// </summary>
        public void SetBackgroundContentProvider(object provider) { }

        public void SetBackgroundManipulationHandler(object handler) { }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : FrameworkElement
    {
        internal static TextBox s_focused;
        public string Text { get; set; } = "";
        public int MaxLength { get; set; }
        public event System.Windows.Input.KeyEventHandler KeyDown, KeyUp;

        // As on the phone, only a TextBox on the page takes the focus.
        public bool Focus()
        {
            if (m_loaded)
            {
                s_focused = this;
            }
            return m_loaded;
        }

        // A key pressed while this box has the focus: KeyDown, the character it types (unless handled), KeyUp.
        internal void Press(System.Windows.Input.Key key, char? typed)
        {
            var down = new System.Windows.Input.KeyEventArgs(key);
            KeyDown?.Invoke(this, down);
            if (typed != null && !down.Handled && (MaxLength == 0 || Text.Length < MaxLength))
            {
                Text += typed;
            }
            KeyUp?.Invoke(this, new System.Windows.Input.KeyEventArgs(key));
        }
    }

    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }
    }
}

namespace System.Windows.Input
{
    public enum Key { None, Back, Enter, Escape, Unknown }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class KeyEventArgs : EventArgs
    {
        internal KeyEventArgs(Key key) { Key = key; }

        public Key Key { get; }
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(Uri uri) { Uri = uri; }

        public Uri Uri { get; }
    }

    public class NavigationService
    {
        private static Microsoft.Phone.Controls.PhoneApplicationFrame Frame => (Microsoft.Phone.Controls.PhoneApplicationFrame)Application.Current.RootVisual;

        public bool Navigate(Uri source) => Frame.Navigate(source);

        public void GoBack() => Frame.GoBack();
    }
}

// Imported by MainPage, nothing used: a namespace exists in an assembly only through a type in it.
namespace System.Windows.Media { internal class Imported { } }

namespace Microsoft.Xna.Framework.Media { internal class Imported { } }
