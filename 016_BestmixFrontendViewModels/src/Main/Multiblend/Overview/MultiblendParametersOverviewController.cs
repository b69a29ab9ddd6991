/*
 * Loads, edits and bulk-replaces the formula parameter values shown in the multiblend parameters
 * overview grid, with each read or write going through shared-state functions on the view model
 * helper. Row data arrives as JSON from one shared function and is deserialized into the overview
 * model. A single cell edit and a bulk replace both set the parameter's visual and stored value to
 * the same object, send it to the set-parameter shared function and mark the owning formula's
 * parameters as changed. Bulk replacement is delegated to a replace helper, which calls back into
 * the batch setter.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using System.Collections;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Overview
{
    public class MultiblendParametersOverviewController : IMultiblendParametersOverviewController
    {
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        private readonly ParametersReplaceHelper _parametersHelper;
        public NorrorelFilter<FormulaProjectParametersRow> FormulaSiteFilter { get; set; }
        protected HashSet<NorrorelTypedId> ChangedParameterFormulas { get; set; } = new();

        public MultiblendParametersOverviewController(RecipeMultiblendViewModelHelper viewModelHelper)
        {
            _viewModelHelper = viewModelHelper;

            // The replace helper gets the batch setter as a callback, so replaced values follow
            // the same update, dirty-marking and send path as manual edits.
            _parametersHelper = new ParametersReplaceHelper(SetParameterValues);
        }

        public async Task<FormulaProjectOverviewParameters> BuildParametersOverviewRows()
        {
            // The shared state is passed along, so the rows returned reflect the current
            // multiblend data rather than anything stored in this controller.
            FunctionResponse result = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetOverviewParameterRows);

            return await Task.FromResult(result.Result.Json.FromJson<FormulaProjectOverviewParameters>());
        }

        public async Task ReplaceParameterValues(IList rows, NorrorelGridField gridField, NorrorelDataType DataType, NorrorelTranslateToken displayToken, ParameterListValueCollection listValues, string parameterIndex)
        {
            await _parametersHelper.ReplaceParameterValues(rows, gridField, DataType, displayToken, listValues, parameterIndex);
        }

        public async Task OnOverviewParameterEdited(RowCellValue rowcell, string parameterIndex)
        {
            object? changedVisualvalue = rowcell.CellValue;

            // The edited row must be a FormulaProjectParametersRow; any other row type gives null
            // here and fails when its parameter values are read.
            FormulaProjectParametersRow row = (rowcell.CurrentRow as FormulaProjectParametersRow)!;
            ParameterValue parameterValue = row.ParameterValues[parameterIndex];
            NorrorelTypedId formulaTypedId = row.FormulaTypedId;

            await this.SetParameterValue(changedVisualvalue, parameterValue, formulaTypedId, row);
        }

        private async Task SetParameterValues(List<(NorrorelTypedId FormulaTypedId, object VisualValue, ParameterValue ParameterValue, FormulaProjectParametersRow FormulaProjectParametersRow)> listTuple)
        {
            // The visual and stored value are both set to the raw object supplied, with no
            // conversion between them.
            listTuple.ForEach(x => x.ParameterValue.VisualValue = x.VisualValue);
            listTuple.ForEach(x => x.ParameterValue.Value = x.VisualValue);

            // Only the formula id and the parameter value are sent; the grid row and visual value
            // in each tuple are used locally and not passed on.
            List<(int FormulaId, ParameterValue ParameterValue)> values = new();

            foreach ((NorrorelTypedId FormulaTypedId, object VisualValue, ParameterValue ParameterValue, FormulaProjectParametersRow FormulaProjectParametersRow) in listTuple)
            {
                values.Add((FormulaTypedId.Id, ParameterValue));
                // Every formula in the batch is marked dirty before the shared function runs, one
                // call per tuple, so a formula appearing twice is marked twice.
                _viewModelHelper.ChangeManagement.RecipeChanges.MakeDirty(FormulaTypedId.Id, FormulaChanges.Parameters);
            }

            FormulaDataSetParameterValueArg arg = new(values);

            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetParameterValue, arg);
        }

        private async Task SetParameterValue(object value, ParameterValue parameterValue, NorrorelTypedId formulaTypedId, FormulaProjectParametersRow formulaProjectParametersRow)
        {
            parameterValue.VisualValue = value;
            parameterValue.Value = value;
            // A single edit is wrapped in a one-element list so it uses the same argument type as
            // the batch path.
            FormulaDataSetParameterValueArg arg = new(new List<(int FormulaId, ParameterValue ParameterValue)> { (formulaTypedId.Id, parameterValue) });
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetParameterValue, arg);
            // Unlike the batch path, the formula is marked dirty only after the shared function
            // call has completed.
            _viewModelHelper.ChangeManagement.RecipeChanges.MakeDirty(formulaTypedId.Id, FormulaChanges.Parameters);
        }
    }
}
