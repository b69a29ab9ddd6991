using Caliburn.Micro;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    /// <summary>
    /// Caliburn.Micro's name conventions for the DevExpress controls, which it does not know: a named
    /// editor binds its EditValue, a named lookup or grid its ItemsSource, to the view model's
    /// property of that name. Installed once at start-up, before any view is bound.
    /// </summary>
    public static class DxConventions
    {
        public static void Install()
        {
            ConventionManager.AddElementConvention<BaseEdit>(BaseEdit.EditValueProperty, "EditValue", "EditValueChanged");
            ConventionManager.AddElementConvention<LookUpEditBase>(LookUpEditBase.ItemsSourceProperty, "SelectedItem", "SelectedIndexChanged");
            ConventionManager.AddElementConvention<DataControlBase>(DataControlBase.ItemsSourceProperty, "SelectedItem", "SelectedItemChanged");
        }
    }
}
