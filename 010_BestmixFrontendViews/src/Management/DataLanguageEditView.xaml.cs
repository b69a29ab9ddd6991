/*
 * Constructs the data language editing control, whose whole setup is loading its XAML-defined
 * element tree.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Frontend.ViewModels.Management;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for DataLanguageEditView.xaml
/// </summary>
public partial class DataLanguageEditView : NorrorelUserControl
{
    public DataLanguageEditView()
    {
        // Named elements in the markup stay null until this call returns.
        InitializeComponent();
    }
}
