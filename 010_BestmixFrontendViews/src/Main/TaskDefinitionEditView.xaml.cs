using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for TaskDefinitionEditView.xaml
/// </summary>
public partial class TaskDefinitionEditView : NorrorelUserControl
{
    public TaskDefinitionEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
