using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Norrorel.Framework.Frontend.Views.CommonDialogs
{
    // --- CommonDialogs ---
    public partial class AskPasswordDialogView : NorrorelUserControl { public AskPasswordDialogView() { InitializeComponent(); } }
    public partial class ChangeCodeDialogView : NorrorelUserControl { public ChangeCodeDialogView() { InitializeComponent(); } }
    public partial class DeleteConfirmationView : NorrorelWindow { public DeleteConfirmationView() { InitializeComponent(); } }
    public partial class ErrorReportDialogView : NorrorelUserControl { public ErrorReportDialogView() { InitializeComponent(); } }
    public partial class ExceptionDialogView : NorrorelUserControl { public ExceptionDialogView() { InitializeComponent(); } }
    public partial class FieldInformationDialogView : NorrorelWindow { public FieldInformationDialogView() { InitializeComponent(); } }
    public partial class FilterEditorDialogView : NorrorelUserControl { public FilterEditorDialogView() { InitializeComponent(); } }
    public partial class FormDialogView : NorrorelUserControl { public FormDialogView() { InitializeComponent(); } }
    public partial class GridDialogView : NorrorelUserControl { public GridDialogView() { InitializeComponent(); } }
    public partial class LocaleEditDialogView : NorrorelUserControl { public LocaleEditDialogView() { InitializeComponent(); } }
    public partial class SearchWhereReferencedDialogView : NorrorelUserControl { public SearchWhereReferencedDialogView() { InitializeComponent(); } }
    public partial class SelectFromListDialogView : NorrorelUserControl { public SelectFromListDialogView() { InitializeComponent(); } }
}
