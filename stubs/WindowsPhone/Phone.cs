// Stand-in for the phone's own API (Microsoft.Phone), and the phone's user side that the start and the tests drive.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone
{
    // The person with the phone: the screen (a 720p phone unless told), the back button, turning the phone,
    // typing into the focused TextBox, the answer to the next message box (OK unless told).
    public static class Phone
    {
        internal static int s_scaleFactor = 150;
        internal static double s_width = 480, s_height = 853;

        public static bool Terminated { get; internal set; }

        private static PhoneApplicationFrame Frame => (PhoneApplicationFrame)Application.Current.RootVisual;

        private static PhoneApplicationPage Page => (PhoneApplicationPage)Frame.Content;

        public static void Screen(int scaleFactor, double width, double height)
        {
            s_scaleFactor = scaleFactor;
            s_width = width;
            s_height = height;
        }

        public static void Back()
        {
            var e = new CancelEventArgs();
            Page.OnBackKeyPress(e);
            if (!e.Cancel)
            {
                // On the first page the back stack is empty and Pop throws
                // InvalidOperationException, where the phone would close the app.
                Frame.GoBack();
            }
        }

        public static void Turn(PageOrientation orientation) => Page.Turn(orientation);

        public static void Type(string text)
        {
            foreach (char c in text)
            {
                TextBox.s_focused?.Press(Key.Unknown, c);
            }
        }

        public static void PressKey(Key key) => TextBox.s_focused?.Press(key, null);

        public static void AnswerMessageBox(MessageBoxResult answer) => MessageBox.s_answer = answer;
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { LandscapeLeft = 18, LandscapeRight = 34 }

    public class OrientationChangedEventArgs : EventArgs
    {
        internal OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }

        public PageOrientation Orientation { get; }
    }

    public class PhoneApplicationPage : UserControl
    {
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        public NavigationService NavigationService { get; } = new NavigationService();

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void Turn(PageOrientation orientation) => OrientationChanged?.Invoke(this, new OrientationChangedEventArgs(orientation));
    }

    // Navigates by XAML path, keeps the back stack, calls OnNavigatedTo, then raises Loaded, as the phone does.
    public class PhoneApplicationFrame : UserControl
    {
        private readonly Stack<PhoneApplicationPage> m_backStack = new Stack<PhoneApplicationPage>();

        public bool Navigate(Uri source)
        {
            Assembly app = Application.Current.GetType().Assembly;
            string pageClass = (string)Xaml.Read(app, source.OriginalString.TrimStart('/')).Attribute(Xaml.X + "Class");
            var page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(pageClass));
            if (Content != null)
            {
                m_backStack.Push((PhoneApplicationPage)Content);
            }
            // Here navigation completes before Navigate returns, with the page shown and Loaded
            // raised, whereas the phone navigates asynchronously.
            Show(page);
            return true;
        }

        public void GoBack() => Show(m_backStack.Pop());

        private void Show(PhoneApplicationPage page)
        {
            Content = page;
            // Uri is null in this stub, whereas the phone passes the address of the page navigated
            // to.
            page.OnNavigatedTo(new NavigationEventArgs(null));
            page.RaiseLoaded();
        }
    }

    public class WebBrowser : FrameworkElement
    {
        public event EventHandler<NavigationEventArgs> Navigated;

        // The only site that the app opens in a browser control is Facebook's sign-in (stubs/Facebook).
        public void Navigate(Uri uri)
        {
            Report.Line("browser", uri);
            // Navigated fires synchronously, with the URL that Service.Open redirects to, not
            // after a page load as on the phone.
            Navigated?.Invoke(this, new NavigationEventArgs(Facebook.Service.Open(uri)));
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public static class SystemTray
    {
        public static bool IsVisible { get; set; }
        public static ProgressIndicator ProgressIndicator { get; set; }
    }

    public class ProgressIndicator
    {
        public bool IsIndeterminate { get; set; }
        public string Text { get; set; }
        public bool IsVisible { set => Report.Line("phone", "progress indicator", value ? "shown" : "hidden"); }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        public static long ApplicationCurrentMemoryUsage => Process.GetCurrentProcess().WorkingSet64;
        public static long ApplicationPeakMemoryUsage => Process.GetCurrentProcess().PeakWorkingSet64;
    }

    public static class DeviceExtendedProperties
    {
        // A 720p phone has no PhysicalScreenResolution entry, nor any other that the app asks for.
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            propertyValue = null;
            return false;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceDetailTask { public void Show() => Report.Line("phone", "marketplace: this app's detail page"); }

    public class MarketplaceReviewTask { public void Show() => Report.Line("phone", "marketplace: review this app"); }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show() => Report.Line("browser", Uri);
    }
}

namespace System.IO.IsolatedStorage
{
    // The app's settings, kept in a file beside the app so that they outlive a restart.
    public class IsolatedStorageSettings
    {
        private static readonly string s_path = Path.Combine(AppContext.BaseDirectory, "IsolatedStorageSettings.txt");
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
            foreach (string line in File.Exists(s_path) ? File.ReadAllLines(s_path) : new string[0])
            {
                string[] pair = line.Split('=', 2);
                // After a restart every value comes back as a string, whatever type was stored,
                // while the phone's settings keep the type.
                m_values[pair[0]] = pair[1];
            }
        }

        public static IsolatedStorageSettings ApplicationSettings { get; } = new IsolatedStorageSettings();

        public bool Contains(string key) => m_values.ContainsKey(key);

        public bool Remove(string key)
        {
            bool removed = m_values.Remove(key);
            Save();
            return removed;
        }

        public object this[string key]
        {
            get => m_values[key];
            set
            {
                m_values[key] = value;
                // Each change is written to the file at once, while the phone keeps changes in
                // memory until Save or the app closes.
                Save();
            }
        }

        private void Save() => File.WriteAllLines(s_path, System.Linq.Enumerable.Select(m_values, pair => pair.Key + "=" + pair.Value));
    }
}
