using System;
using System.Windows;

using Microsoft.Phone.Controls;
using Windows.ApplicationModel.Store;

namespace PhoneDirect3DXamlAppInterop
{
	public partial class App : Application
	{
		// Facebook session, shared by MainPage and the login page
		public static string AccessToken;
		public static bool fbSessionOpen;
		public static string FacebookUserId;
		public static string FacebookUserName;

		// Trial or full version, from the Store's licence at launch
		public bool IsTrial { get; private set; }

		// The frame that hosts the app's pages
		public PhoneApplicationFrame RootFrame { get; private set; }

		public App()
		{
			InitializeComponent();

			IsTrial = CurrentApp.LicenseInformation.IsTrial;

			RootFrame = new PhoneApplicationFrame();
			RootVisual = RootFrame;
		}
	}
}
