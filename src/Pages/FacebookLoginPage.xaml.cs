/*
 * Runs Facebook's token sign-in in an embedded browser. The dialog opens on load, and the first
 * navigation that parses as an OAuth callback ends it. A token is kept both in isolated storage,
 * so it lasts across restarts, and in App.AccessToken. App.fbSessionOpen is set either way before
 * the page returns to the previous one.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.IO.IsolatedStorage;

using Microsoft.Phone.Controls;
using Facebook;

namespace PhoneDirect3DXamlAppInterop
{
	public partial class FacebookLoginPage : PhoneApplicationPage
	{
		private FacebookClient m_fb = new FacebookClient();

		public FacebookLoginPage()
		{
			InitializeComponent();
		}

		private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
		{
			webBrowser.Navigate(m_fb.GetLoginUrl(new
			{
				client_id = "YOUR_FACEBOOK_APP_ID",
				redirect_uri = "https://www.facebook.example/connect/login_success.html",
				response_type = "token",
				display = "touch",
				scope = "publish_actions"
			}));
		}

		private void webBrowser_Navigated(object sender, NavigationEventArgs e)
		{
			FacebookOAuthResult oauthResult;
			if (!m_fb.TryParseOAuthCallbackUrl(e.Uri, out oauthResult))
			{
				// Intermediate pages of the dialog are ignored.
				return;
			}

			if (oauthResult.IsSuccess)
			{
				IsolatedStorageSettings.ApplicationSettings["fbAccessToken"] = oauthResult.AccessToken;
				App.AccessToken = oauthResult.AccessToken;
			}
			App.fbSessionOpen = oauthResult.IsSuccess;

			NavigationService.GoBack();
		}
	}
}
