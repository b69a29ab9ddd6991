/*
 * Exports a spreadsheet report by running SetLayout, SetSheets and Export, in that order, on the
 * UI thread through the invoker. A null inner helper turns the export into a no-op, but the
 * invoker itself must be non-null.
 */
using System.Collections.Generic;
using Norrorel.Framework.Reporting;

namespace Norrorel.Framework.Helpers
{
    public class SpreadSheetHelper
    {
        private INorrorelSpreadSheetHelper _innerHelper;
        private IUiThreadInvoker _UiThreadInvoker;

        public SpreadSheetHelper(INorrorelSpreadSheetHelper norrorelSpreadSheetHelper, IUiThreadInvoker uiThreadInvoker)
        {
            _innerHelper = norrorelSpreadSheetHelper;
            _UiThreadInvoker = uiThreadInvoker;
        }

        public void ExportSpreadSheetReport(string layout, List<NorrorelSpreadsheetSheet> sheets, string exportFileName)
        {
            _UiThreadInvoker.Invoke(() =>
            {
                _innerHelper?.SetLayout(layout);
                _innerHelper?.SetSheets(sheets);
                _innerHelper?.Export(exportFileName);
            });
        }
    }
}
