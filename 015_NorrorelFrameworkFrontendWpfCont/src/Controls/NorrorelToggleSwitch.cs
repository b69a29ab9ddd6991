/*
 * Subclasses the DevExpress ToggleSwitch without changes, giving it a type in this namespace.
 */
namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelToggleSwitch : DevExpress.Xpf.Editors.ToggleSwitch
{
}
