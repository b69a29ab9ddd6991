/*
 * Code-behind for a NorrorelUserControl view whose constructor loads the markup from its XAML
 * file.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common.QueryDefinitionControl
{
    /// <summary>
    /// Interaction logic for FilterClauseSelectionView.xaml
    /// </summary>
    public partial class FilterClauseSelectionView : NorrorelUserControl
    {
        public FilterClauseSelectionView()
        {
            // InitializeComponent is generated from the XAML and builds the element tree; named
            // elements stay null until it returns.
            InitializeComponent();
        }
    }
}
