/*
 * Builds one overview row per nutrient for a multiblend recipe and serializes it with Newtonsoft
 * under short keys. The main constructor first copies nutrient metadata from a
 * FormulaProjectNutrient, then scans all main formulas to set three flags. The flags say whether
 * any formula has a displayable value backed by a linked-product recalculated analysis, whether
 * any has a visual or swing constraint, and whether an active swing bound is hit by the analysis.
 * Within this class the flags are computed only in that constructor. NutrientId and
 * NutrientValueTypeName form the row's identity, and the derived DomainKey, SequenceId, Nutrient
 * and NutrientValueType are all built from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using NutrientAnalysisData = Bestmix.Domain.Blobs.AnalysisValue;
using NutrientConstraintData = Bestmix.Domain.Blobs.NutrientConstraint;
using SwingNutrientConstraintData = Bestmix.Domain.Blobs.Swing.Constraints.SwingNutrientConstraint;
using MainFormula = Bestmix.Domain.Dtos.Multiblend.FormulaData;
using SwingConstraints = Bestmix.Domain.Blobs.Swing.Constraints.SwingConstraints;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// One row per nutrient.
    /// Nutrient metadata is filled once at construction.
    /// </summary>
    public sealed class RecipeMultiblendNutrientOverviewRow : OverwritableObjectWithListObjects, INorrorelErrorInfo
    {
        /// <summary>
        /// Used by Newtonsoft when reading JSON; every field then comes from the serialized values,
        /// including the three flags, so no formulas are needed.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public RecipeMultiblendNutrientOverviewRow()
        {
        }

        public RecipeMultiblendNutrientOverviewRow(
            FormulaProjectNutrient nutrient,
            List<MainFormula> mainFormulas,
            Dictionary<NorrorelTypedId, List<CompareFormulaAnalysis>> linkedProductRecalculatedAnalysisByMainFormulaTypedId)
        {
            // Must run first: the three flag checks read NutrientId and NutrientValueTypeName,
            // which are still unset until this call assigns them.
            SetNutrient(nutrient);
            // Any stops at the first match, and an empty formula list leaves all three flags
            // false; a null list makes Enumerable.Any throw ArgumentNullException.
            HasValueForAnyFormula = mainFormulas.Any(x => HasValueForFormula(x, linkedProductRecalculatedAnalysisByMainFormulaTypedId));
            HasConstraintForAnyFormula = mainFormulas.Any(HasConstraintForFormula);
            IsLimitedBySwingForAnyFormula = mainFormulas.Any(IsLimitedBySwingForFormula);
        }

        /// <summary>
        /// Determines whether a formula has a relevant value for this nutrient and value type.
        /// The formula's calculated analysis must have a display value, and the linked product recalculated
        /// analysis for that formula must also hold a value; without that context the result is <c>false</c>.
        /// </summary>
        private bool HasValueForFormula(MainFormula formula, Dictionary<NorrorelTypedId, List<CompareFormulaAnalysis>> linkedProductRecalculatedAnalysisByMainFormulaTypedId)
        {
            // Looks up the calculated analysis, which is separate from the actual Analysis checked
            // below.
            NutrientAnalysisData calculated = formula.CalculatedAnalysis.GetByNutrientId(NutrientId);
            if (calculated == null)
            {
                return false;
            }

            double? calculatedDisplayValue = FormulaNutrientConstraintHelper.GetDisplayValueOnType(calculated, NutrientValueType)?.Value;
            if (!calculatedDisplayValue.HasValue)
            {
                return false;
            }

            // A missing actual analysis does not reject the formula here, because the
            // null-conditional comparison yields false. Only an equation-supplied value that has
            // no supply display value on this type is rejected.
            NutrientAnalysisData actual = formula.Analysis.GetByNutrientId(NutrientId);
            if (actual?.SupplyFromEquation == true
                && FormulaNutrientConstraintHelper.GetDisplaySupplyValueOnType(actual, NutrientValueType) is null)
            {
                return false;
            }

            // The compare entry is matched per formula, so the same nutrient can count for one
            // formula and not for another.
            CompareFormulaAnalysis? compareValue = GetCompareAnalysisValueForFormula(linkedProductRecalculatedAnalysisByMainFormulaTypedId, formula);
            if (compareValue == null)
            {
                return false;
            }

            // When the compare entry is supplied from an equation, its SupplyValue is the one
            // displayed; otherwise its plain Value is used.
            double? displayCompareValue = compareValue.Value.SupplyFromEquation ? compareValue.Value.SupplyValue : compareValue.Value.Value;

            return displayCompareValue.HasValue;
        }

        /// <summary>
        /// Returns the recalculated analysis value for the formula when the linked product analysis
        /// recalculate context is present; otherwise returns <c>null</c>.
        /// </summary>
        private CompareFormulaAnalysis? GetCompareAnalysisValueForFormula(
            Dictionary<NorrorelTypedId, List<CompareFormulaAnalysis>> linkedProductRecalculatedAnalysisByMainFormulaTypedId,
            MainFormula formula)
        {
            // Each guard covers one missing level: no dictionary, no entry for this formula's
            // TypedId, or a null list.
            if (linkedProductRecalculatedAnalysisByMainFormulaTypedId == null) return null;
            if (!linkedProductRecalculatedAnalysisByMainFormulaTypedId.TryGetValue(formula.Model.TypedId, out List<CompareFormulaAnalysis> analyses)) return null;
            if (analyses == null) return null;
            // Both the nutrient id and the value-type name must match, so the same nutrient stored
            // under another value type such as OnDM is not picked up.
            return analyses.FirstOrDefault(x => x.NutrientId == NutrientId && x.NutrientConstraintTypeName == NutrientValueTypeName);
        }

        /// <summary>
        /// Determines whether a formula has at least one usable constraint for this nutrient and value type.
        /// </summary>
        private bool HasConstraintForFormula(MainFormula formula)
        {
            // Looked up by value-type name and nutrient id together, so a constraint on another
            // value type does not count.
            NutrientConstraintData nutrientConstraint = formula.NutrientConstraints.GetNutrientConstraint(NutrientValueTypeName, NutrientId);
            if (nutrientConstraint == null)
            {
                return false;
            }

            // Any single visual bound, root bound or target is enough to count as a constraint.
            bool hasActiveVisualConstraint =
                nutrientConstraint.VisualMinimum.HasValue ||
                nutrientConstraint.VisualMaximum.HasValue ||
                nutrientConstraint.VisualLowerLimit.HasValue ||
                nutrientConstraint.VisualUpperLimit.HasValue ||
                nutrientConstraint.VisualRootMinimum.HasValue ||
                nutrientConstraint.VisualRootMaximum.HasValue ||
                nutrientConstraint.VisualTarget.HasValue;

            if (hasActiveVisualConstraint)
            {
                return true;
            }

            // The swing fallback matches on nutrient id only and does not check Active, unlike
            // IsLimitedBySwingForFormula. A null SwingConstraints or NutrientConstraints list
            // leads to false.
            SwingConstraints swingConstraints = formula.SwingConstraints;
            SwingNutrientConstraintData swingConstraint = swingConstraints?.NutrientConstraints
                ?.FirstOrDefault(x => x.NutrientId == NutrientId);
            if (swingConstraint == null)
            {
                return false;
            }

            return swingConstraint.Minimum.HasValue || swingConstraint.Maximum.HasValue;
        }

        /// <summary>
        /// Determines whether a formula's analysis value is limited by an active swing constraint.
        /// Compares the analysis value on the row's value type against the swing minimum/maximum.
        /// </summary>
        private bool IsLimitedBySwingForFormula(MainFormula formula)
        {
            SwingConstraints swingConstraints = formula.SwingConstraints;
            SwingNutrientConstraintData swingNutrientConstraint = swingConstraints?.NutrientConstraints
                ?.FirstOrDefault(x => x.NutrientId == NutrientId);
            // A missing swing entry and an inactive one are both treated as not limiting.
            if (swingNutrientConstraint?.Active != true)
            {
                return false;
            }

            NutrientAnalysisData analysisValue = formula.Analysis.GetByNutrientId(NutrientId);
            if (analysisValue == null)
            {
                return false;
            }

            // Compares the analysis value on the row's own value type, so an OnProduct row
            // compares ValueOnProduct with the swing bounds.
            double? analysisValueOnType = GetAnalysisValueOnType(analysisValue);
            return CheckIfSwingConstraintIsLimiting(swingNutrientConstraint, analysisValueOnType);
        }

        private double? GetAnalysisValueOnType(NutrientAnalysisData analysisValue)
        {
            // Maps the value-type name to the matching analysis property. An unknown name,
            // including null, throws NotImplementedException. This is reached only for rows with
            // an active swing constraint and an existing analysis.
            return NutrientValueTypeName switch
            {
                "Absolute" => analysisValue.ValueAbsolute,
                "OnProduct" => analysisValue.ValueOnProduct,
                "InConcentrate" => analysisValue.ValueInConcentrate,
                "OnDM" => analysisValue.ValueOnDryMatter,
                "OnRef" => analysisValue.ValueOnReferenceNutrient,
                "OnVolume" => analysisValue.ValueOnVolume,
                _ => throw new NotImplementedException("Unknown nutrient value type: " + NutrientValueTypeName)
            };
        }

        /// <summary>
        /// Limiting means the value sits on a bound. For example, with Minimum null and Maximum
        /// 4.0, only an analysis value equal to 4.0 at the given tolerance counts, because the null
        /// minimum compares as false.
        /// </summary>
        private static bool CheckIfSwingConstraintIsLimiting(SwingNutrientConstraintData nutrientSwingConstraint, double? analysisValueOnType)
        {
            return ValueEqual(analysisValueOnType, nutrientSwingConstraint.Minimum) || ValueEqual(analysisValueOnType, nutrientSwingConstraint.Maximum);
        }

        /// <summary>
        /// Returns false when either side is null; otherwise it compares using
        /// EqualsWithinTolerance with 1e-07 instead of exact double equality.
        /// </summary>
        private static bool ValueEqual(double? analysisValue, double? swingValue)
        {
            if (analysisValue == null || swingValue == null)
            {
                return false;
            }

            return analysisValue.Value.EqualsWithinTolerance(swingValue.Value, 1e-07);
        }

        /// <summary>
        /// Rebuilt from the two key fields on every read and left out of JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string DomainKey
        {
            get { return CreateDomainKey(NutrientId, NutrientValueTypeName); }
        }

        /// <summary>
        /// Has no setter, so Newtonsoft writes it to JSON but does not read it back. It is
        /// recomputed from NutrientId and NutrientValueType.
        /// </summary>
        public int SequenceId
        {
            get { return NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientValueType); }
        }

        /// <summary>
        /// First domain key field, serialized as "Id".
        /// </summary>
        [Norrorel.Framework.Attributes.DomainPropertyAttributes.ProtectedFieldAttribute]
        [Norrorel.Framework.Attributes.DomainPropertyAttributes.DomainKeyFieldAttribute(1)]
        [Newtonsoft.Json.JsonPropertyAttribute("Id")]
        [Norrorel.Framework.Attributes.DomainPropertyAttributes.RequiredFieldAttribute]
        public int NutrientId
        {
            get { return _NutrientId; }
            // Raises change notifications for the derived DomainKey, SequenceId and Nutrient as
            // well as for itself, so bound views refresh. Setting an equal value returns before
            // any notification.
            set
            {
                if (_NutrientId == value) return;
                _NutrientId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("SequenceId");
                NotifyOfPropertyChange("Nutrient");
                NotifyOfPropertyChange("NutrientId");
            }
        }
        private int _NutrientId;

        [Newtonsoft.Json.JsonIgnore]
        public ListNutrient Nutrient
        {
            // Resolved through the list-object lookup on every read from the current NutrientId.
            get { return GetListObject<ListNutrient>(NutrientId, true); }
        }

        [Newtonsoft.Json.JsonIgnore]
        public BestmixFormulaNutrientValueType NutrientValueType
        {
            // Resolved by name on every read, so it follows NutrientValueTypeName and is not
            // serialized itself.
            get { return BestmixFormulaNutrientValueType.GetByName(NutrientValueTypeName); }
        }

        /// <summary>
        /// Second domain key field, serialized as "NVT".
        /// </summary>
        [Norrorel.Framework.Attributes.DomainPropertyAttributes.ProtectedFieldAttribute]
        [Norrorel.Framework.Attributes.DomainPropertyAttributes.DomainKeyFieldAttribute(2)]
        [Newtonsoft.Json.JsonPropertyAttribute("NVT")]
        public string NutrientValueTypeName
        {
            get { return _NutrientValueTypeName; }
            // The comparison is ordinal, so a change in case alone counts as a new value and
            // raises the notifications.
            set
            {
                if (string.Equals(_NutrientValueTypeName, value, System.StringComparison.Ordinal)) return;
                _NutrientValueTypeName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("NutrientValueType");
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange("NutrientValueTypeName");
            }
        }
        private string _NutrientValueTypeName;

        /// <summary>
        /// Dereferences nutrient, its Nutrient and its NutrientUnit without null checks. The value
        /// type comes from the nutrient's ConstraintType name.
        /// </summary>
        private void SetNutrient(FormulaProjectNutrient nutrient)
        {
            NutrientId = nutrient.Id;
            Code = nutrient.Nutrient.Code;
            Description = nutrient.Nutrient.DescriptionText;
            ExtendedDescription = nutrient.Nutrient.ExtendedDescriptionText;
            Unit = nutrient.NutrientUnit.DescriptionText;
            AnalysisMethod = nutrient.AnalysisMethodDescription;
            NutrientValueTypeName = nutrient.ConstraintType.Name;
        }

        public string Code
        {
            get { return _Code; }
            // Like the other text properties below, it compares ordinally and notifies only when
            // the value actually changes.
            set
            {
                if (string.Equals(_Code, value, System.StringComparison.Ordinal)) return;
                _Code = value;
                NotifyOfPropertyChange("Code");
            }
        }
        private string _Code;

        public string Description
        {
            get { return _Description; }
            set
            {
                if (string.Equals(_Description, value, System.StringComparison.Ordinal)) return;
                _Description = value;
                NotifyOfPropertyChange("Description");
            }
        }
        private string _Description;

        public string ExtendedDescription
        {
            get { return _ExtendedDescription; }
            set
            {
                if (string.Equals(_ExtendedDescription, value, System.StringComparison.Ordinal)) return;
                _ExtendedDescription = value;
                NotifyOfPropertyChange("ExtendedDescription");
            }
        }
        private string _ExtendedDescription;

        public string Unit
        {
            get { return _Unit; }
            set
            {
                if (string.Equals(_Unit, value, System.StringComparison.Ordinal)) return;
                _Unit = value;
                NotifyOfPropertyChange("Unit");
            }
        }
        private string _Unit;

        public string AnalysisMethod
        {
            get { return _AnalysisMethod; }
            set
            {
                if (string.Equals(_AnalysisMethod, value, System.StringComparison.Ordinal)) return;
                _AnalysisMethod = value;
                NotifyOfPropertyChange("AnalysisMethod");
            }
        }
        private string _AnalysisMethod;

        /// <summary>
        /// Public setters let deserialization restore the flags computed at construction.
        /// </summary>
        public bool HasValueForAnyFormula
        {
            get { return _HasValueForAnyFormula; }
            set
            {
                if (_HasValueForAnyFormula == value) return;
                _HasValueForAnyFormula = value;
                NotifyOfPropertyChange("HasValueForAnyFormula");
            }
        }
        private bool _HasValueForAnyFormula;

        public bool HasConstraintForAnyFormula
        {
            get { return _HasConstraintForAnyFormula; }
            set
            {
                if (_HasConstraintForAnyFormula == value) return;
                _HasConstraintForAnyFormula = value;
                NotifyOfPropertyChange("HasConstraintForAnyFormula");
            }
        }
        private bool _HasConstraintForAnyFormula;

        public bool IsLimitedBySwingForAnyFormula
        {
            get { return _IsLimitedBySwingForAnyFormula; }
            set
            {
                if (_IsLimitedBySwingForAnyFormula == value) return;
                _IsLimitedBySwingForAnyFormula = value;
                NotifyOfPropertyChange("IsLimitedBySwingForAnyFormula");
            }
        }
        private bool _IsLimitedBySwingForAnyFormula;

        /// <summary>
        /// Row-level error text only; it is not written to JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Error
        {
            get { return _Error; }
            set
            {
                if (string.Equals(_Error, value, System.StringComparison.Ordinal)) return;
                _Error = value;
                NotifyOfPropertyChange("Error");
            }
        }
        private string _Error;

        [Newtonsoft.Json.JsonIgnore]
        public string this[string columnName]
        {
            // Returns null for every column, so no per-column errors are reported and only Error
            // carries a message.
            get { return null; }
        }

        /// <summary>
        /// Stores the already translated text of the token as the row error.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }
    }
}
