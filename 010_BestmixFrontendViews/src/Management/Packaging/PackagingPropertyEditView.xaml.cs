using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Packaging;

/// <summary>
/// Interaction logic for PackagingPropertyEditView.xaml
/// </summary>
public partial class PackagingPropertyEditView : NorrorelUserControl
{
    public PackagingPropertyEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
