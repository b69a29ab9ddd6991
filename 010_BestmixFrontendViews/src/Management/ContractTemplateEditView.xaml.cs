/*
 * Constructs the contract template editing control, whose whole setup is building the element tree
 * from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for ContractTemplateEditView.xaml
/// </summary>
public partial class ContractTemplateEditView : NorrorelUserControl
{
    public ContractTemplateEditView()
    {
        // Code that touches named elements belongs after this call.
        InitializeComponent();
    }
}
