namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// The user settings of a group box: whether it is collapsed.
    /// </summary>
    public class NorrorelGroupBoxSettings
    {
        public bool IsCollapsed { get; set; }

        public NorrorelGroupBoxSettings()
        {
        }

        public NorrorelGroupBoxSettings(NorrorelGroupBox groupBox)
        {
            IsCollapsed = groupBox.IsCollapsed;
        }

        public void ApplySettings(NorrorelGroupBox groupBox)
        {
            groupBox.IsCollapsed = IsCollapsed;
        }
    }
}
