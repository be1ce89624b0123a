using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace GrapeCity.Installers.EvteVexWebInstaller.Controls
{
	public partial class LicenseViewer : Window, IComponentConnector
	{
		#region Constructors

		public LicenseViewer()
		{
			InitializeComponent();
		}

		public LicenseViewer(string title, List<string> keys)
		{
			InitializeComponent();

			// Add a column for the button
			ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());

			// Add the OK button
			Button btnOk = new Button { HorizontalAlignment = HorizontalAlignment.Center };
			// Add Click
			btnOk.Click += OKButton_Click;
			btnOk.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
			btnOk.Margin = new Thickness(0, 10, 0, 0);
			// Add to the button grid
			Grid.SetColumn(btnOk, 0);
			// Add to the parent grid
			ButtonGrid.Children.Add(btnOk);

			// Add buttons here...
			for (int i = 0; i < keys.Count; i++)
			{
				Border brd = new Border { Style = (Style)Application.Current.Resources["LicenseBorderStyle"] };

				Button lcleButton = new Button();

				LicnKyGrd.RowDefinitions.Add(new RowDefinition());

				lcleButton.Content = keys[i];
				lcleButton.Style = (Style)Application.Current.Resources["LicenseKeyButtonStyle"];

				lcleButton.Click += lcnseButton_click;

				brd.Child = lcleButton;

				Grid.SetRow(brd, i);
				// Add to the parent grid
				LicnKyGrd.Children.Add(brd);
			}
		}

		#endregion Constructors

		/// <summary>
		/// Called when the License buttons are clicked. We simply save the license
		/// key to a global and then close this window.
		/// </summary>
		private void lcnseButton_click(object sender, RoutedEventArgs e)
		{
			Global.LcnsKey2InstlUninstl = ((Button)sender).Content.ToString();
			DialogResult = true;
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			//We're done!
			try
			{
				DialogResult = true;
			}
			catch (Exception)
			{
				Global.ShutdownApp(false);
			}
		}
	}
}
