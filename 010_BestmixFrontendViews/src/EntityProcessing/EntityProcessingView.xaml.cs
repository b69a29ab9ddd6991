/*
 * Code-behind for a user control defined in XAML; the class itself holds no state or logic.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.EntityProcessing;

/// <summary>
/// Interaction logic for EntityProcessingView.xaml
/// </summary>
public partial class EntityProcessingView : NorrorelUserControl
{
    public EntityProcessingView()
    {
        // Builds the element tree from the markup.
        InitializeComponent();
    }
}
