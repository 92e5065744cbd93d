// Stand-in for the game's C++ component (cocos2d-x and the game, PhoneDirect3DXamlAppComponent): it reports each call
// that the C# side makes into it; its game side (Game) makes the calls that the game makes into C#.
using System;
using PhoneDirect3DXamlAppComponent.CppToCsHelper;

namespace Windows.Foundation
{
    public readonly record struct Size(double Width, double Height);
}

namespace PhoneDirect3DXamlAppComponent
{
    public delegate void Cocos2dEventDelegate(Cocos2dEvent theEvent);

    public delegate void Cocos2dMessageBoxDelegate(string title, string text);

    public delegate void Cocos2dEditBoxDelegate(string strPlaceHolder, string strText, int maxLength, int inputMode, int inputFlag, EventHandler<string> receiveHandler);

    public enum Cocos2dEvent { EVENT_SUSPEND, EVENT_TERMINATE, EVENT_ON_GAINFOCUS, EVENT_ON_LOSEFOCUS }

    public enum Cocos2dKeyEvent { KEY_IME_INPUT, KEY_ESCAPE, KEY_BACKSPACE, KEY_ENTER }

    public class Direct3DInterop
    {
        public Windows.Foundation.Size WindowBounds { set => Report.Engine(value.Width + " " + value.Height); }

        public object CreateContentProvider()
        {
            Report.Engine();
            return new object();
        }

        public void SetCocos2dEventDelegate(Cocos2dEventDelegate d)
        {
            Report.Engine();
            Game.s_event = d;
        }

        public void SetCocos2dMessageBoxDelegate(Cocos2dMessageBoxDelegate d)
        {
            Report.Engine();
            Game.s_messageBox = d;
        }

        public void SetCocos2dEditBoxDelegate(Cocos2dEditBoxDelegate d)
        {
            Report.Engine();
            Game.s_editBox = d;
        }

        public void OnBackKeyPress() => Report.Engine();

        public void OnCocos2dKeyEvent(Cocos2dKeyEvent key) => Report.Engine(key.ToString());

        public void OnCocos2dKeyEvent(Cocos2dKeyEvent key, string text) => Report.Engine(key + " " + text);

        public void OnCocos2dEditboxEvent(object sender, string text, EventHandler<string> receiveHandler)
        {
            Report.Engine(text);
            receiveHandler(sender, text);
        }
    }

    // The game's side, for the start and the tests: the callback it calls, and what it raises through the delegates.
    public static class Game
    {
        internal static Cocos2dEventDelegate s_event;
        internal static Cocos2dMessageBoxDelegate s_messageBox;
        internal static Cocos2dEditBoxDelegate s_editBox;

        public static ICallback Callback { get; internal set; }

        public static void Raise(Cocos2dEvent theEvent) => s_event(theEvent);

        public static void ShowMessageBox(string title, string text) => s_messageBox(title, text);

        public static void OpenEditBox(string placeHolder, string text, int maxLength) =>
            s_editBox(placeHolder, text, maxLength, 0, 0, (sender, received) => Report.Line("engine", "editbox text", received));
    }
}

namespace PhoneDirect3DXamlAppComponent.CppToCsHelper
{
    public interface ICallback
    {
        void pushBuyFullVersion();
        void showMessageBoxTrialEnd(int language);
        void pushFacebook();
        void pushTwitter();
        void pushYouTube();
        void pushRateIt();
        void showRateItPopUp(int language);
        bool isFbSessionOpen();
        void LoginToFacebook();
        void LogoutToFacebook();
        void FacebookShare(int level, int points, int toepfe);
        void BuyInAppDurable(int value);
        void BuyInAppConsumable(int value);
        string getInAppPrice(int id);
        void pushRestore();
        void sendAnalyticsEvent(string category, string action, string label, int value);
        int getScaleFactor();
    }

    public class CppToCsDelegate
    {
        public void SetCallback(ICallback callback)
        {
            Report.Engine(callback.GetType().Name);
            Game.Callback = callback;
        }
    }
}

namespace PhoneDirect3DXamlAppComponent.CsToCppWrapper
{
    public class AppDelegateWrapper
    {
        public void changeDeviceOrientationWrapper(int orientation) => Report.Engine(orientation.ToString());

        public void setTrialModeFeaturesWrapper() => Report.Engine();

        public void setFullVersionFeaturesWrapper() => Report.Engine();

        public void completePurchaseWrapper(int item) => Report.Engine(item.ToString());
    }

    public class gameGUIWrapper { public void endOfTrialVersionWrapper() => Report.Engine(); }

    public class ShopLayerWrapper
    {
        public void afterRestoreInAppsWrapper(bool item10000, bool item20000, bool item30000, bool item40000, bool item50000,
            bool item60000, bool item70000, bool item80000, bool item90000, bool item10100) =>
            Report.Engine(string.Join(" ", item10000, item20000, item30000, item40000, item50000, item60000, item70000, item80000, item90000, item10100));
    }
}
