/*
 * Declares the parameters overview controller contract: it builds the overview parameters and
 * applies a single cell edit or a bulk value replacement, each identified by a parameter index
 * string.
 */
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Dtos.Projects;
using System.Threading.Tasks;
using System.Collections;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Overview;

public interface IMultiblendParametersOverviewController
{
    Task<FormulaProjectOverviewParameters> BuildParametersOverviewRows();

    Task OnOverviewParameterEdited(RowCellValue rowcell, string parameterIndex);
       
    /// <summary>
    /// rows is a non-generic IList, so element types are not checked at compile time; the field,
    /// data type, display token and list values describe the replacement.
    /// </summary>
    Task ReplaceParameterValues(IList rows, NorrorelGridField gridField, NorrorelDataType DataType, NorrorelTranslateToken displayToken, ParameterListValueCollection listValues, string parameterIndex);
}
