/*
 * Constructs the communication route editing control by loading its XAML markup, and does nothing
 * else.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Frontend.ViewModels.Management;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for CommunicationRouteEditView.xaml
/// </summary>
public partial class CommunicationRouteEditView : NorrorelUserControl
{
    public CommunicationRouteEditView()
    {
        // Named elements in the markup stay null until this call returns.
        InitializeComponent();
    }
}
