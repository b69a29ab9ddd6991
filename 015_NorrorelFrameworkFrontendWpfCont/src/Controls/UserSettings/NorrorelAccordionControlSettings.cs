namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// The user settings of an accordion: whether it is expanded.
    /// </summary>
    public class NorrorelAccordionControlSettings
    {
        public bool ExpandedOverride { get; set; }

        public NorrorelAccordionControlSettings()
        {
        }

        public NorrorelAccordionControlSettings(NorrorelAccordionControl control)
        {
            ExpandedOverride = control.ExpandedOverride;
        }

        public void ApplySettings(NorrorelAccordionControl control)
        {
            control.ExpandedOverride = ExpandedOverride;
        }
    }
}
