/*
 * Connects the native game to the XAML page. The page and the Direct3D interop are handed in after
 * construction through the two setters. Each interface method then passes its arguments to
 * MainPage and returns the page's result unchanged. SetMainPage must run before the game makes any
 * call: every forwarding method reads m_mainPage and throws NullReferenceException while it is
 * null.
 */
using System;

using PhoneDirect3DXamlAppComponent.CppToCsHelper;
using PhoneDirect3DXamlAppInterop;

namespace PhoneDirect3DXamlAppComponent
{
	// The game's calls into C#: each one goes to the MainPage method of the same name
	public class CppToCsCallback : ICallback
	{
		/// <summary>
		/// Null until SetMainPage runs.
		/// </summary>
		private MainPage m_mainPage;
		private Direct3DInterop m_d3dInterop;

		public void SetMainPage(MainPage mainPage)
		{
			m_mainPage = mainPage;
		}

		public void SetDirect3DInterop(Direct3DInterop d3dInterop)
		{
			m_d3dInterop = d3dInterop;
		}

		public void pushBuyFullVersion()
		{
			m_mainPage.pushBuyFullVersion();
		}

		public void showMessageBoxTrialEnd(int language)
		{
			m_mainPage.showMessageBoxTrialEnd(language);
		}

		public void pushFacebook()
		{
			m_mainPage.pushFacebook();
		}

		public void pushTwitter()
		{
			m_mainPage.pushTwitter();
		}

		public void pushYouTube()
		{
			m_mainPage.pushYouTube();
		}

		public void pushRateIt()
		{
			m_mainPage.pushRateIt();
		}

		public void showRateItPopUp(int language)
		{
			m_mainPage.showRateItPopUp(language);
		}

		public bool isFbSessionOpen()
		{
			return m_mainPage.isFbSessionOpen();
		}

		public void LoginToFacebook()
		{
			m_mainPage.LoginToFacebook();
		}

		public void LogoutToFacebook()
		{
			m_mainPage.LogoutToFacebook();
		}

		public void FacebookShare(int level, int points, int toepfe)
		{
			m_mainPage.FacebookShare(level, points, toepfe);
		}

		public void BuyInAppDurable(int value)
		{
			m_mainPage.BuyInAppDurable(value);
		}

		public void BuyInAppConsumable(int value)
		{
			m_mainPage.BuyInAppConsumable(value);
		}

		public string getInAppPrice(int id)
		{
			return m_mainPage.getInAppPrice(id);
		}

		public void pushRestore()
		{
			m_mainPage.pushRestore();
		}

		public void sendAnalyticsEvent(string category, string action, string label, int value)
		{
			m_mainPage.sendAnalyticsEvent(category, action, label, value);
		}

		public int getScaleFactor()
		{
			return m_mainPage.getScaleFactor();
		}
	}
}
