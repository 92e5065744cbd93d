/*
 * Hosts a Direct3D game engine inside a phone page and connects it to the platform. The Loaded
 * handler creates the interop object once and hands it the drawing surface and touch input. It
 * also registers delegates so native code can raise app events, message boxes and edit boxes here,
 * and installs a callback object that lets native code call back into the page. Keyboard input
 * reaches the engine through a hidden one-character text box that exists between focus events.
 * Store purchases, restores and price lookups use the current app's listing and license data and
 * report results to native wrappers as small integer codes, while Facebook login state lives in
 * isolated storage and app-wide static fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Linq;
using System.Collections.Generic;
using System.IO.IsolatedStorage; 

using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using System.Windows.Input;
using Microsoft.Phone.Tasks;
using System.Windows.Media;
using System.ComponentModel;
using Microsoft.Xna.Framework.Media;
using Facebook;
using PhoneDirect3DXamlAppComponent;
using GoogleAnalytics;
using Windows.ApplicationModel.Store;

namespace PhoneDirect3DXamlAppInterop
{
	public partial class MainPage : PhoneApplicationPage
	{
		// Direct3D content provider.
		private Direct3DInterop m_d3dInterop;
		// Rendering loop timer.
		private System.Windows.Threading.DispatcherTimer m_timer;
		/// <summary>
		/// Set to this page in the constructor; several dispatcher-based helpers below queue their
		/// work through it.
		/// </summary>
		private MainPage m_mainpage;
		
		/// <summary>
		/// Handler passed in by the most recent OpenEditBox call; OnSelectText hands it back to the
		/// engine with the entered text, and it stays null until the first edit box is opened.
		/// </summary>
		private event EventHandler<string> m_receiveHandler;

		/// <summary>
		/// Hidden input box that exists only between a gain-focus and a lose-focus event from the
		/// engine; null at all other times.
		/// </summary>
		private TextBox m_textBox;

        // Variables for buy operations
        public String receipt;
        private LicenseInformation licenseInformation = CurrentApp.LicenseInformation;
        /// <summary>
        /// Host scale factor as a percentage, such as 100, 150 or 160; getScaleFactor falls back to
        /// it when the physical resolution property is not available.
        /// </summary>
        int ScaleFactor = Convert.ToInt32(Application.Current.Host.Content.ScaleFactor);
        /// <summary>
        /// Store listings keyed by product id string; null until LoadInAppProductList finishes, and
        /// while it is null getInAppPrice reports no price.
        /// </summary>
        IReadOnlyDictionary<string, ProductListing> product = null;
        
		public MainPage()
		{
			InitializeComponent();

            // The memory readout starts hidden; TimerTick fills its text blocks once StartTimer
            // runs.
            this.MemoryDisplay.Visibility = System.Windows.Visibility.Collapsed;
            m_mainpage = this;                                          //:::::Needed for showMessageBoxTrialEnd:::::

            // Records the app start as a view with the analytics tracker each time the page is
            // constructed.
            EasyTracker.GetTracker().SendView("AppStart");

		}

		/// <summary>
		/// Handlers such as OnBackKeyPress, OnKeyDown and OnKeyUp use m_d3dInterop directly, so
		/// they depend on this handler having run first; the orientation hook below is refreshed on
		/// every call, not only the first.
		/// </summary>
		private void DrawingSurfaceBackground_Loaded(object sender, RoutedEventArgs e)
		{
			// Only create the m_d3dInterop object one time.
			// This event can be raised more than one time (for example, if the view changes) so we need to exclude this case.
			if (m_d3dInterop == null)
			{
				// Instantiate the Direct3DInterop class.
				m_d3dInterop = new Direct3DInterop();
                                
				// Set window bounds in dips
                m_d3dInterop.WindowBounds = new Windows.Foundation.Size(
					(float)Application.Current.Host.Content.ActualWidth,
					(float)Application.Current.Host.Content.ActualHeight
					);
				// The DrawingSurfaceBackgroundGrid supports all four of the draw modes, so you can choose to set the content provider to use whichever mode you desire.
				// Drawing using DrawingSurface and Direct3D requires that the drawing be done on the dedicated Direct3D thread. This provider handles that for you
				// by doing the D3D work in the SetBackgroundContentProvider method.
				DrawingSurfaceBackground.SetBackgroundContentProvider(m_d3dInterop.CreateContentProvider());
				// Routes touch manipulation on the background to the interop object so the engine
				// receives input.
				DrawingSurfaceBackground.SetBackgroundManipulationHandler(m_d3dInterop);
				// Setup Cocos2D event delegate method
				m_d3dInterop.SetCocos2dEventDelegate(new Cocos2dEventDelegate(OnCocos2dEvent));
                // Lets native code show a message box through OnCocos2dMessageBoxEvent and request
                // text entry through OpenEditBox.
                m_d3dInterop.SetCocos2dMessageBoxDelegate(new Cocos2dMessageBoxDelegate(OnCocos2dMessageBoxEvent));
                m_d3dInterop.SetCocos2dEditBoxDelegate(new Cocos2dEditBoxDelegate(OpenEditBox));
                // Builds the native-to-managed bridge: the callback object holds this page and the
                // interop object, and registering it gives native code a route back into this
                // page.
                PhoneDirect3DXamlAppComponent.CppToCsHelper.CppToCsDelegate CallbackDelegate = new PhoneDirect3DXamlAppComponent.CppToCsHelper.CppToCsDelegate();

                PhoneDirect3DXamlAppComponent.CppToCsCallback cppToCsCallback = new PhoneDirect3DXamlAppComponent.CppToCsCallback();
                cppToCsCallback.SetMainPage(this);
                cppToCsCallback.SetDirect3DInterop(m_d3dInterop);

				CallbackDelegate.SetCallback(cppToCsCallback);
                
			}
            // A physical width of 480 gives 100 in getScaleFactor, so only higher-resolution
            // screens get the orientation hook.
            if (getScaleFactor() != 100)
            {
                // Removing the handler before adding it keeps a single subscription when Loaded
                // fires more than once.
                m_mainpage.OrientationChanged -= PhoneApplicationPage_OrientationChanged;
                m_mainpage.OrientationChanged +=new EventHandler<OrientationChangedEventArgs>(PhoneApplicationPage_OrientationChanged);
            }
        }
       

        private void PhoneApplicationPage_OrientationChanged(object sender, Microsoft.Phone.Controls.OrientationChangedEventArgs e)
        {	
            // PageOrientation is a flag enum whose landscape values share a Landscape bit, so each
            // value is masked and compared whole; portrait orientations match neither branch and
            // send nothing to the engine.
            if ((e.Orientation & PageOrientation.LandscapeLeft) == PageOrientation.LandscapeLeft)
			{
				PhoneDirect3DXamlAppComponent.CsToCppWrapper.AppDelegateWrapper CallbackDelegate = new PhoneDirect3DXamlAppComponent.CsToCppWrapper.AppDelegateWrapper();
				// LandscapeLeft is reported to native code as 2 and LandscapeRight as 1, each
				// through a freshly created wrapper.
				CallbackDelegate.changeDeviceOrientationWrapper(2);
			}
            else if ((e.Orientation & PageOrientation.LandscapeRight) == PageOrientation.LandscapeRight)
			{
				PhoneDirect3DXamlAppComponent.CsToCppWrapper.AppDelegateWrapper CallbackDelegate = new PhoneDirect3DXamlAppComponent.CsToCppWrapper.AppDelegateWrapper();
				CallbackDelegate.changeDeviceOrientationWrapper(1);
			}
		}

        /// <summary>
        /// Shows or hides the system tray together with its spinning progress indicator; it relies
        /// on OnNavigatedTo having assigned SystemTray.ProgressIndicator first.
        /// </summary>
        private void SetProgressIndicator(bool value)
        {
            SystemTray.IsVisible = value;
            SystemTray.ProgressIndicator.IsIndeterminate = value;
            SystemTray.ProgressIndicator.IsVisible = value;
            SystemTray.ProgressIndicator.Text = "loading";
        }

		//// Event handler for hardware back key
		protected override void OnBackKeyPress(CancelEventArgs e)
		{
                // The engine decides what the back key does; cancelling the navigation keeps the
                // page open, and the app closes only when the engine later raises EVENT_TERMINATE.
                m_d3dInterop.OnBackKeyPress();
				e.Cancel = true;
		}

        /// <summary>
        /// Only Escape, Backspace and Enter become engine key events and are marked handled; any
        /// other key stays unhandled so its character lands in the hidden text box for OnKeyUp to
        /// forward.
        /// </summary>
        public void OnKeyDown(Object sender, KeyEventArgs e)
        {
            // This default is only a placeholder; an event is sent only when one of the three
            // cases below sets bReturn.
            Cocos2dKeyEvent theEvent = Cocos2dKeyEvent.KEY_IME_INPUT;
            bool bReturn = false;
            switch(e.Key)
            {
            case Key.Escape:
                theEvent = Cocos2dKeyEvent.KEY_ESCAPE;
                bReturn = true;
                break;
            case Key.Back:
                theEvent = Cocos2dKeyEvent.KEY_BACKSPACE;
                bReturn = true;
                break;
            case Key.Enter:
                theEvent = Cocos2dKeyEvent.KEY_ENTER;
                bReturn = true;
                break;
            }
            if (bReturn)
            {
                m_d3dInterop.OnCocos2dKeyEvent(theEvent);
                e.Handled = true;
            }
        }

        public void OnKeyUp(Object sender, KeyEventArgs e)
        {
            // Sends whatever the one-character box now holds as IME input and then clears it, so
            // each keystroke arrives as at most one character.
            m_d3dInterop.OnCocos2dKeyEvent(Cocos2dKeyEvent.KEY_IME_INPUT, m_textBox.Text);
            m_textBox.Text = "";
        }

        public void OnCocos2dMessageBoxEvent(string title, string text)
        {
            // Queued on the dispatcher so the box is shown on the UI thread whichever thread
            // called; title and text are reordered to fit MessageBox.Show's text-then-caption
            // parameters.
            Dispatcher.BeginInvoke(() =>
            {
                MessageBox.Show(text, title, MessageBoxButton.OK);
            });
        }

		public void OnCocos2dEvent(Cocos2dEvent theEvent)
		{
			// Invoke on the main dispatcher
			Dispatcher.BeginInvoke(() =>
			{
				switch(theEvent)
				{
				// Suspend needs no work on the page side.
				case Cocos2dEvent.EVENT_SUSPEND:
					break;
				case Cocos2dEvent.EVENT_TERMINATE:
					{				
						// This is the app's exit path, since OnBackKeyPress never lets navigation
						// leave the page.
						App.Current.Terminate();
					}
					break;
				case Cocos2dEvent.EVENT_ON_GAINFOCUS:
					{
						// The box is created on the first gain-focus event after construction or
						// after a lose-focus event, and reused if focus is gained twice in a row.
						if (m_textBox == null)
						{
							m_textBox = new TextBox();
							// An invisible 1x1 box with MaxLength 1 that exists only to raise the
							// on-screen keyboard and catch single keystrokes for OnKeyDown and
							// OnKeyUp.
							m_textBox.Opacity = 0.0f;
							m_textBox.Width = 1.0f;
							m_textBox.Height = 1.0f;
							m_textBox.MaxLength = 1;
							m_textBox.KeyDown += OnKeyDown;
							m_textBox.KeyUp += OnKeyUp;
							DrawingSurfaceBackground.Children.Add(m_textBox);
						}
						// Focusing the box is what brings up the on-screen keyboard.
						m_textBox.Focus();
					}
					break;
				case Cocos2dEvent.EVENT_ON_LOSEFOCUS:
					{
						if (m_textBox != null)
						{
							DrawingSurfaceBackground.Children.Remove(m_textBox);
						}
						// Dropping the reference means the next gain-focus event builds a fresh
						// box with fresh key handlers.
						m_textBox = null;
					}
					break;
				default:
					break;
				}
			});
		}


        /// <summary>
        /// Called by native code when it needs text entry; the handler is stored before the box is
        /// built so OnSelectText can hand the result back.
        /// </summary>
        public void OpenEditBox(string strPlaceHolder,
                        string strText,
                        int maxLength,
                        int inputMode,
                        int inputFlag,
                        EventHandler<string> receiveHandler)
        {
            m_receiveHandler = receiveHandler;
            // The deployment's dispatcher also runs on the UI thread, so the control is added
            // there.
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // The edit box receives this page together with the engine's placeholder,
                    // initial text, length limit, input mode and flag values.
                    EditBox t = new EditBox(this, strPlaceHolder, strText, maxLength, inputMode, inputFlag);
                    DrawingSurfaceBackground.Children.Add(t);
                });
        }

        /// <summary>
        /// Passes the entered text and the handler stored by the latest OpenEditBox call back to
        /// the engine; it does nothing before the engine exists or before any edit box has been
        /// opened.
        /// </summary>
        public void OnSelectText(Object sender, string str) 
        {
            if (m_d3dInterop != null && m_receiveHandler != null)
            {
                m_d3dInterop.OnCocos2dEditboxEvent(sender, str, m_receiveHandler);
            }
        }
        
        //:::::Memory Display:::::
        private void StartTimer()
        {
            // Each call creates and starts a new one-second timer that refreshes the memory
            // readout.
            m_timer = new System.Windows.Threading.DispatcherTimer();
            m_timer.Interval = new TimeSpan(0, 0, 1);
            m_timer.Tick += new EventHandler(TimerTick);
            m_timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            try
            {
                // Usage is reported in bytes and divided by 1048576 to show megabytes; for
                // example, 52428800 bytes shows as 50.
                float mem = (float)DeviceStatus.ApplicationCurrentMemoryUsage;
                mem = mem / 1048576;
                MemoryTextBlock.Text = mem.ToString();
                mem = (float)DeviceStatus.ApplicationPeakMemoryUsage;
                mem = mem / 1048576;
                PeakMemoryTextBlock.Text = mem.ToString();
            }
            catch (Exception ex)
            {
                // Any failure reading the device status is shown in place of the current usage
                // figure.
                MemoryTextBlock.Text = ex.Message;
            }
        }
        //:::::Memory Display::::

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Assigned before any SetProgressIndicator call, because that method sets properties
            // on this object.
            SystemTray.ProgressIndicator = new ProgressIndicator();

            base.OnNavigatedTo(e);
            
            // Re-sent on every navigation to this page, so the engine's trial or full feature set
            // follows the license each time the page is shown.
            PhoneDirect3DXamlAppComponent.CsToCppWrapper.AppDelegateWrapper backupCallbackDelegate = new PhoneDirect3DXamlAppComponent.CsToCppWrapper.AppDelegateWrapper();

            if ((Application.Current as App).IsTrial == true)
            {
                backupCallbackDelegate.setTrialModeFeaturesWrapper();
            }
            else
            {
                backupCallbackDelegate.setFullVersionFeaturesWrapper();
            }
            // Both calls start asynchronous work and return at once, so product prices and the
            // Facebook session flag are filled in later.
            LoadInAppProductList();

            checkFacebookLoginStatus();
        }

        public void pushBuyFullVersion()
        {
            // Opens the store detail page for this app from the UI thread.
            Dispatcher.BeginInvoke(() =>
            {
                MarketplaceDetailTask marketPlaceDetailTask = new MarketplaceDetailTask();
                marketPlaceDetailTask.Show();
            });
        }

        /// <summary>
        /// Language 1 selects German text and 2 or 3 select English; because MessageBox.Show blocks
        /// until the box is closed, the native end-of-trial handler runs only after the user
        /// dismisses it.
        /// </summary>
        public void showMessageBoxTrialEnd(int language)
        {
            try
            {
                // Errors thrown inside the queued action happen later, outside this try block;
                // only a failure to queue the action is swallowed here.
                m_mainpage.Dispatcher.BeginInvoke(() =>
                {
					string descTmp = "";
					switch(language)
					{
						case 1:
							descTmp = "Die Trial-Version ist zu Ende! Wenn dir das Spiel gefällt, lade dir bitte die Vollversion herunter.";
						break;
						case 2:
							descTmp = "This is the end of the Trial-Version! If you like our game, please download the full version.";
						break;
						case 3:
							descTmp = "This is the end of the Trial-Version! If you like our game, please download the full version.";
						break;
					}
					
                        MessageBox.Show(descTmp);
						
						PhoneDirect3DXamlAppComponent.CsToCppWrapper.gameGUIWrapper layerTrialEndCallmeWrapper = new PhoneDirect3DXamlAppComponent.CsToCppWrapper.gameGUIWrapper();
						layerTrialEndCallmeWrapper.endOfTrialVersionWrapper();
                });
            }
            catch { }
        }

        /// <summary>
        /// Derives a scale percentage from the physical width: 480 pixels gives 100, 720 gives 150
        /// and 768 gives 160; without that device property it returns the host's own scale factor.
        /// </summary>
        public int getScaleFactor()
        {
            object physicalScreenResolution = null;
            if (DeviceExtendedProperties.TryGetValue("PhysicalScreenResolution", out physicalScreenResolution))
            {
                Size resolution = (Size)physicalScreenResolution;
                // The integer cast truncates, so a width that is not a multiple of 4.8 rounds
                // down.
                return (int)(resolution.Width / 4.8);
            }
            else
            {
                return ScaleFactor;
            }
        }

        /// <summary>
        /// This and the two following methods each open a fixed address in the phone browser;
        /// unlike most helpers here, they run on the calling thread rather than through the
        /// dispatcher.
        /// </summary>
        public void pushFacebook()
        {
            WebBrowserTask task = new WebBrowserTask();
            task.Uri = new Uri("https://facebook.example/gamepage", UriKind.Absolute);
            task.Show();
        }

        public void pushTwitter()
        {
            WebBrowserTask task = new WebBrowserTask();
            task.Uri = new Uri("http://twitter.example/gamepage", UriKind.Absolute);
            task.Show();
        }

        public void pushYouTube()
        {
            WebBrowserTask task = new WebBrowserTask();
            task.Uri = new Uri("http://video.example/watch?v=trailer", UriKind.Absolute);
            task.Show();
        }

        public void pushRateIt()
        {
            // Opens the store review page for this app.
            MarketplaceReviewTask marketPlaceReviewTask = new MarketplaceReviewTask();
            marketPlaceReviewTask.Show();
        }

        /// <summary>
        /// Language 1 shows German text and any other value shows English; choosing OK opens the
        /// store review page through pushRateIt.
        /// </summary>
        public void showRateItPopUp(int language)
        {
            try
            {
                m_mainpage.Dispatcher.BeginInvoke(() =>
                {
                    string text = (language == 1 ? "Wenn dir Lep's World 3 gefällt, bewerte es bitte mit 5 Sternen! Deine 5-Stern-Bewertung motiviert uns für neue Updates!" : "If you like Lep's World 3, please rate it with 5 Stars! Your 5-star rating motivates us for new updates! ");
                    string caption = (language == 1 ? "Spielebewertung!" : "Game-Rating! ");

                    MessageBoxResult result =
                    MessageBox.Show(text, caption, MessageBoxButton.OKCancel);

                    if (result == MessageBoxResult.OK)
                    {
                        pushRateIt();
                    }
                });
            }
            catch { }
        }

        /// <summary>
        /// Restores a saved Facebook session: a stored token is tried against the Graph API "me"
        /// endpoint, and the session flag is set from the result.
        /// </summary>
        private void checkFacebookLoginStatus()
        {
            IsolatedStorageSettings AppSettings = IsolatedStorageSettings.ApplicationSettings;
            if (AppSettings.Contains("fbAccessToken"))
            {
                try
                {
                    // The token is kept in App.AccessToken so that FacebookShare can reuse it
                    // later.
                    App.AccessToken = AppSettings["fbAccessToken"] as string;
                    FacebookClient fb = new FacebookClient(App.AccessToken);

                    // The handler is attached before the request starts; until it runs,
                    // fbSessionOpen keeps its earlier value.
                    fb.GetCompleted += (o, fbevent) =>
                    {
                        //Fehlerbehandlung zugriffstoken ungültig oder fehlerhaft
                        if (fbevent.Error != null)
                        {
                            App.fbSessionOpen = false;
                        }
                        //access token sollte in Ordnung sein
                        else
                        {
                            App.fbSessionOpen = true;

                            // A successful "me" lookup returns a dictionary from which the user id
                            // and display name are copied into app-wide fields.
                            var p = (IDictionary<string, object>)fbevent.GetResultData();
                            App.FacebookUserId = Convert.ToString(p["id"]);
                            App.FacebookUserName = Convert.ToString(p["name"]);
                        }
                    };

                    // The returned task is not awaited, so this method returns before the request
                    // completes.
                    fb.GetTaskAsync("me");

                }
                catch (Exception)
                {
                    // Any exception while reading the token or starting the request counts as no
                    // session.
                    App.fbSessionOpen = false;
                }
            }
            else
            {
                App.fbSessionOpen = false;
            }
        }

        /// <summary>
        /// Reports the app-wide flag that checkFacebookLoginStatus, LoginToFacebook and
        /// LogoutToFacebook update.
        /// </summary>
        public bool isFbSessionOpen()
        {
            return App.fbSessionOpen;
        }

        public void LoginToFacebook()
        {
            try
            {
                m_mainpage.Dispatcher.BeginInvoke(() =>
                {
                    // Login happens on a separate page, and navigation must run on the UI thread,
                    // so it is queued on the dispatcher.
                    NavigationService.Navigate(new Uri("/Pages/FacebookLoginPage.xaml", UriKind.Relative));
                });
            }
            catch (Exception)
            {
                App.fbSessionOpen = false;
            }
        }

        public void LogoutToFacebook()
        {

            try
            {
                Dispatcher.BeginInvoke(() =>
                {
                    // Removing the stored token means the next checkFacebookLoginStatus call
                    // treats the user as logged out.
                    IsolatedStorageSettings AppSettings = IsolatedStorageSettings.ApplicationSettings;
                    if (AppSettings.Contains("fbAccessToken"))
                    {
                        AppSettings.Remove("fbAccessToken");
                    }
                    App.fbSessionOpen = false;
                });

            }
            catch (Exception)
            {
                App.fbSessionOpen = false;
            }
        }


        /// <summary>
        /// Posts a score message to the user's feed using the stored token; failures are dropped
        /// without notice, and only a successful post shows a confirmation.
        /// </summary>
        public void FacebookShare(int level, int points, int toepfe)
        {
            try
            {
                m_mainpage.Dispatcher.BeginInvoke(() =>
                {

                    var fb = new FacebookClient(App.AccessToken);

                    fb.PostCompleted += (o, args) =>
                    {
                        if (args.Error != null)
                        {
                            return;
                        }

                        var result = (IDictionary<string, object>)args.GetResultData();

                        var result1 = (string)result["id"];

                        // The confirmation is queued on the dispatcher so the box is shown on the
                        // UI thread.
                        Dispatcher.BeginInvoke(() =>
                        {
                            MessageBox.Show("Message Posted successfully");
                        });
                    };

                    var parameters = new
                    {
                        name = "Lep's World 3",
                        app_id = "YOUR_FACEBOOK_APP_ID",
                        caption = "Play this awesome game!",
                        description = "I've just finished Level " + level + " with a Highscore of " + points + " and have found " + toepfe + " Goldpots!",
                        link = "https://facebook.example/gamepage"
                    };


                    // The anonymous object's properties become the fields of the post.
                    fb.PostAsync("me/feed", parameters);

                });
            }
            catch (Exception)
            {
            }
        }

        //---------------------------IN APPS VERKAUF---------------------------------
        async public void BuyInAppDurable(int value)
        {
            try
            {
                // Native callers can reach this method on any thread, so the purchase dialog is
                // started from the UI thread.
                m_mainpage.Dispatcher.BeginInvoke(() =>
                {
                    showBuyDialogDurable(value);

                });
            }
            catch (Exception)
            {
            }
        }

        async public void BuyInAppConsumable(int value)
        {
            try
            {
                // Same marshalling as BuyInAppDurable, but for consumable products.
                Dispatcher.BeginInvoke(() =>
                {
                    showBuyDialogConsumable(value);
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds the durable listing whose product id equals the number as a string (for example,
        /// 30000 gives "30000"); a purchase is requested only when that license is not already
        /// active, and checkStoreItems then reports the outcome.
        /// </summary>
        async public void showBuyDialogDurable(int value)
        {
            ListingInformation listingInformation = await CurrentApp.LoadListingInformationAsync();

            var kvp = listingInformation.ProductListings.FirstOrDefault(p => p.Value.ProductId == value.ToString() && p.Value.ProductType == ProductType.Durable);

            //If product is currently unlocked do nothing
            try
            {
                // Exceptions here, including a product id with no listing or license, are
                // swallowed, so the engine receives no code when the lookup or purchase fails.
                if (CurrentApp.LicenseInformation.ProductLicenses[kvp.Value.ProductId].IsActive == false)
                {

                    receipt = await CurrentApp.RequestProductPurchaseAsync(kvp.Value.ProductId, true);
                    // Not awaited; checkStoreItems reloads the listing and reads the license
                    // again.
                    checkStoreItems(kvp.Value.ProductId);
                }
            }
            catch (Exception e) 
            {
            }

        }

        // Nichtdauerhafte Items
        async public void showBuyDialogConsumable(int value)
        {
            PhoneDirect3DXamlAppComponent.CsToCppWrapper.AppDelegateWrapper callbackDelegate = new PhoneDirect3DXamlAppComponent.CsToCppWrapper.AppDelegateWrapper();

            // Consumable counterpart of showBuyDialogDurable: it always requests the purchase, and
            // when the license is then active it reports fulfillment and maps the product id to an
            // engine code.
            ListingInformation listingInformation = await CurrentApp.LoadListingInformationAsync();
            var kvp = listingInformation.ProductListings.FirstOrDefault(p => p.Value.ProductId == value.ToString() && p.Value.ProductType == ProductType.Consumable);

            //This invokes the purchase and provides the option of completing the    
            try
            {    
                receipt = await CurrentApp.RequestProductPurchaseAsync(kvp.Value.ProductId, true);
                
                if (CurrentApp.LicenseInformation.ProductLicenses[kvp.Value.ProductId].IsActive == true)
                {
                    // Reporting fulfillment is what lets the store sell this consumable again.
                    CurrentApp.ReportProductFulfillment(kvp.Value.ProductId);

                    sendAnalyticsEvent("Shop", "BuyInApp", kvp.Value.ProductId, 1);
                    // Ids 11000 to 15000 map to codes 11 to 15, for example 13000 gives 13; any
                    // other active id is logged to analytics but sends no code.
                    switch (Convert.ToInt32(kvp.Value.ProductId))
                    {
                        case 11000:
                            callbackDelegate.completePurchaseWrapper(11);
                            break;
                        case 12000:
                            callbackDelegate.completePurchaseWrapper(12);
                            break;
                        case 13000:
                            callbackDelegate.completePurchaseWrapper(13);
                            break;
                        case 14000:
                            callbackDelegate.completePurchaseWrapper(14);
                            break;
                        case 15000:
                            callbackDelegate.completePurchaseWrapper(15);
                            break;
                    }
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Walks every listing but acts only on the one matching itemnumber, sending an analytics
        /// event and an engine code when its license is active.
        /// </summary>
        async public void checkStoreItems(string itemnumber)
        {
            try
            {
                ListingInformation listingInformation = await CurrentApp.LoadListingInformationAsync();

                PhoneDirect3DXamlAppComponent.CsToCppWrapper.AppDelegateWrapper callbackDelegate = new PhoneDirect3DXamlAppComponent.CsToCppWrapper.AppDelegateWrapper();

                foreach (string p in listingInformation.ProductListings.Keys)
                {
                    ProductListing listing = listingInformation.ProductListings[p];

                    bool isActive = CurrentApp.LicenseInformation.ProductLicenses[p].IsActive;

                    if (p == itemnumber)
                    {
                        if (isActive)
                        {
                            sendAnalyticsEvent("Shop", "BuyInApp", p, 1);

                            // Ids 10000 to 90000 map to codes 1 to 9 by their leading digit, and
                            // 10100 maps to 10; for example, 40000 gives 4.
                            switch (Convert.ToInt32(p))
                            {
                                case 10000:
                                    callbackDelegate.completePurchaseWrapper(1);
                                    break;
                                case 20000:
                                    callbackDelegate.completePurchaseWrapper(2);
                                    break;
                                case 30000:
                                    callbackDelegate.completePurchaseWrapper(3);
                                    break;
                                case 40000:
                                    callbackDelegate.completePurchaseWrapper(4);
                                    break;
                                case 50000:
                                    callbackDelegate.completePurchaseWrapper(5);
                                    break;
                                case 60000:
                                    callbackDelegate.completePurchaseWrapper(6);
                                    break;
                                case 70000:
                                    callbackDelegate.completePurchaseWrapper(7);
                                    break;
                                case 80000:
                                    callbackDelegate.completePurchaseWrapper(8);
                                    break;
                                case 90000:
                                    callbackDelegate.completePurchaseWrapper(9);
                                    break;
                                case 10100:
                                    callbackDelegate.completePurchaseWrapper(10);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e) { }
            
        }

        /// <summary>
        /// Caches the listing so that getInAppPrice can answer synchronously; a failed load leaves
        /// the previous value, which starts as null.
        /// </summary>
        async public void LoadInAppProductList()
        {
            try
            {
                ListingInformation listingInformation = await CurrentApp.LoadListingInformationAsync();
                product = listingInformation.ProductListings;
            }
            catch (Exception e) {}
        }

        /// <summary>
        /// Returns the store's formatted price for the id, or an empty string if the listing is not
        /// loaded yet or has no such id.
        /// </summary>
        public string getInAppPrice(int id)
        {
            ProductListing listing;
            if (product != null && product.TryGetValue(id.ToString(), out listing))
            {
                return listing.FormattedPrice;
            }
            return "";
        }

        /// <summary>
        /// Reads which of the ten durable products are licensed, reports them all at once to the
        /// native shop layer, and then hides the progress indicator that pushRestore showed.
        /// </summary>
        async public void restoreInAppsHelper()
        {
            try
            {
                ListingInformation listingInformation = await CurrentApp.LoadListingInformationAsync();

                bool item10000 = false;
                bool item20000 = false;
                bool item30000 = false;
                bool item40000 = false;
                bool item50000 = false;
                bool item60000 = false;
                bool item70000 = false;
                bool item80000 = false;
                bool item90000 = false;
                bool item10100 = false;

                PhoneDirect3DXamlAppComponent.CsToCppWrapper.ShopLayerWrapper callbackDelegate = new PhoneDirect3DXamlAppComponent.CsToCppWrapper.ShopLayerWrapper();

                foreach (string p in listingInformation.ProductListings.Keys)
                {
                    ProductListing listing = listingInformation.ProductListings[p];

                    bool isActive = CurrentApp.LicenseInformation.ProductLicenses[p].IsActive;
                    // Each active known id sets its own flag; inactive products and ids outside
                    // the ten known ones leave the flags unchanged.
                    if (isActive)
                    {
                        if (p == "10000")
                        {
                            item10000 = true;
                            continue;
                        }
                        else if (p == "20000")
                        {
                            item20000 = true;
                            continue;
                        }
                        else if (p == "30000")
                        {
                            item30000 = true;
                            continue;
                        }
                        else if (p == "40000")
                        {
                            item40000 = true;
                            continue;
                        }
                        else if (p == "50000")
                        {
                            item50000 = true;
                            continue;
                        }
                        else if (p == "60000")
                        {
                            item60000 = true;
                            continue;
                        }
                        else if (p == "70000")
                        {
                            item70000 = true;
                            continue;
                        }
                        else if (p == "80000")
                        {
                            item80000 = true;
                            continue;
                        }
                        else if (p == "90000")
                        {
                            item90000 = true;
                            continue;
                        }
                        else if (p == "10100")
                        {
                            item10100 = true;
                            continue;
                        }
                    }
                }
                // The flags are passed in a fixed order, 10000 through 90000 and then 10100.
                callbackDelegate.afterRestoreInAppsWrapper(item10000, item20000, item30000, item40000, item50000, item60000, item70000, item80000, item90000, item10100);
                SetProgressIndicator(false);
            }
            catch(Exception e){ }
        }

        /// <summary>
        /// Shows the progress indicator on the UI thread and then starts the restore without
        /// waiting; restoreInAppsHelper hides it again after reporting.
        /// </summary>
        async public void pushRestore()
        {
            try
            {
                Dispatcher.BeginInvoke(() =>
                {
                    SetProgressIndicator(true);
                    restoreInAppsHelper();
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Queued on the dispatcher, so the tracker is called on the UI thread whichever thread the
        /// caller is on.
        /// </summary>
        public void sendAnalyticsEvent(string category, string action, string label, int value)
        {
            try
            {
                m_mainpage.Dispatcher.BeginInvoke(() =>
                {
                    EasyTracker.GetTracker().SendEvent(category, action, label, value);
                    
                });
            }
            catch (Exception)
            {
            }
        }

	}
}
