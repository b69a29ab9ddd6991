using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Customers;

/// <summary>
/// Interaction logic for CustomerModelAnimalGroupCollectionView.xaml
/// </summary>
public partial class CustomerModelAnimalGroupCollectionView : NorrorelUserControl
{
    public CustomerModelAnimalGroupCollectionView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
