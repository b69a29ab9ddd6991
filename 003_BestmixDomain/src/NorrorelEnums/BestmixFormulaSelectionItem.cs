/*
 * Names the sections of a formula that can be selected, each a typed value with a default
 * translation and a DisplaySequence number, and turns the whole set into FormulaSelectionItem DTOs
 * with nothing selected. GetByName and GetAll forward to the generic base lookups with this type.
 * GetAllAsFormulaSelectionItems builds on GetAll, so the DTO list holds the same values in the
 * order GetAll returns. The static fields have no initializers, and nothing in this class assigns
 * them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Copy;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixFormulaSelectionItem : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        /// <summary>
        /// AllItems gets no special handling in this class: GetAllAsFormulaSelectionItems emits it
        /// unselected, like any other value.
        /// </summary>
        [DefaultTranslation("All items")] [DisplaySequence(1)]
        public static BestmixFormulaSelectionItem AllItems;

        [DefaultTranslation("General")] [DisplaySequence(2)]
        public static BestmixFormulaSelectionItem General;

        [DefaultTranslation("General data")] [DisplaySequence(3)]
        public static BestmixFormulaSelectionItem GeneralData;

        [DefaultTranslation("Descriptions")] [DisplaySequence(4)]
        public static BestmixFormulaSelectionItem Descriptions;

        [DefaultTranslation("Memo")] [DisplaySequence(5)]
        public static BestmixFormulaSelectionItem Memo;

        [DefaultTranslation("Parameters")] [DisplaySequence(6)]
        public static BestmixFormulaSelectionItem Parameters;

        [DefaultTranslation("Input/result parameters")] [DisplaySequence(7)]
        public static BestmixFormulaSelectionItem InputResultParameters;

        [DefaultTranslation("Settings")] [DisplaySequence(8)]
        public static BestmixFormulaSelectionItem Settings;

        [DefaultTranslation("Composition")] [DisplaySequence(9)]
        public static BestmixFormulaSelectionItem Composition;

        /// <summary>
        /// Fractional sequences order sub-entries numerically between their neighbours: 9.1 and 9.2
        /// come after Composition at 9 and before Analysis at 10.
        /// </summary>
        [DefaultTranslation("Minimum/maximum")] [DisplaySequence(9.1)]
        public static BestmixFormulaSelectionItem MinimumMaximumMaterialConstraints;

        [DefaultTranslation("Lower/upper limits")] [DisplaySequence(9.2)]
        public static BestmixFormulaSelectionItem LowerUpperLimitsMaterialConstraints;

        /// <summary>
        /// Sequence values compare as numbers, not as dotted paths, so 9.21 sorts after 9.2 and
        /// before 9.22, and 9.3 later follows 9.262 because 9.3 is greater.
        /// </summary>
        [DefaultTranslation("Consolidated composition constraints")] [DisplaySequence(9.21)]
        public static BestmixFormulaSelectionItem ConsolidatedCompositionContraints;

        [DefaultTranslation("Minimum/maximum")] [DisplaySequence(9.22)]
        public static BestmixFormulaSelectionItem MinimumMaximumConsolidatedCompositionConstraints;

        [DefaultTranslation("Lower/upper limits")] [DisplaySequence(9.23)]
        public static BestmixFormulaSelectionItem LowerUpperLimitsConsolidatedCompositionConstraints;

        /// <summary>
        /// Three-digit fractions nest one level further: 9.241 and 9.242 fall between
        /// InternalConstraints at 9.24 and ConsolidatedInternalConstraints at 9.25, so a new entry
        /// here needs a value inside that gap.
        /// </summary>
        [DefaultTranslation("Internal constraints")] [DisplaySequence(9.24)]
        public static BestmixFormulaSelectionItem InternalConstraints;

        /// <summary>
        /// Several fields share the default text "Minimum/maximum" or "Lower/upper limits", so only
        /// the field Name tells them apart, and that Name is what GetAllAsFormulaSelectionItems
        /// copies.
        /// </summary>
        [DefaultTranslation("Minimum/maximum")] [DisplaySequence(9.241)]
        public static BestmixFormulaSelectionItem MinimumMaximumInternalConstraints;

        [DefaultTranslation("Lower/upper limits")] [DisplaySequence(9.242)]
        public static BestmixFormulaSelectionItem LowerUpperLimitsInternalConstraints;

        [DefaultTranslation("Consolidated internal constraints")] [DisplaySequence(9.25)]
        public static BestmixFormulaSelectionItem ConsolidatedInternalConstraints;

        [DefaultTranslation("Minimum/maximum")] [DisplaySequence(9.251)]
        public static BestmixFormulaSelectionItem MinimumMaximumConsolidatedInternalConstraints;

        [DefaultTranslation("Lower/upper limits")] [DisplaySequence(9.252)]
        public static BestmixFormulaSelectionItem LowerUpperLimitsConsolidatedInternalConstraints;

        [DefaultTranslation("Consolidated external constraints")] [DisplaySequence(9.26)]
        public static BestmixFormulaSelectionItem ConsolidatedExternalConstraints;

        [DefaultTranslation("Minimum/maximum")] [DisplaySequence(9.261)]
        public static BestmixFormulaSelectionItem MinimumMaximumConsolidatedExternalConstraints;

        [DefaultTranslation("Lower/upper limits")] [DisplaySequence(9.262)]
        public static BestmixFormulaSelectionItem LowerUpperLimitsConsolidatedExternalConstraints;

        [DefaultTranslation("Other composition constraints")] [DisplaySequence(9.3)]
        public static BestmixFormulaSelectionItem OtherCompositionConstraints;

        [DefaultTranslation("Analysis")] [DisplaySequence(10)]
        public static BestmixFormulaSelectionItem Analysis;

        [DefaultTranslation("Nutrient constraints")] [DisplaySequence(11)]
        public static BestmixFormulaSelectionItem NutrientConstraints;

        [DefaultTranslation("Minimum/maximum")] [DisplaySequence(11.1)]
        public static BestmixFormulaSelectionItem MinimumMaximumNutrientConstraints;

        [DefaultTranslation("Lower/upper limits")] [DisplaySequence(11.2)]
        public static BestmixFormulaSelectionItem LowerUpperLimitsNutrientConstraints;

        [DefaultTranslation("Other nutrient constraints")] [DisplaySequence(11.3)]
        public static BestmixFormulaSelectionItem OtherNutrientConstraints;

        [DefaultTranslation("Target values")] [DisplaySequence(12)]
        public static BestmixFormulaSelectionItem TargetValues;

        [DefaultTranslation("General constraints")] [DisplaySequence(13)]
        public static BestmixFormulaSelectionItem GeneralConstraints;

        [DefaultTranslation("Reference values")] [DisplaySequence(13.1)]
        public static BestmixFormulaSelectionItem ReferenceValues;

        [DefaultTranslation("Servings")] [DisplaySequence(13.2)]
        public static BestmixFormulaSelectionItem Servings;

        [DefaultTranslation("Previous solution values")] [DisplaySequence(14)]
        public static BestmixFormulaSelectionItem PreviousSolutionValues;

        /// <summary>
        /// Two-digit fractions keep these after PreviousSolutionValues at 14 and before
        /// ProductMasters at 14.1, since 14.01 &lt; 14.05 &lt; 14.1.
        /// </summary>
        [DefaultTranslation("Allergens")] [DisplaySequence(14.01)]
        public static BestmixFormulaSelectionItem Allergens;

        [DefaultTranslation("Claims")] [DisplaySequence(14.05)]
        public static BestmixFormulaSelectionItem Claims;

        [DefaultTranslation("Product masters")] [DisplaySequence(14.1)]
        public static BestmixFormulaSelectionItem ProductMasters;

        [DefaultTranslation("Declaration settings")] [DisplaySequence(14.2)]
        public static BestmixFormulaSelectionItem DeclarationSettings;

        [DefaultTranslation("Recipe declaration")] [DisplaySequence(14.4)]
        public static BestmixFormulaSelectionItem RecipeDeclaration;

        [DefaultTranslation("List of ingredients")] [DisplaySequence(14.5)]
        public static BestmixFormulaSelectionItem ListOfIngredientSettings;

        [DefaultTranslation("Packaging sets")] [DisplaySequence(14.6)]
        public static BestmixFormulaSelectionItem PackagingSets;

        [DefaultTranslation("Measures")] [DisplaySequence(14.7)]
        public static BestmixFormulaSelectionItem Measures;

        /// <summary>
        /// Measures at 14.7 is followed directly by ProductionParameters at 16, and no value here
        /// uses 15.
        /// </summary>
        [DefaultTranslation("Production parameters")] [DisplaySequence(16)]
        public static BestmixFormulaSelectionItem ProductionParameters;

        [DefaultTranslation("Recipe price lists")] [DisplaySequence(17)]
        public static BestmixFormulaSelectionItem RecipePriceLists;

        [DefaultTranslation("Forecasts")] [DisplaySequence(17.1)]
        public static BestmixFormulaSelectionItem Forecast;

        [DefaultTranslation("Loading sheet data")] [DisplaySequence(18)]
        public static BestmixFormulaSelectionItem LoadingSheetData;

        [DefaultTranslation("Feeding sheet data")] [DisplaySequence(19)]
        public static BestmixFormulaSelectionItem FeedingSheetData;

        [DefaultTranslation("Library")] [DisplaySequence(20)]
        public static BestmixFormulaSelectionItem Library;

        [DefaultTranslation("Links")] [DisplaySequence(21)]
        public static BestmixFormulaSelectionItem Links;

        /// <summary>
        /// Required by IHasTranslateToken; it is a settable instance property, and nothing in this
        /// class assigns it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Required by IHasDisplaySequence; it is nullable, and nothing in this class copies the
        /// attribute values into it.
        /// </summary>
        public double? DisplaySequence { get; set; }

        /// <summary>
        /// Hides the base member of the same name and returns this type by passing it as the type
        /// argument to the generic base lookup.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixFormulaSelectionItem GetByName(string name)
        {
            return GetByName<BestmixFormulaSelectionItem>(name);
        }

        /// <summary>
        /// Follows the same pattern as GetByName but returns a List typed to this class;
        /// EditorBrowsable Never hides both from IntelliSense.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static List<BestmixFormulaSelectionItem> GetAll()
        {
            return GetAll<BestmixFormulaSelectionItem>();
        }

        /// <summary>
        /// Returns a new list of new DTOs on every call, so a caller can set IsSelected without
        /// touching another caller's copy or the enum values themselves.
        /// </summary>
        public static List<FormulaSelectionItem> GetAllAsFormulaSelectionItems()
        {
            // Each DTO starts unselected and carries only the value's Name, not its translation or
            // sequence; for example, General becomes a DTO whose FormulaSelectionItemName equals
            // General.Name.
            return GetAll().Select(x => new FormulaSelectionItem
            {
                IsSelected = false,
                FormulaSelectionItemName = x.Name,
            }).ToList();
        }
    }
}
