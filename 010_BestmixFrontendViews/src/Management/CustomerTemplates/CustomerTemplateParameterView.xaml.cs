/*
 * Partial user control class; its constructor leaves initialization entirely to the base class.
 */
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.CustomerTemplates;

public partial class CustomerTemplateParameterView : NorrorelUserControl
{
    public CustomerTemplateParameterView()
    {
    }
}
