/*
 * Code-behind for a Norrorel user control; its only member is a constructor with an empty body.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Contracts;

public partial class ContractConstraintsView : NorrorelUserControl
{
    public ContractConstraintsView()
    {
    }
}
