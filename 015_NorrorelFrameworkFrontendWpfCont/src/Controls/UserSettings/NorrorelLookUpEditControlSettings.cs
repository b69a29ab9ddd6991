namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// The user settings of a lookup: the height the user gave its popup.
    /// </summary>
    public class NorrorelLookUpEditControlSettings
    {
        public double PopupHeight { get; set; } = double.NaN;

        public NorrorelLookUpEditControlSettings()
        {
        }

        public NorrorelLookUpEditControlSettings(NorrorelLookUpEditControl control)
        {
            PopupHeight = control.PopupHeight;
        }

        public void ApplySettings(NorrorelLookUpEditControl control)
        {
            control.PopupHeight = PopupHeight;
        }
    }
}
