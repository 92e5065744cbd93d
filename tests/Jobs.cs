// What the C# side does for the game, through App, the frame and MainPage as the phone joins them,
// reading the stand-ins' report lines. The stand-ins hold static state: no parallel runs.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using PhoneDirect3DXamlAppComponent;
using PhoneDirect3DXamlAppComponent.CppToCsHelper;
using PhoneDirect3DXamlAppInterop;
using Windows.ApplicationModel.Store;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new instance for each test, so the constructor below runs before every test and
/// m_out starts empty each time.
/// </summary>
public class Jobs
{
    private readonly StringWriter m_out = new StringWriter();
    private App m_app;

    public Jobs()
    {
        Console.SetOut(m_out);
        // Clears any Facebook token a previous test stored, since the settings object is static;
        // the stored-token test writes its own after this.
        IsolatedStorageSettings.ApplicationSettings.Remove("fbAccessToken");
        // The launch test expects getScaleFactor to give 150 and WindowBounds to report 480 853
        // after this call, so a test that changes the screen needs no reset.
        Phone.Screen(150, 480, 853);
    }

    /// <summary>
    /// Clearing the output first means Lines after a launch hold only that launch and what follows
    /// it. A fresh App each time lets a changed licence or Facebook flag be read again; the cast
    /// throws if the frame shows anything other than a MainPage.
    /// </summary>
    private MainPage Launch()
    {
        m_out.GetStringBuilder().Clear();
        m_app = new App();
        m_app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        return (MainPage)m_app.RootFrame.Content;
    }

    /// <summary>
    /// This property hides the static class Game inside Jobs, so calls on that class are written
    /// with the full namespace.
    /// </summary>
    private static ICallback Game => PhoneDirect3DXamlAppComponent.Game.Callback;

    /// <summary>
    /// Splitting on Environment.NewLine with RemoveEmptyEntries drops the empty piece after the
    /// final newline, so Last and TakeLast give the newest report.
    /// </summary>
    private string[] Lines() => m_out.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// Raw text, for checks on substrings that need not be a whole report line.
    /// </summary>
    private string Output() => m_out.ToString();

    [Fact]
    public void Launch_sets_up_the_engine_and_sends_the_start_view()
    {
        Launch();
        // Array equality is element by element, so this fixes the exact order of the eight launch
        // reports, not just their presence.
        Assert.Equal(new[] { "analytics: view AppStart", "engine: setTrialModeFeaturesWrapper", "engine: WindowBounds 480 853",
            "engine: CreateContentProvider", "engine: SetCocos2dEventDelegate", "engine: SetCocos2dMessageBoxDelegate",
            "engine: SetCocos2dEditBoxDelegate", "engine: SetCallback CppToCsCallback" }, Lines());
        Assert.Equal(150, Game.getScaleFactor());
    }

    [Fact]
    public void The_game_is_told_trial_mode_unless_the_licence_is_full()
    {
        Launch();
        Assert.True(m_app.IsTrial);
        CurrentApp.LicenseInformation.IsTrial = false;
        try
        {
            Launch();
            Assert.Contains("engine: setFullVersionFeaturesWrapper", Lines());
            Assert.DoesNotContain("engine: setTrialModeFeaturesWrapper", Lines());
        }
        finally
        {
            // Restored in finally because the licence flag is static and later tests expect trial.
            CurrentApp.LicenseInformation.IsTrial = true;
        }
    }

    [Fact]
    public void Turning_the_phone_reaches_the_game_unless_the_scale_is_100()
    {
        Launch();
        Phone.Turn(PageOrientation.LandscapeLeft);
        Phone.Turn(PageOrientation.LandscapeRight);
        // LandscapeLeft reaches the game as 2 and LandscapeRight as 1.
        Assert.Equal(new[] { "engine: changeDeviceOrientationWrapper 2", "engine: changeDeviceOrientationWrapper 1" }, Lines().TakeLast(2));

        // At scale 100 the test expects no orientation report at all after the relaunch.
        Phone.Screen(100, 480, 800);
        Launch();
        Phone.Turn(PageOrientation.LandscapeLeft);
        Assert.DoesNotContain(Lines(), line => line.Contains("changeDeviceOrientationWrapper"));
    }

