namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// The user settings of a navigation control: the order of its items and the selected one.
    /// </summary>
    public class NorrorelNavigationControlSettings
    {
        public int[] NavigationItemsOrder { get; set; }
        public int? SelectedIndex { get; set; }

        public NorrorelNavigationControlSettings()
        {
        }

        public NorrorelNavigationControlSettings(NorrorelNavigationControl control)
        {
            NavigationItemsOrder = control.NavigationItemsOrder;
            SelectedIndex = control.SelectedIndex;
        }

        public void ApplySettings(NorrorelNavigationControl control)
        {
            control.NavigationItemsOrder = NavigationItemsOrder;
            control.SelectedIndex = SelectedIndex;
        }
    }
}
