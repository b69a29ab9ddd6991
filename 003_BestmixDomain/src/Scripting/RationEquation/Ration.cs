/*
 * Wraps a domain ration as the ration-equation script object, exposing totals, feeding sheet
 * limits, prices and inclusion rates. Most properties read or write the source through
 * GetProperty/SetProperty under their script name, and child objects are built lazily and cached
 * in private fields. Registration adds this type and, only on a successful add, registers the base
 * formula, the child classes and two enums. The total weight converter is fetched from the runtime
 * on first use.
 */
using System;

using Bestmix.Domain.Scripting.Common.Dtos;
using Bestmix.Domain.Scripting.Base.Objects;
using Bestmix.Domain.Scripting.Common.Enums;
using Bestmix.Domain.Scripting.Common.Blobs;
using Norrorel.Framework.Scripting.Helpers;
using System.Linq;
using System.ComponentModel;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Demystification;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.RationEquation
{
	[Demystify]
	public sealed class Ration : Base.Objects.Formula
    {
        /// <summary>
        /// Cached converter, null until Converter is first read; the fields below cache child
        /// script objects the same way.
        /// </summary>
        private ITotalWeightScriptConverter _scriptConverter;
        private AnalysisValues _scriptAnalysisValue;
        private Composition _scriptComposition;
        private FeedingSheetComposition _scriptFeedingSheetComposition;
        private FeedingSheetNutrients _scriptFeedingSheetNutrients;
        private NutrientConstraintsForSameType _scriptConstraintsInConcentrate;

        /// <summary>
        /// Fills _scriptConverter from the runtime's converter for ITotalWeightScriptConverter; in
        /// this class only the TotalWeight setter uses it.
        /// </summary>
        public ITotalWeightScriptConverter Converter => NorrorelLazy.Use(ref _scriptConverter, () => (ITotalWeightScriptConverter)Runtime.GetConverter(typeof(ITotalWeightScriptConverter)));

        /// <summary>
        /// Hides the base Source; the cast throws InvalidCastException when the wrapped object is
        /// not a domain ration.
        /// </summary>
        private new DomainObjects.Formulas.Ration Source => (DomainObjects.Formulas.Ration)SourceObject;

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
        {
            // The nested registrations run only when AddScriptObjectType returns true, so base,
            // child classes and enums are not re-added on later calls.
            if (runtime.AddScriptObjectType(GetType(), null))
            {
                base.RegisterScriptObject(runtime);

                AnalysisValues.RegisterScriptObjectClass(runtime);
                Composition.RegisterScriptObjectClass(runtime);
                FeedingSheetComposition.RegisterScriptObjectClass(runtime);
                FeedingSheetNutrients.RegisterScriptObjectClass(runtime);

                // These enums back Type and the two feeding sheet constraint-type properties.
                runtime.AddScriptEnum(typeof(Common.Enums.RationType));
                runtime.AddScriptEnum(typeof(Common.Enums.FeedingSheetMaterialConstraint));
            }
        }

        /// <summary>
        /// Analysis and the two composition lists go through LazyGetProperty with their backing
        /// fields, which hold the created script objects.
        /// </summary>
        public AnalysisValues Analysis => LazyGetProperty(ref _scriptAnalysisValue, "Analysis", Source.Analysis);
        public Composition Composition => LazyGetProperty(ref _scriptComposition, "Composition", Source.ScriptComposition);
        public FeedingSheetComposition FeedingSheetComposition => LazyGetProperty(ref _scriptFeedingSheetComposition, "FeedingSheetComposition", Source.ScriptFeedingSheetComposition);
        public Double? TotalWeight
        {
            // With no stored visual total the getter bypasses GetProperty and sums each
            // composition line's VisualAmountAbsolute; lines of 40 and 60 give 100, and an empty
            // composition gives 0.
            get => Source.VisualTotalWeight == null ? Source.Composition.Sum(x => x.VisualAmountAbsolute) : GetProperty<Double?>(Source.VisualTotalWeight, "TotalWeight");
            set
            {
                // Compares against the same subtype name that Type reads and writes; for any other
                // subtype the assignment is silently ignored.
                if (Source.DomainSubTypeName == BestmixRationSubType.PercentualRation.Name)
                {
                    // The script value goes to VisualTotalWeight first; the converter's result,
                    // not the script value, is then stored in TotalWeight.
                    SetProperty<Double?>(x => Source.VisualTotalWeight = x, value, Source.VisualTotalWeight, "TotalWeight");

                    // The converter gets the source, the property name, the value and
                    // AppendToOutputLog for its messages.
                    var a = Converter.ConvertSetObj(Source, "TotalWeight", value.ToNullableDouble(), AppendToOutputLog).ToNullableDouble();

                    SetProperty<Double?>(x => Source.TotalWeight = x, a, Source.TotalWeight, "TotalWeight");
                }
            }

        }
        public Double? AddedCostConcentrate => GetProperty<Double?>(Source.VisualAddedCostConcentrateEq, "AddedCostConcentrate");
        public Common.Enums.RationType? Type
        {
            // Type is kept as a subtype name string; GetEnum maps it to RationType and SetEnum
            // writes the name back.
            get => GetEnum<Common.Enums.RationType>(Source.DomainSubTypeName, "Type");
            set => SetEnum<Common.Enums.RationType>(
                self => Source.DomainSubTypeName = self,
                value,
                Source.DomainSubTypeName,
                "Type");
        }
        public Int32 Template => GetProperty<Int32>(Source.TemplateId, "Template");
        /// <summary>
        /// Feeding sheet parameter code and range settings are read-only here, taken from the
        /// source's visual fields.
        /// </summary>
        public String FeedingSheetParameterCode => GetProperty<String>(Source.FeedingSheetParameterCode, "FeedingSheetParameterCode");
        public Double? FeedingSheetFrom => GetProperty<Double?>(Source.VisualFeedingSheetFrom, "FeedingSheetFrom");
        public Double? FeedingSheetTill => GetProperty<Double?>(Source.VisualFeedingSheetTill, "FeedingSheetTill");
        public Double? FeedingSheetStep => GetProperty<Double?>(Source.VisualFeedingSheetStep, "FeedingSheetStep");
        public Double? FeedingSheetValue => GetProperty<Double?>(Source.VisualFeedingSheetValue, "FeedingSheetValue");
        public FeedingSheetNutrients FeedingSheetNutrients => LazyGetProperty(ref _scriptFeedingSheetNutrients, "FeedingSheetNutrients", Source.FeedingSheetNutrients);
        /// <summary>
        /// Balanced and non-balanced totals each offer a read-only amount plus settable minimum,
        /// maximum and constraint type, with SetProperty given the setter, the new value and the
        /// current source value.
        /// </summary>
        public Double? FeedingSheetTotalBalancedAmount => GetProperty<Double?>(Source.TotalBalancedVisualAmount, "FeedingSheetTotalBalancedAmount");
        public Double? FeedingSheetTotalBalancedMinimum
        {
            get => GetProperty<Double?>(Source.TotalBalancedVisualMinimum, "FeedingSheetTotalBalancedMinimum");
            set => SetProperty<Double?>(x => Source.TotalBalancedVisualMinimum = x, value, Source.TotalBalancedVisualMinimum, "FeedingSheetTotalBalancedMinimum");
        }
        public Double? FeedingSheetTotalBalancedMaximum
        {
            get => GetProperty<Double?>(Source.TotalBalancedVisualMaximum, "FeedingSheetTotalBalancedMaximum");
            set => SetProperty<Double?>(x => Source.TotalBalancedVisualMaximum = x, value, Source.TotalBalancedVisualMaximum, "FeedingSheetTotalBalancedMaximum");
        }
        /// <summary>
        /// Constraint types are stored as name strings and mapped through
        /// FeedingSheetMaterialConstraint.
        /// </summary>
        public FeedingSheetMaterialConstraint? FeedingSheetTotalBalancedConstraintType
        {
            get => GetEnum<FeedingSheetMaterialConstraint>(Source.TotalBalancedConstraintTypeName, "FeedingSheetTotalBalancedConstraintType");
            set => SetEnum<FeedingSheetMaterialConstraint>(
                self => Source.TotalBalancedConstraintTypeName = self,
                value,
                Source.TotalBalancedConstraintTypeName,
                "FeedingSheetTotalBalancedConstraintType");
        }
        public Double? FeedingSheetTotalNonBalancedAmount => GetProperty<Double?>(Source.TotalNonBalancedVisualAmount, "FeedingSheetTotalNonBalancedAmount");
        public Double? FeedingSheetTotalNonBalancedMinimum
        {
            get => GetProperty<Double?>(Source.TotalNonBalancedVisualMinimum, "FeedingSheetTotalNonBalancedMinimum");
            set => SetProperty<Double?>(x => Source.TotalNonBalancedVisualMinimum = x, value, Source.TotalNonBalancedVisualMinimum, "FeedingSheetTotalNonBalancedMinimum");
        }
        public Double? FeedingSheetTotalNonBalancedMaximum
        {
            get => GetProperty<Double?>(Source.TotalNonBalancedVisualMaximum, "FeedingSheetTotalNonBalancedMaximum");
            set => SetProperty<Double?>(x => Source.TotalNonBalancedVisualMaximum = x, value, Source.TotalNonBalancedVisualMaximum, "FeedingSheetTotalNonBalancedMaximum");
        }
        public FeedingSheetMaterialConstraint? FeedingSheetTotalNonBalancedConstraintType
        {
            get => GetEnum<FeedingSheetMaterialConstraint>(Source.TotalNonBalancedConstraintTypeName, "FeedingSheetTotalNonBalancedConstraintType");
            set => SetEnum<FeedingSheetMaterialConstraint>(
                self => Source.TotalNonBalancedConstraintTypeName = self,
                value,
                Source.TotalNonBalancedConstraintTypeName,
                "FeedingSheetTotalNonBalancedConstraintType");
        }
        /// <summary>
        /// Both milk-at amounts read and write the source's robot feeding visual minimum and
        /// maximum.
        /// </summary>
        public Double? FeedingSheetMilkAtMinimumAmount
        {
            get => GetProperty<Double?>(Source.RobotFeedingVisualMinimum, "FeedingSheetMilkAtMinimumAmount");
            set => SetProperty<Double?>(x => Source.RobotFeedingVisualMinimum = x, value, Source.RobotFeedingVisualMinimum, "FeedingSheetMilkAtMinimumAmount");
        }
        public Double? FeedingSheetMilkAtMaximumAmount
        {
            get => GetProperty<Double?>(Source.RobotFeedingVisualMaximum, "FeedingSheetMilkAtMaximumAmount");
            set => SetProperty<Double?>(x => Source.RobotFeedingVisualMaximum = x, value, Source.RobotFeedingVisualMaximum, "FeedingSheetMilkAtMaximumAmount");
        }
        /// <summary>
        /// Robot feeding totals map onto the source's visual total minimum and maximum in the same
        /// way.
        /// </summary>
        public Double? FeedingSheetRobotFeedingTotalMinimum
        {
            get => GetProperty<Double?>(Source.RobotFeedingVisualTotalMinimum, "FeedingSheetRobotFeedingTotalMinimum");
            set => SetProperty<Double?>(x => Source.RobotFeedingVisualTotalMinimum = x, value, Source.RobotFeedingVisualTotalMinimum, "FeedingSheetRobotFeedingTotalMinimum");
        }
        public Double? FeedingSheetRobotFeedingTotalMaximum
        {
            get => GetProperty<Double?>(Source.RobotFeedingVisualTotalMaximum, "FeedingSheetRobotFeedingTotalMaximum");
            set => SetProperty<Double?>(x => Source.RobotFeedingVisualTotalMaximum = x, value, Source.RobotFeedingVisualTotalMaximum, "FeedingSheetRobotFeedingTotalMaximum");
        }
        public NutrientConstraintsForSameType AnalysisConstraintsInConcentrate => LazyGetProperty(ref _scriptConstraintsInConcentrate, "AnalysisConstraintsInConcentrate", Source.AnalysisConstraintsInConcentrateEquation);
        /// <summary>
        /// Prices are read-only, taken from the source's equation price fields.
        /// </summary>
        public Double? BasisPriceOnProduct => GetProperty<Double?>(Source.BasisPriceOnProductEquation, "BasisPriceOnProduct");
        public Double? BasisPrice => GetProperty<Double?>(Source.BasisPriceEquation, "BasisPrice");
        public Double? BasisPricePerRefNutr => GetProperty<Double?>(Source.BasisPricePerReferenceNutrientEquation, "BasisPricePerRefNutr");
        public Double? ConcentratePrice => GetProperty<Double?>(Source.ConcentratePriceEquation, "ConcentratePrice");
        public Double? ConcentratePriceOnProduct => GetProperty<Double?>(Source.ConcentratePriceOnProductEquation, "ConcentratePriceOnProduct");
        public Double? ConcentratePricePerRefNutr => GetProperty<Double?>(Source.ConcentratePricePerReferenceNutrientEquation, "ConcentratePricePerRefNutr");
        /// <summary>
        /// Inclusion rates are read-only, taken from the source's visual fields.
        /// </summary>
        public Double? InclusionRate => GetProperty<Double?>(Source.VisualInclusionRate, "InclusionRate");
        public Double? InclusionRateDM => GetProperty<Double?>(Source.VisualInclusionRateDM, "InclusionRateDM");
    }
}
