/*
 * Constructs the library editing control, whose whole setup is loading its XAML-defined element
 * tree.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Frontend.ViewModels.Management;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for LibraryEditView.xaml
/// </summary>
public partial class LibraryEditView : NorrorelUserControl
{
    public LibraryEditView()
    {
        // Named elements in the markup stay null until this call returns.
        InitializeComponent();
    }
}