    [Fact]
    public void The_back_key_goes_to_the_game_and_the_page_stays()
    {
        MainPage page = Launch();
        Phone.Back();
        Assert.Equal("engine: OnBackKeyPress", Lines().Last());
        // The page must still be the frame's content, so the back key does not navigate away.
        Assert.Same(page, m_app.RootFrame.Content);
    }

    [Fact]
    public void The_hidden_keyboard_sends_keys_and_text_to_the_game_until_focus_is_lost()
    {
        MainPage page = Launch();
        // Focus is gained first; the key presses below are read after it.
        PhoneDirect3DXamlAppComponent.Game.Raise(Cocos2dEvent.EVENT_ON_GAINFOCUS);
        Phone.PressKey(Key.Escape);
        Phone.PressKey(Key.Back);
        Phone.PressKey(Key.Enter);
        Phone.Type("ab");
        // Reports ending in KEY_IME_INPUT carry no text and are filtered out before the last five
        // are taken; Key.Back arrives as KEY_BACKSPACE.
        Assert.Equal(new[] { "engine: OnCocos2dKeyEvent KEY_ESCAPE", "engine: OnCocos2dKeyEvent KEY_BACKSPACE", "engine: OnCocos2dKeyEvent KEY_ENTER",
            "engine: OnCocos2dKeyEvent KEY_IME_INPUT a", "engine: OnCocos2dKeyEvent KEY_IME_INPUT b" }, Lines().Where(line => !line.EndsWith("KEY_IME_INPUT")).TakeLast(5));

        PhoneDirect3DXamlAppComponent.Game.Raise(Cocos2dEvent.EVENT_ON_LOSEFOCUS);
        // Losing focus must leave no TextBox among the page's drawing-surface children.
        Assert.DoesNotContain(page.DrawingSurfaceBackground.Children, child => child is TextBox);
    }

    [Fact]
    public void Engine_events_show_a_message_box_and_terminate_the_app()
    {
        Launch();
        PhoneDirect3DXamlAppComponent.Game.ShowMessageBox("Level 3", "Well done!");
        Assert.Equal("messagebox: Level 3 Well done!", Lines().Last());
        PhoneDirect3DXamlAppComponent.Game.Raise(Cocos2dEvent.EVENT_TERMINATE);
        // Phone.Terminated is also the flag that stops Program's read loop.
        Assert.True(Phone.Terminated);
    }

    [Fact]
    public void The_edit_box_hands_the_typed_text_to_the_game_and_leaves()
    {
        MainPage page = Launch();
        PhoneDirect3DXamlAppComponent.Game.OpenEditBox("Name", "Lep", 5);
        Phone.Type("Lucky");
        Phone.PressKey(Key.Enter);
        // Starting text "Lep" with a limit of 5 leaves room for two typed letters, so "Lucky"
        // gives "LepLu": the limit counts the text the box opened with.
        Assert.Equal("engine: editbox text LepLu", Lines().Last());
        Assert.DoesNotContain(page.DrawingSurfaceBackground.Children, child => child is EditBox);
    }

    [Fact]
    public void Links_and_rating_open_the_store_and_the_browser_and_rate_only_on_OK()
    {
        Launch();
        Game.pushBuyFullVersion();
        Game.pushFacebook();
        Game.pushTwitter();
        Game.pushYouTube();
        Game.showRateItPopUp(1);
        // The eight launch reports come first, so Skip(8) starts at the first link.
        Assert.Equal(new[] { "phone: marketplace: this app's detail page", "browser: https://facebook.example/gamepage", "browser: http://twitter.example/gamepage",
            "browser: http://video.example/watch?v=trailer" }, Lines().Skip(8).Take(4));
        // Language 1 gives the German rating text; the review request is expected right after it
        // at index 13.
        Assert.StartsWith("messagebox: Spielebewertung! Wenn dir", Lines()[12]);
        Assert.Equal("phone: marketplace: review this app", Lines()[13]);

        Phone.AnswerMessageBox(MessageBoxResult.Cancel);
        Game.showRateItPopUp(2);
        // After a Cancel answer the English box is the last report, with no review after it.
        Assert.StartsWith("messagebox: Game-Rating!  If you like", Lines().Last());
    }

