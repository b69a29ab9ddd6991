using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Norrorel.Framework.Frontend.Views.CommonDialogs
{
    // --- CommonDialogs ---
    public partial class AskPasswordDialogView : NorrorelUserControl { public AskPasswordDialogView() { } }
    public partial class ChangeCodeDialogView : NorrorelUserControl { public ChangeCodeDialogView() { } }
    public partial class DeleteConfirmationView : NorrorelWindow { public DeleteConfirmationView() { } }
    public partial class ErrorReportDialogView : NorrorelUserControl { public ErrorReportDialogView() { } }
    public partial class ExceptionDialogView : NorrorelUserControl { public ExceptionDialogView() { } }
    public partial class FieldInformationDialogView : NorrorelWindow { public FieldInformationDialogView() { } }
    public partial class FilterEditorDialogView : NorrorelUserControl { public FilterEditorDialogView() { } }
    public partial class FormDialogView : NorrorelUserControl { public FormDialogView() { } }
    public partial class GridDialogView : NorrorelUserControl { public GridDialogView() { } }
    public partial class LocaleEditDialogView : NorrorelUserControl { public LocaleEditDialogView() { } }
    public partial class SearchWhereReferencedDialogView : NorrorelUserControl { public SearchWhereReferencedDialogView() { } }
    public partial class SelectFromListDialogView : NorrorelUserControl { public SelectFromListDialogView() { } }
}
