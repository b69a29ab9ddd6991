using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Charting;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Charting;

namespace Bestmix.Frontend.ViewModels.Builders;

/// <summary>
/// Form fields for the per-parameter chart colours of a table parameter graph.
/// </summary>
public static class ChartColorSettingsFormContextExtensions
{
    /// <summary>
    /// Adds, for every parameter of the table that can be drawn on a graph, a title with the parameter and
    /// colour edits for its value, reference and difference series. The fields bind to the entity's
    /// ColorSettings by index, so <paramref name="colorSettings"/> must be that list.
    /// </summary>
    /// <param name="showValueOnGraphPerParameter">Also adds the per-parameter "show values on graph" check
    /// boxes (for forms that have no single setting for the whole graph).</param>
    public static void AddChartColorSettings<T>(this NorrorelFormContext<T> ctx,
        List<ParameterChartColorSetting> colorSettings,
        ParameterTableData tableData,
        bool showValueOnGraphPerParameter) where T : IHasColorSettings
    {
        if (colorSettings == null || tableData == null)
            return;

        foreach (var parameter in tableData.ParametersThatArePrintableOnAGraph)
        {
            var index = colorSettings.FindIndex(c => c.ParameterId == parameter.Id);
            if (index < 0)
                continue;

            ctx.AddFieldTitle(NorrorelTranslateToken.FromText(parameter.DisplayValue));
            ctx.AddFieldColorEdit(NorrorelTranslateToken.Field_Value, x => x.ColorSettings[index].ValueColor, DisplayWidth.Standard300);
            ctx.AddFieldColorEdit(BestmixToken.Field_Reference, x => x.ColorSettings[index].ReferenceColor, DisplayWidth.Standard300);
            ctx.AddFieldColorEdit(BestmixToken.Field_Difference, x => x.ColorSettings[index].DifferenceColor, DisplayWidth.Standard300);

            if (!showValueOnGraphPerParameter)
                continue;

            ctx.AddFieldCheckBox(BestmixToken.UiLabel_ShowGraphValues, x => x.ColorSettings[index].ShowValueOnGraph);
        }
    }
}