    [Fact]
    public void The_trial_end_message_is_in_the_games_language_then_the_game_is_told()
    {
        Launch();
        Game.showMessageBoxTrialEnd(1);
        Game.showMessageBoxTrialEnd(2);
        // Each trial-end box, German for 1 and English for 2, is followed by the call telling the
        // game.
        Assert.Equal(new[] { "messagebox: Die Trial-Version ist zu Ende! Wenn dir das Spiel gefällt, lade dir bitte die Vollversion herunter.",
            "engine: endOfTrialVersionWrapper", "messagebox: This is the end of the Trial-Version! If you like our game, please download the full version.",
            "engine: endOfTrialVersionWrapper" }, Lines().TakeLast(4));
    }

    [Fact]
    public void Facebook_login_share_restart_and_logout()
    {
        Launch();
        Assert.False(Game.isFbSessionOpen());
        Game.FacebookShare(3, 1200, 5);
        // Without a session, sharing posts nothing.
        Assert.DoesNotContain("Message Posted", Output());

        MainPage page = (MainPage)m_app.RootFrame.Content;
        Game.LoginToFacebook();
        Assert.Same(page, m_app.RootFrame.Content);
        Assert.True(Game.isFbSessionOpen());
        Assert.Equal(Environment.UserName, App.FacebookUserName);
        // The token is saved under the key the constructor clears.
        Assert.Equal(App.AccessToken, IsolatedStorageSettings.ApplicationSettings["fbAccessToken"]);

        Game.FacebookShare(3, 1200, 5);
        // Level, highscore and the third argument fill the shared description in that order.
        Assert.Contains("description=I've just finished Level 3 with a Highscore of 1200 and have found 5 Goldpots!", Output());
        Assert.Equal("messagebox: Message Posted successfully", Lines().Last());

        App.fbSessionOpen = false;
        Launch();
        // Only the static flag is cleared; the saved token survives, and the relaunch reopens the
        // session from it.
        Assert.True(Game.isFbSessionOpen());

        Game.LogoutToFacebook();
        Assert.False(Game.isFbSessionOpen());
        // Logout closes the session and removes the saved token.
        Assert.False(IsolatedStorageSettings.ApplicationSettings.Contains("fbAccessToken"));
    }

    [Fact]
    public void A_stored_token_that_Facebook_refuses_leaves_the_session_closed()
    {
        IsolatedStorageSettings.ApplicationSettings["fbAccessToken"] = Environment.UserName + ".12345";
        Launch();
        Assert.False(Game.isFbSessionOpen());
    }

    [Fact]
    public void Store_purchases_unlock_only_when_paid_restore_and_prices()
    {
        Launch();
        Assert.Equal("$0.99", Game.getInAppPrice(30000));
        // An unknown product id gives an empty price rather than an error.
        Assert.Equal("", Game.getInAppPrice(999));

        Game.BuyInAppDurable(30000);
        Game.BuyInAppConsumable(12000);
        Assert.DoesNotContain(Lines(), line => line.Contains("completePurchaseWrapper") || line.StartsWith("analytics: event"));

        CurrentApp.s_paid = true;
        try
        {
            Game.BuyInAppDurable(30000);
            Assert.Equal(new[] { "store: purchase 30000 World 4 paid", "analytics: event Shop BuyInApp 30000 1", "engine: completePurchaseWrapper 3" }, Lines().TakeLast(3));
            Game.BuyInAppConsumable(12000);
            // The consumable is fulfilled before analytics and the game hear of it; 12000 reaches
            // the game as 12, as 30000 reached it as 3.
            Assert.Equal(new[] { "store: purchase 12000 300 gold paid", "store: fulfilled 12000", "analytics: event Shop BuyInApp 12000 1",
                "engine: completePurchaseWrapper 12" }, Lines().TakeLast(4));
        }
        finally
        {
            // Reset in finally because s_paid is static.
            CurrentApp.s_paid = false;
        }

        Game.pushRestore();
        // Only the third flag, item30000, is true, matching the durable bought above; the game is
        // told between showing and hiding the progress indicator.
        Assert.Equal(new[] { "phone: progress indicator shown", "engine: afterRestoreInAppsWrapper False False True False False False False False False False",
            "phone: progress indicator hidden" }, Lines().TakeLast(3));
    }

    [Fact]
    public void Analytics_events_from_the_game_are_sent()
    {
        Launch();
        Game.sendAnalyticsEvent("Shop", "Open", "Menu", 1);
        // The int value 1 reaches the tracker as a long and prints as 1.
        Assert.Equal("analytics: event Shop Open Menu 1", Lines().Last());
    }
}
