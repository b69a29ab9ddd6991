/*
 * Partial user control class; its constructor leaves all setup to the base type.
 */
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Common;

public partial class PackagingPropertySelectionView : NorrorelUserControl
{
    public PackagingPropertySelectionView()
    {
    }
}
