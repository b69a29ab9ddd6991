/*
 * Code-behind for a Norrorel user control; the constructor body is empty and nothing else is
 * declared.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Contracts;

public partial class ContractPricesView : NorrorelUserControl
{
    public ContractPricesView()
    {
    }
}
