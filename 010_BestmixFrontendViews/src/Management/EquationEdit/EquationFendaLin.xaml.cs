/*
 * Partial WPF user control in a block-scoped namespace; the constructor adds no logic.
 */
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.EquationEdit
{
    public partial class EquationFendaLin : NorrorelUserControl
    {
        public EquationFendaLin()
        {
        }
    }
}
