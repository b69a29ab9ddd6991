/*
 * Code-behind for a Norrorel user control, declaring only a constructor whose body is empty.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Contracts;

public partial class ContractEditView : NorrorelUserControl
{
    public ContractEditView()
    {
    }
}
