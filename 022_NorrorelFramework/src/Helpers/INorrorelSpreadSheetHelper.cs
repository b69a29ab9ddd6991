/*
 * Takes a layout string and a list of sheets, and exports the spreadsheet to a named file.
 */
using System.Collections.Generic;
using Norrorel.Framework.Reporting;

namespace Norrorel.Framework.Helpers
{
  public interface INorrorelSpreadSheetHelper
  {
    void SetLayout(string layout);
    void SetSheets(List<NorrorelSpreadsheetSheet> sheets);
    void Export(string exportFileName);
  }
}
