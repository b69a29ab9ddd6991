/*
 * Builds the chart view models for one formula from its template's nutritional info settings and
 * puts them into this part's Items collection. BuildChartInfo first closes the existing children
 * and then creates new ones: one nutrient comparison chart per nutrient info setting, then one
 * chart per parameter info setting. Nutrient charts get their values from analysis rows supplied
 * by the injected function. Parameter charts get theirs from the edited Entity's parameter values.
 * Because the nutrient charts are added to Items first, they come before the parameter charts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Base.Strategies;
using Norrorel.Framework.Reporting.Charting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Charting;
using Bestmix.Domain.Blobs.FormulaTemplate;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Charting;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Reporting.Reports.Charting;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    /// <summary>
    /// Edit part that supplies no view of its own and exists to hold chart child items for a
    /// formula entity of type TFormula.
    /// </summary>
    public class FormulaChartViewModel<TFormula> : EditViewModelPartBase<TFormula>
        where TFormula : Formula
    {
        /// <summary>
        /// Invoked once per nutrient chart build, so each rebuild uses the analysis rows current at
        /// that moment rather than those at construction.
        /// </summary>
        private readonly Func<AnalysisRowCollection> _currentAnalysisFunc;

        public FormulaChartViewModel(Func<AnalysisRowCollection> currentAnalysisFunc,
            IFormulaTemplate formulaTemplate)
        {
            // When this part closes, its chart children are closed one at a time.
            CloseStrategy = CloseChildrenStrategy.OneByOne;
            _currentAnalysisFunc = currentAnalysisFunc;
            FormulaTemplate = formulaTemplate;
        }

        private IFormulaTemplate FormulaTemplate { get; }

        /// <summary>
        /// No view is resolved for this part itself.
        /// </summary>
        public override object GetView(object context = null)
        {
            return null;
        }

        /// <summary>
        /// Rebuilds every chart; showReference only affects the parameter charts.
        /// </summary>
        public async Task BuildChartInfo(bool showReference)
        {
            // Awaited so the old charts are fully closed before new ones are added; without it a
            // rebuild would stack new charts next to the old ones.
            await CloseAllChildItems();

            CreateNutrientCharts();
            CreateTableParameterCharts(showReference);
        }

        /// <summary>
        /// For each nutrient info setting with a parsable chart type and model, builds one chart
        /// with one series per information property and one point per nutrient entry that has a
        /// matching analysis row.
        /// </summary>
        private void CreateNutrientCharts()
        {
            var chartViewModels = new List<BestmixChartViewModel>();

            // Fetched once and shared by all nutrient settings in this build.
            var currentAnalysis = _currentAnalysisFunc.Invoke();
            foreach (var nutrientInfoSetting in FormulaTemplate.NutritionalInfoSettings.NutrientInfoSettings)
            {
                // Built per setting so each chart uses its own colors; a property without a color
                // setting maps to a null color through the ?. access.
                var nutrientColorDict = new Dictionary<BestmixNutrientConstraintProperty, NorrorelColor>();

                nutrientColorDict.Add(BestmixNutrientConstraintProperty.Target,
                    nutrientInfoSetting.NutrientPropertyColorSettings.GetByDomainKey(
                        BestmixNutrientConstraintProperty.Target.Name)?.Color);
                nutrientColorDict.Add(BestmixNutrientConstraintProperty.Minimum,
                    nutrientInfoSetting.NutrientPropertyColorSettings.GetByDomainKey(
                        BestmixNutrientConstraintProperty.Minimum.Name)?.Color);
                nutrientColorDict.Add(BestmixNutrientConstraintProperty.Maximum,
                    nutrientInfoSetting.NutrientPropertyColorSettings.GetByDomainKey(
                        BestmixNutrientConstraintProperty.Maximum.Name)?.Color);
                nutrientColorDict.Add(BestmixNutrientConstraintProperty.Value,
                    nutrientInfoSetting.NutrientPropertyColorSettings.GetByDomainKey(
                        BestmixNutrientConstraintProperty.Value.Name)?.Color);
                nutrientColorDict.Add(BestmixNutrientConstraintProperty.ProductValue,
                    nutrientInfoSetting.NutrientPropertyColorSettings.GetByDomainKey(
                        BestmixNutrientConstraintProperty.ProductValue.Name)?.Color);
                nutrientColorDict.Add(BestmixNutrientConstraintProperty.LowerLimit,
                    nutrientInfoSetting.NutrientPropertyColorSettings.GetByDomainKey(
                        BestmixNutrientConstraintProperty.LowerLimit.Name)?.Color);
                nutrientColorDict.Add(BestmixNutrientConstraintProperty.UpperLimit,
                    nutrientInfoSetting.NutrientPropertyColorSettings.GetByDomainKey(
                        BestmixNutrientConstraintProperty.UpperLimit.Name)?.Color);


                // Grouping by nutrient lets each nutrient's entries be ordered by DisplaySequence
                // among themselves.
                var nutritionalInfoByNutrientId = nutrientInfoSetting.NutrientInfoValues.GroupBy(ni => ni.NutrientId);

                // A failed parse leaves the enum default in the out variable, so a setting whose
                // model name does not parse still passes if that default compares equal to
                // Undefined; any successfully parsed model passes.
                var isValidChartType =
                    Enum.TryParse(nutrientInfoSetting.NutrientInfoGraphTypeName, out NorrorelChartType norrorelChartType);
                var isValidChartModel =
                    Enum.TryParse(nutrientInfoSetting.NutrientInfoGraphModelName, out NorrorelChartModel norrorelChartModel) ||
                    norrorelChartModel == NorrorelChartModel.Undefined;

                // Settings failing either check produce no chart and no error.
                if (isValidChartType && isValidChartModel)
                {
                    var chartContext = new NorrorelChartContext(norrorelChartType)
                        .WithModel(norrorelChartModel)
                        .WithTitle(BestmixAdvancedNutritionalInformationType.NutrientComparison.DisplayToken);

                    // Series are shared across nutrients, so for example the Minimum series gets
                    // one point per nutrient, each labelled with that nutrient.
                    var seriesByInformationProperty =
                        new Dictionary<BestmixNutrientConstraintProperty, NorrorelChartSerie>();

                    foreach (var nutritionalInfoByNutrientPair in nutritionalInfoByNutrientId)
                    {
                        var nutritionalInfoSettings = nutritionalInfoByNutrientPair
                            .OrderBy(i => i.DisplaySequence).ToList();

                        var nutrientId = nutritionalInfoByNutrientPair.Key;

                        foreach (var nutritionalInfoSetting in nutritionalInfoSettings)
                        {
                            var xLabel =
                                $"{nutritionalInfoSetting.Nutrient.DescriptionOrNoDescription} - {nutritionalInfoSetting.Nutrient.WeightBaseUnit.DescriptionOrNoDescription}";
                            // The series is created before the analysis row is checked, so a
                            // property with no matching rows still yields an empty series and a
                            // legend entry.
                            var serie =
                                seriesByInformationProperty.GetOrAddValueForKey(
                                    nutritionalInfoSetting.InformationProperty,
                                    () =>
                                        new NorrorelChartSerie(nutritionalInfoSetting.InformationProperty
                                            .TranslateToken));

                            // Matched on both nutrient and constraint type; only the first
                            // matching row is used.
                            var analysisRow = currentAnalysis.FirstOrDefault(a =>
                                a.NutrientId == nutrientId &&
                                a.NutrientValueType == nutritionalInfoSetting.ConstraintType);

                            if (analysisRow != null)
                            {
                                // Applied on every matching row, so the decimals of the last
                                // matching row decide the label pattern.
                                serie.WithNumericLabelPatternFromNumberOfDecimals(analysisRow.NumberOfDecimals)
                                    .WithColor(nutrientColorDict.GetValueForKey(
                                        nutritionalInfoSetting.InformationProperty));

                                var pointValue = 0.0;

                                // Chosen by the property's name; a name not listed here leaves the
                                // point at 0, and a null visual value is also plotted as 0, e.g. a
                                // missing VisualMinimum gives a Minimum point of 0.
                                switch (nutritionalInfoSetting.InformationPropertyName)
                                {
                                    case "Target":
                                        pointValue = analysisRow.NutrientConstraint.VisualTarget ?? 0;
                                        break;
                                    case "Minimum":
                                        pointValue = analysisRow.NutrientConstraint.VisualMinimum ?? 0;
                                        break;
                                    case "Maximum":
                                        pointValue = analysisRow.NutrientConstraint.VisualMaximum ?? 0;
                                        break;
                                    case "Value":
                                        pointValue = analysisRow.CalculatedDisplayValueOnType ?? 0;
                                        break;
                                    case "ProductValue":
                                        pointValue = analysisRow.ProductDisplayValue ?? 0;
                                        break;
                                    case "LowerLimit":
                                        pointValue = analysisRow.NutrientConstraint.VisualLowerLimit ?? 0;
                                        break;
                                    case "UpperLimit":
                                        pointValue = analysisRow.NutrientConstraint.VisualUpperLimit ?? 0;
                                        break;
                                }

                                serie.Add(new NorrorelChartPoint(xLabel, pointValue));
                            }
                        }
                    }

                    // Legend colors come from the same dictionary as the series colors, so each
                    // legend entry matches its series.
                    var legend = new NorrorelChartLegend(BestmixDomainType.Nutrient.DisplayToken);
                    
                    foreach (var serieKvp in seriesByInformationProperty)
                    {
                        chartContext.AddSerie(serieKvp.Value);
                        legend.Add(new NorrorelChartLegendItem(serieKvp.Key.TranslateToken, nutrientColorDict.GetValueForKey(serieKvp.Key)));
                    }

                    chartContext.WithLegend(legend)
                        .WithShowSeriesPointLabels(nutrientInfoSetting.ShowValuesOnGraph);
                    
                    // The chart's display title falls back through DescriptionOrNoDescription when
                    // the description or its text is null.
                    chartViewModels.Add(new BestmixChartViewModel(chartContext, NorrorelTranslateToken.FromText((nutrientInfoSetting.Description?.Text).DescriptionOrNoDescription())));
                }
            }

            // Added in one step after all settings are processed.
            Items.AddRange(chartViewModels);
        }

        /// <summary>
        /// Creates at most one chart per parameter info setting; settings that fail a check in
        /// AddBestmixChartViewModel are skipped.
        /// </summary>
        private void CreateTableParameterCharts(bool showReference)
        {
            var chartViewModels = new List<BestmixChartViewModel>();

            foreach (var parameterInfoSetting in FormulaTemplate.NutritionalInfoSettings.ParameterInfoSettings)
            {
                AddBestmixChartViewModel(parameterInfoSetting, chartViewModels, showReference);
            }

            Items.AddRange(chartViewModels);
        }

        /// <summary>
        /// Appends a chart for one parameter setting only if its chart type parses, the formula has
        /// a value for the parameter, and the mapper returns at least one series.
        /// </summary>
        private void AddBestmixChartViewModel(ParameterNutritionalInfoSetting parameterInfoSetting,
            List<BestmixChartViewModel> chartViewModels,
            bool showReference)
        {
            var isValidChartType =
                Enum.TryParse(parameterInfoSetting.ParameterInfoGraphTypeName, out NorrorelChartType norrorelChartType);

            if (!isValidChartType)
            {
                return;
            }

            var isValidScaleType = Enum.TryParse(parameterInfoSetting.ParameterInfoGraphArgumentScaleTypeName,
                out NorrorelScaleType norrorelScaleType);
            // Unlike the chart type, an unparsable scale type does not skip the chart but falls
            // back to Categorical.
            if (!isValidScaleType)
            {
                norrorelScaleType = NorrorelScaleType.Categorical;
            }

            // The temporary ParameterValue is built only to obtain the domain key for the
            // setting's ParameterId.
            var parameterValue =
                Entity.ParameterValues.GetByDomainKey(
                    new ParameterValue(parameterInfoSetting.ParameterId).DomainKey);

            // A parameter with no value in this formula gets no chart.
            if (parameterValue is null)
            {
                return;
            }

            // Passed to the mapper with the color settings and showReference to produce the
            // series.
            var dataLanguageId = MultiLanguageTextExtensions.GetCurrentDataLanguageId.Invoke();
            var seriesList = ChartSeriesMapper.MapToChartSeries(parameterValue,
                parameterInfoSetting.ParameterNutritionalInfoColorSettings, dataLanguageId, showReference);

            // Avoids adding a chart with no series.
            if (!seriesList.Any())
            {
                return;
            }

            // First throws if the table data has no index parameter; the index parameter supplies
            // the axis title and the numeric text pattern.
            var parameter = parameterValue.Parameter.TableData.ParameterIds.ToList().First(x => x.IsIndex).Parameter;

            var legend = new NorrorelChartLegend(BestmixDomainType.Parameter.TranslateToken);

            // Despite its name, this text becomes the X axis title: "description - unit" when a
            // unit exists, otherwise the description or an empty string.
            var yLabel = parameter.Unit != null
                ? $"{parameter.DescriptionOrNoDescription} - {parameter.Unit.DescriptionOrNoDescription}"
                : parameter.DescriptionOrNoDescription ?? "";
            
            // The legend is attached while still empty; items are added to the same object in the
            // loop below.
            var chartContext = new NorrorelChartContext(norrorelChartType)
                .WithTitle(NorrorelTranslateToken.FromText(parameterInfoSetting.Parameter.DisplayToken))
                .WithLegend(legend)
                .WithXAxisTitle(yLabel)
                .WithShowSeriesPointLabels(parameterInfoSetting.ShowValuesOnGraph)
                .WithArgumentScaleType(norrorelScaleType);
            
            // Only numeric index parameters get a text pattern, based on their number of decimals.
            if (parameter.IsNumeric)
            {
                chartContext.WithTextPattern(NorrorelChartTextPatternHelper.GetTextPatternForNumericParameter(parameter.NumberOfDecimals));
            }
            
            // Each DTO yields one series and one legend item with the same color.
            foreach (var chartSerieDto in seriesList)
            {
                AddSerie(chartContext, chartSerieDto);
                legend.Add(new NorrorelChartLegendItem(chartSerieDto.LegendLabel, chartSerieDto.Color));
            }

            chartViewModels.Add(new BestmixChartViewModel(chartContext, NorrorelTranslateToken.FromText((parameterInfoSetting.Description?.Text).DescriptionOrNoDescription())));
        }

        /// <summary>
        /// Converts a series DTO into a chart series with its points, color and numeric label
        /// pattern, and adds it to the context.
        /// </summary>
        private static void AddSerie(NorrorelChartContext ctx, ChartSerieDto chartSerieDto)
        {
            var numberOfDecimals = chartSerieDto.NumberOfDecimals;
            var chartPoints = chartSerieDto.ChartPoints
                .Select(point => new NorrorelChartPoint(point.X, point.Y));
            var serie = new NorrorelChartSerie(chartSerieDto.LineLabel)
                .WithColor(chartSerieDto.Color)
                .WithNumericLabelPatternFromNumberOfDecimals(numberOfDecimals);

            serie.AddRange(chartPoints);
            ctx.AddSerie(serie);
        }
    }
}
