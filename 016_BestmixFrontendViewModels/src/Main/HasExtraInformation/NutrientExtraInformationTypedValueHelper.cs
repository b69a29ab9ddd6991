/*
 * Builds display entries for a recipe's extra nutrient information and later fills in what they
 * show. GetTypedValues filters the source records by constraint type and passes each one through
 * CreateTypedValue into two lists: the editable list leaves out records marked Additional, while
 * the read-only list keeps them. Each list gets its own new objects, so a record appearing in both
 * is two separate instances. CreateTypedValue also writes the unit system id back onto the source
 * record. UpdateValues runs later over entries made this way, setting each entry's shown value
 * from the current nutrient constraints and analysis.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Main.HasExtraInformation
{
    public static class NutrientExtraInformationTypedValueHelper
    {
        /// <summary>
        /// Both lists are built eagerly with ToList. A record whose property name CreateTypedValue
        /// does not handle therefore throws here rather than on later enumeration. Non-additional
        /// records go through CreateTypedValue twice, once for each list.
        /// </summary>
        public static (List<NutrientExtraInformationTypedValue> editableValues, List<NutrientExtraInformationTypedValue> readOnlyValues) GetTypedValues(
            List<ExtraNutrientInformationValue> extraNutrientInformationValues,
            bool entityHasValidReferenceNutrient,
            bool liquidRecipe,
            int? unitSystemId)
        {
            // With no records, two new empty lists are returned, so callers never receive null
            // lists.
            if (!extraNutrientInformationValues.Any())
            {
                return (new List<NutrientExtraInformationTypedValue>(), new List<NutrientExtraInformationTypedValue>());
            }

            // Editables - excluding additional
            var editableValues = extraNutrientInformationValues
                .Where(x => !x.Additional)
                .Where(x => ValidConstraintType(x, entityHasValidReferenceNutrient, liquidRecipe))
                .Select(extraNutrientInformationValue => CreateTypedValue(extraNutrientInformationValue, unitSystemId))
                .ToList();

            // Read-only - including additional
            var readOnlyValues = extraNutrientInformationValues
                .Where(x => ValidConstraintType(x, entityHasValidReferenceNutrient, liquidRecipe))
                .Select(extraNutrientInformationValue => CreateTypedValue(extraNutrientInformationValue, unitSystemId))
                .ToList();

            return (editableValues, readOnlyValues);
        }

        /// <summary>
        /// Updates each entry in place and returns nothing. Entries that match none of
        /// UpdateValue's cases keep their current values.
        /// </summary>
        public static void UpdateValues(
            IEnumerable<NutrientExtraInformationTypedValue> nutrientExtraInformationBase,
            NutrientConstraintCollection nutrientConstraints,
            AnalysisValueCollection analysis)
        {
            foreach (var typedValue in nutrientExtraInformationBase)
            {
                UpdateValue(typedValue, nutrientConstraints, analysis);
            }
        }

        private static void UpdateValue(
            NutrientExtraInformationTypedValue typedValue,
            NutrientConstraintCollection nutrientConstraints,
            AnalysisValueCollection analysis)
        {
            // The constraint is looked up for every entry, including the Value and Use cases. It
            // may be null; every case that uses it reads it through ?. and so gets null or a
            // default.
            var nutrientConstraint = nutrientConstraints.GetNutrientConstraint(typedValue.ConstraintTypeName, typedValue.NutrientId);

            // The cases match on the identifier text produced by nameof. An
            // InformationPropertyName matching none of them leaves VisualValue and
            // ReferenceVisualValue unchanged.
            switch (typedValue.InformationPropertyName)
            {
                case nameof(BestmixNutrientConstraintProperty.Value):
                    var analysisValue = analysis.GetByNutrientId(typedValue.NutrientId);
                    // With no analysis row for the nutrient, the value is null. Otherwise the
                    // supply value for the constraint type wins, and the plain display value is
                    // the fallback. For example, OnDM with DisplaySupplyValueOnDryMatterValue null
                    // yields DisplayValueOnDryMatter.Value. A constraint type outside the six
                    // listed yields null.
                    typedValue.VisualValue = analysisValue == null ? null : typedValue.ConstraintTypeName switch
                    {
                        var name when name == BestmixFormulaNutrientValueType.Absolute.Name => analysisValue.DisplaySupplyValueAbsoluteValue ?? analysisValue.DisplayValueAbsolute.Value,
                        var name when name == BestmixFormulaNutrientValueType.OnProduct.Name => analysisValue.DisplaySupplyValueOnProductValue ?? analysisValue.DisplayValueOnProduct.Value,
                        var name when name == BestmixFormulaNutrientValueType.InConcentrate.Name => analysisValue.DisplaySupplyValueInConcentrateValue ?? analysisValue.DisplayValueInConcentrate.Value,
                        var name when name == BestmixFormulaNutrientValueType.OnDM.Name => analysisValue.DisplaySupplyValueOnDryMatterValue ?? analysisValue.DisplayValueOnDryMatter.Value,
                        var name when name == BestmixFormulaNutrientValueType.OnRef.Name => analysisValue.DisplaySupplyValueOnReferenceNutrientValue ?? analysisValue.DisplayValueOnReferenceNutrient.Value,
                        var name when name == BestmixFormulaNutrientValueType.OnVolume.Name => analysisValue.DisplaySupplyValueOnVolumeValue ?? analysisValue.DisplayValueOnVolume.Value,
                        _ => null
                    };

                    // This follows the same selection for the reference value. Here the fallback
                    // objects are read through ?., so a missing reference display value gives null
                    // instead of failing.
                    typedValue.ReferenceVisualValue = analysisValue == null ? null : typedValue.ConstraintTypeName switch
                    {
                        var name when name == BestmixFormulaNutrientValueType.Absolute.Name => analysisValue.ReferenceDisplaySupplyValueAbsoluteValue ?? analysisValue.ReferenceDisplayValueAbsolute?.Value,
                        var name when name == BestmixFormulaNutrientValueType.OnProduct.Name => analysisValue.ReferenceDisplaySupplyValueOnProductValue ?? analysisValue.ReferenceDisplayValueOnProduct?.Value,
                        var name when name == BestmixFormulaNutrientValueType.InConcentrate.Name => analysisValue.ReferenceDisplaySupplyValueInConcentrateValue ?? analysisValue.ReferenceDisplayValueInConcentrate?.Value,
                        var name when name == BestmixFormulaNutrientValueType.OnDM.Name => analysisValue.ReferenceDisplaySupplyValueOnDryMatterValue ?? analysisValue.ReferenceDisplayValueOnDryMatter?.Value,
                        var name when name == BestmixFormulaNutrientValueType.OnRef.Name => analysisValue.ReferenceDisplaySupplyValueOnReferenceNutrientValue ?? analysisValue.ReferenceDisplayValueOnReferenceNutrient?.Value,
                        var name when name == BestmixFormulaNutrientValueType.OnVolume.Name => analysisValue.ReferenceDisplaySupplyValueOnVolumeValue ?? analysisValue.ReferenceDisplayValueOnVolume?.Value,
                        _ => null
                    };

                    break;

                // Target, Minimum, Maximum, LowerLimit and UpperLimit each copy the matching
                // visual field of the constraint, or null when no constraint exists.
                case nameof(NutrientConstraint.Target):
                    typedValue.VisualValue = nutrientConstraint?.VisualTarget;
                    break;

                case nameof(NutrientConstraint.Minimum):
                    typedValue.VisualValue = nutrientConstraint?.VisualMinimum;
                    break;

                case nameof(NutrientConstraint.Maximum):
                    typedValue.VisualValue = nutrientConstraint?.VisualMaximum;
                    break;

                case nameof(NutrientConstraint.LowerLimit):
                    typedValue.VisualValue = nutrientConstraint?.VisualLowerLimit;
                    break;

                case nameof(NutrientConstraint.UpperLimit):
                    typedValue.VisualValue = nutrientConstraint?.VisualUpperLimit;
                    break;

                case nameof(NutrientConstraint.Use):
                    // When no constraint exists, Use shows as true.
                    typedValue.VisualValue = nutrientConstraint?.Use ?? true;
                    break;
            }
        }

        /// <summary>
        /// The six numeric properties become Numeric entries with decimals and a unit. Use becomes
        /// a Bool entry. Any other property name throws ArgumentException.
        /// </summary>
        private static NutrientExtraInformationTypedValue CreateTypedValue(ExtraNutrientInformationValue extraNutrientInformationValue, int? unitSystemId)
        {
            if (extraNutrientInformationValue.InformationPropertyName == BestmixNutrientConstraintProperty.Value.Name
                || extraNutrientInformationValue.InformationPropertyName == BestmixNutrientConstraintProperty.Target.Name
                || extraNutrientInformationValue.InformationPropertyName == BestmixNutrientConstraintProperty.Minimum.Name
                || extraNutrientInformationValue.InformationPropertyName == BestmixNutrientConstraintProperty.Maximum.Name
                || extraNutrientInformationValue.InformationPropertyName == BestmixNutrientConstraintProperty.LowerLimit.Name
                || extraNutrientInformationValue.InformationPropertyName == BestmixNutrientConstraintProperty.UpperLimit.Name)
            {
                // The unit system is set on the caller's record itself, not on a copy, and only
                // for numeric properties. It is set before the description and unit text are built
                // from that record.
                extraNutrientInformationValue.UnitSystemId = unitSystemId;

                return new NutrientExtraInformationTypedValue
                {
                    DataTypeName = NorrorelDataType.Numeric.Name,
                    NumberOfDecimals =
                        extraNutrientInformationValue.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name ?
                            extraNutrientInformationValue.NutrientDisplayFormatter.AbsoluteNumberOfDecimals :
                        extraNutrientInformationValue.ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name ?
                        extraNutrientInformationValue.NutrientDisplayFormatter.VolumeBaseNumberOfDecimals :
                            extraNutrientInformationValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                    DescriptionOvl = GetDescription(extraNutrientInformationValue),
                    UnitDescriptionOvl = GetUnitDescription(extraNutrientInformationValue),
                    NutrientId = extraNutrientInformationValue.NutrientId,
                    ConstraintTypeName = extraNutrientInformationValue.ConstraintTypeName,
                    InformationPropertyName = extraNutrientInformationValue.InformationPropertyName,
                    DisplaySequence = extraNutrientInformationValue.Sequence
                };
            }

            if (extraNutrientInformationValue.InformationPropertyName == BestmixNutrientConstraintProperty.Use.Name)
            {
                // A Use entry gets no decimal count and no unit description, so both stay at their
                // defaults.
                return new NutrientExtraInformationTypedValue
                {
                    DataTypeName = NorrorelDataType.Bool.Name,
                    DescriptionOvl = GetDescription(extraNutrientInformationValue),
                    NutrientId = extraNutrientInformationValue.NutrientId,
                    ConstraintTypeName = extraNutrientInformationValue.ConstraintTypeName,
                    InformationPropertyName = extraNutrientInformationValue.InformationPropertyName,
                    DisplaySequence = extraNutrientInformationValue.Sequence
                };
            }

            throw new ArgumentException("Unexpected extraNutrientInformationValue.InformationPropertyName " + extraNutrientInformationValue.InformationPropertyName);
        }

        /// <summary>
        /// This reads ConstraintType.Name from the type object, while the other methods compare
        /// ConstraintTypeName.
        /// </summary>
        private static string GetUnitDescription(ExtraNutrientInformationValue e)
        {
            // OnProduct result is not impacted by display mode (OnVolume nor OnDM) 
            if (e.ConstraintType.Name == BestmixFormulaNutrientValueType.OnProduct.Name)
            {
                // For OnProduct, the unit text is returned alone, with null turned into an empty
                // string.
                return e.UnitDescription ?? "";
            }

            string nutrientTypeDescription = null;

            // When ShowType is false, or the type matches none of the branches,
            // nutrientTypeDescription stays null.
            if (e.ShowType)
            {
                if (e.ConstraintType.Name == BestmixFormulaNutrientValueType.Absolute.Name)
                {
                    nutrientTypeDescription = BestmixToken.Field_Abs;
                }
                else if (e.ConstraintType.Name == BestmixFormulaNutrientValueType.OnDM.Name)
                {
                    nutrientTypeDescription = BestmixToken.Field_DM;
                }
                else if (e.ConstraintType.Name == BestmixFormulaNutrientValueType.OnRef.Name)
                {
                    nutrientTypeDescription = BestmixToken.Field_Ref;
                }
                else if (e.ConstraintType.Name == BestmixFormulaNutrientValueType.OnVolume.Name)
                {
                    nutrientTypeDescription = BestmixToken.Field_Volume;
                }
                else if (e.ConstraintType.Name == BestmixFormulaNutrientValueType.InConcentrate.Name)
                {
                    nutrientTypeDescription = BestmixToken.Field_Conc;
                }
            }

            // String concatenation treats null as empty. With unit "g", OnDM and ShowType true,
            // the result is "g" plus a space plus the dry-matter token. With ShowType false it is
            // "g " with a trailing space, and a null unit gives a leading space.
            return e.UnitDescription + " " + nutrientTypeDescription;
        }

        /// <summary>
        /// The label is the nutrient's description plus a suffix chosen by the information
        /// property. Minimum and Maximum use the framework's min and max tokens.
        /// </summary>
        private static string GetDescription(ExtraNutrientInformationValue e)
        {
            if (e.InformationProperty.Name == BestmixNutrientConstraintProperty.Minimum.Name)
            {
                return e.Nutrient.DescriptionOrNoDescription + " " + NorrorelTranslateToken.Field_Min;
            }

            if (e.InformationProperty.Name == BestmixNutrientConstraintProperty.Maximum.Name)
            {
                return e.Nutrient.DescriptionOrNoDescription + " " + NorrorelTranslateToken.Field_Max;
            }

            if (e.InformationProperty.Name == BestmixNutrientConstraintProperty.Value.Name)
            {
                // A Value entry shows only the nutrient description, with no suffix and null
                // turned into an empty string.
                return e.Nutrient.DescriptionOrNoDescription ?? "";
            }

            // Any other property, such as Target, Use or the limits, is suffixed with that
            // property's own translated token text.
            return e.Nutrient.DescriptionOrNoDescription + " " + e.InformationProperty.TranslateToken.TokenTranslatedValue;
        }

        /// <summary>
        /// Decides whether a record may be shown given the entity and recipe context. Only OnRef
        /// and OnVolume carry conditions; every other constraint type passes.
        /// </summary>
        private static bool ValidConstraintType(
            ExtraNutrientInformationValue extraNutrientInformationValue,
            bool entityHasValidReferenceNutrient,
            bool liquidRecipe)
        {
            var constraintTypeName = extraNutrientInformationValue.ConstraintTypeName;

            if (constraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name)
            {
                // An OnRef record is dropped when the entity lacks a valid reference nutrient or
                // the record has no nutrient. For example, entityHasValidReferenceNutrient false
                // removes every OnRef record.
                if (!entityHasValidReferenceNutrient || extraNutrientInformationValue.Nutrient == null)
                {
                    return false;
                }
            }

            if (constraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name)
            {
                // Volume-based constraints apply only to liquid recipes, so they are dropped when
                // liquidRecipe is false.
                if (!liquidRecipe)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
