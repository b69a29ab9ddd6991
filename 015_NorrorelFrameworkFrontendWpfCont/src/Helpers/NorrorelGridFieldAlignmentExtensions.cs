/*
 * Maps the grid field alignment onto the DevExpress editor-settings alignment, matching each of
 * the four named members to the member of the same name.
 */
using DevExpress.Xpf.Editors.Settings;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    /// <summary>
    /// Any value other than the four named ones, such as an undefined number cast to the enum,
    /// falls through the discard arm to Default.
    /// </summary>
    public static class NorrorelGridFieldAlignmentExtensions
    {
        /// <summary>
        /// The grid field's alignment as the editor settings' content alignment.
        /// </summary>
        public static EditSettingsHorizontalAlignment ConvertToEditSettings(this NorrorelGridFieldAlignment alignment) => alignment switch
        {
            NorrorelGridFieldAlignment.Left => EditSettingsHorizontalAlignment.Left,
            NorrorelGridFieldAlignment.Center => EditSettingsHorizontalAlignment.Center,
            NorrorelGridFieldAlignment.Right => EditSettingsHorizontalAlignment.Right,
            NorrorelGridFieldAlignment.Stretch => EditSettingsHorizontalAlignment.Stretch,
            _ => EditSettingsHorizontalAlignment.Default
        };
    }
}
