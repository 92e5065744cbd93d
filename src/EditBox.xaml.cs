/*
 * Collects one line of text for the game in a box laid over the drawing surface, prefilled and
 * capped at maxLength characters, and focused as soon as it is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PhoneDirect3DXamlAppInterop
{
	public partial class EditBox : UserControl
	{
		private MainPage m_mainPage;

		public EditBox(MainPage mainPage, string strPlaceHolder, string strText, int maxLength, int inputMode, int inputFlag)
		{
			InitializeComponent();

			m_mainPage = mainPage;
			PlaceHolderTextBlock.Text = strPlaceHolder;
			InputTextBox.Text = strText;
			InputTextBox.MaxLength = maxLength;
		}

		private void EditBox_Loaded(object sender, RoutedEventArgs e)
		{
			// The focus is taken here, not in the constructor, because a control cannot take the
			// focus before it is on the page.
			InputTextBox.Focus();
		}

		// Enter confirms: the text goes to the game and the box leaves the page
		private void InputTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				m_mainPage.OnSelectText(this, InputTextBox.Text);
				m_mainPage.DrawingSurfaceBackground.Children.Remove(this);
				e.Handled = true;
			}
		}
	}
}
