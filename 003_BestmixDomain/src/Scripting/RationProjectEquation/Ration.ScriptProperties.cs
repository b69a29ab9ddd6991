/*
 * Exposes a project's ration to scripts with type, analysis, composition, total weight and added
 * concentrate cost, reusing the ration-equation AnalysisValues and Composition types. Child
 * objects and the total weight converter are created lazily and cached in private fields. Total
 * weight can be set only for percentual rations: the script value goes to the visual field, then
 * the converted value to TotalWeight.
 */
using System;
using Bestmix.Domain.Scripting.Base.Dtos;
using Norrorel.Framework.Demystification;
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Domain.Scripting.Common.Enums;
using Bestmix.Domain.Scripting.RationEquation;
using Norrorel.Framework.Core;
using Bestmix.Domain.Equations.Converters;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Scripting.RationProjectEquation
{
	[Demystify]
	public sealed partial class Ration : FormulaProjectFormula<ScriptRationProjectRationValue>
	{
        private ITotalWeightScriptConverter _scriptConverter;
        private AnalysisValues _scriptAnalysisValue;
        private Composition _scriptComposition;

        public ITotalWeightScriptConverter Converter => NorrorelLazy.Use(ref _scriptConverter, () => (ITotalWeightScriptConverter)Runtime.GetConverter(typeof(ITotalWeightScriptConverter)));
        public RationType? Type
        {
            get => GetEnum<RationType>(Source.DomainSubTypeName, "Type");
            set => SetEnum<RationType>(
                self => Source.DomainSubTypeName = self,
                value,
                Source.DomainSubTypeName,
                "Type");
        }
        public AnalysisValues Analysis => LazyGetProperty(ref _scriptAnalysisValue, "Analysis", Source.Analysis);
        public Composition Composition => LazyGetProperty(ref _scriptComposition, "Composition", Source.ScriptComposition);
        public Double? TotalWeight
        {
            // Unlike the ration-equation Ration, a null VisualTotalWeight is passed to GetProperty
            // as is, with no sum over the composition.
            get => GetProperty<Double?>(Source.VisualTotalWeight, "TotalWeight");
            set
            {
                if (Source.DomainSubTypeName == BestmixRationSubType.PercentualRation.Name)
                {
                    SetProperty<Double?>(x => Source.VisualTotalWeight = x, value, Source.VisualTotalWeight, "TotalWeight");

                    var a = Converter.ConvertSetObj(Source, "TotalWeight", value.ToNullableDouble(), AppendToOutputLog).ToNullableDouble();

                    SetProperty<Double?>(x => Source.TotalWeight = x, a, Source.TotalWeight, "TotalWeight");
                }
            }

        }
        /// <summary>
        /// Reads the source's AddedCostConcentrate field, not a visual equation field.
        /// </summary>
        public Double? AddedCostConcentrate => GetProperty<Double?>(Source.AddedCostConcentrate, "AddedCostConcentrate");
    }
}
