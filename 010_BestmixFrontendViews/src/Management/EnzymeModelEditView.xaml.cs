/*
 * Constructs the enzyme model editing control, whose whole setup is loading its XAML-defined
 * element tree.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Frontend.ViewModels.Management;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for EnzymeModelEditView.xaml
/// </summary>
public partial class EnzymeModelEditView : NorrorelUserControl
{
    public EnzymeModelEditView()
    {
        // Named elements in the markup stay null until this call returns.
        InitializeComponent();
    }
}
