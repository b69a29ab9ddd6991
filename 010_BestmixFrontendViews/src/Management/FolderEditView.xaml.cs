/*
 * Constructs a folder editing control by loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bestmix.Frontend.Views.Management;

public partial class FolderEditView : Norrorel.Framework.Frontend.WpfControls.Controls.NorrorelUserControl
{
    public FolderEditView() => InitializeComponent();
}
