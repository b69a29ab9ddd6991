/*
 * Constructs the cross-reference table editing control from its XAML markup, using a block-scoped
 * namespace unlike its neighbours.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Frontend.ViewModels.Management;

namespace Bestmix.Frontend.Views.Management
{
    /// <summary>
    /// Interaction logic for CrossReferenceTableEditView.xaml
    /// </summary>
    public partial class CrossReferenceTableEditView : NorrorelUserControl
    {
        public CrossReferenceTableEditView()
        {
            // Builds the child elements described in the markup; before this, named fields are
            // null.
            InitializeComponent();
        }
    }
}
