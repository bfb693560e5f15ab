/*
 * Code-behind for a WPF settings window bound to a settings_vm. Saving persists the values and
 * closes the window only when the safety factor is at least 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CP_Load
{
	/// <summary>
	/// Interaction logic for settings.xaml
	/// </summary>
	public partial class settings : Window, IDisposable
	{
		settings_vm vm;


		public settings(settings_vm _vm)
		{
			this.InitializeComponent();
			vm = _vm;
			this.DataContext = vm;
		}

		// Implement IDisposable
		public void Dispose()
		{
			// Disposing only closes the window.
			this.Close();
		}

		private void CmdSave_Click(object sender, RoutedEventArgs e)
		{
			if (vm.SafetyFactor >= 1)
			{
				vm.Save();
				this.Close();
			}
			else
				vm.Message = "Safety Factor cannot be less than 1";
		}
	}
}
