/*
 * Code-behind for a XAML user control; all of its content is declared in the markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.EntityProcessing;

/// <summary>
/// Interaction logic for MultipleEntitiesBaseView.xaml
/// </summary>
public partial class MultipleEntitiesBaseView : NorrorelUserControl
{
    public MultipleEntitiesBaseView()
    {
        // Loads and connects the generated markup.
        InitializeComponent();
    }
}
