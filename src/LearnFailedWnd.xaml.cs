/*
 * Closes this window from either button; the function button then opens a modal message window
 * over it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Torbetor
{
	public partial class LearnFailedWnd
	{
		public LearnFailedWnd()
		{
			InitializeComponent();
		}

		private void butCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void butFunction_Click(object sender, RoutedEventArgs e)
		{
			Close();
			var msgWnd = new MessageWnd(0, 4);
			try
			{
				// Any error from setting Owner, for instance after the Close above, is only
				// logged, and the dialog then shows unowned.
				msgWnd.Owner = this;
			}
			catch (Exception m)
			{
				Debug.WriteLine(m.Message);				
			}

			msgWnd.ShowDialog();
		}
	}
}
