/*
 * Dialog that shows a given title and description in two text elements.
 */
using System.Windows;

namespace Jaldatia.Launcher.Views;

public partial class ErrorView : Window
{
	public ErrorView(string title, string description)
	{
		InitializeComponent();

		ErrorTitle.Text = title;
		ErrorDescription.Text = description;
	}
}
