/*
 * Holds the sample-processing parameters a wizard step edits: ingredient, nutrient-selection
 * table, coefficient set, equation and overlay ids, plus flags and the overlay type name. Only
 * these raw values are written to JSON. Every [JsonIgnore] member is derived, and most resolve an
 * id to a list object through GetListObject. Each id setter returns early on an unchanged value.
 * Otherwise it raises change notifications for every derived member that reads that id, then for
 * the id itself, so bound views refresh both. When both ingredients are set, the processing
 * ingredient takes precedence over the template in the lock flags, the overlay rule and the
 * analysis base.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.SampleProcessing
{
    public class ParameterConfiguration : OverwritableObjectWithListObjects
    {
        private int?    templateIngredientId;
        private int?    processingIngredientId;
        private int?    nutrientSelectionTableId;
        private bool    enforceNutrientSelection;
        private int?    coefficientSetId;
        private int?    equationId;
        private bool    automaticallyExecuteEquation;
        /// <summary>
        /// Starts as the name of BestmixOverlayType.None, so OverlayType can always be looked up by
        /// name even before anything is chosen.
        /// </summary>
        private string  overlayTypeName = BestmixOverlayType.None.Name;
        private int?    siteOverlayId;
        private int?    customerOverlayId;
        private string? ingredientOverlayDescription;

        [JsonIgnore]
        public ListIngredient? TemplateIngredient => GetListObject<ListIngredient>(templateIngredientId);
        [JsonIgnore]
        public bool TemplateIngredientRequired => !processingIngredientId.HasValue;
        [JsonIgnore]
        public ListIngredient? ProcessingIngredient => GetListObject<ListIngredient>(processingIngredientId);
        /// <summary>
        /// True when no template id is set, or when the resolved template ingredient is blocked by
        /// security.
        /// </summary>
        [JsonIgnore]
        public bool IngredientRequired => !templateIngredientId.HasValue || TemplateIngredient.BlockedBySecurity;
        /// <summary>
        /// Uses the processing ingredient when it resolves and otherwise the template. For example,
        /// if the processing ingredient has LockSiteAnalysis false and the template has true, the
        /// result is false. When neither resolves, the result is false.
        /// </summary>
        [JsonIgnore]
        public bool SiteAnalysisLocked => ProcessingIngredient is { } ing ? ing.LockSiteAnalysis : TemplateIngredient?.LockSiteAnalysis ?? false;
        [JsonIgnore]
        public bool CustomerAnalysisLocked => ProcessingIngredient is { } ing ? ing.LockCustomerAnalysis : TemplateIngredient?.LockCustomerAnalysis ?? false;
        [JsonIgnore]
        public ListNutrientSelectionTable? NutrientSelectionTable => GetListObject<ListNutrientSelectionTable>(nutrientSelectionTableId);
        [JsonIgnore]
        public ListCoefficientSet? CoefficientSet => GetListObject<ListCoefficientSet>(coefficientSetId);
        [JsonIgnore]
        public ListEquation? Equation => GetListObject<ListEquation>(equationId);
        /// <summary>
        /// The ordinal comparison treats names differing only in case as a change. OverlayType is
        /// notified too because it is looked up from this name.
        /// </summary>
        [EnumNameField(nameof(OverlayType))]
        public string OverlayTypeName { get => overlayTypeName; set { if (string.Equals(overlayTypeName, value, StringComparison.Ordinal)) return; overlayTypeName = value; NotifyOfPropertyChange(nameof(OverlayType)); NotifyOfPropertyChange(nameof(OverlayTypeName)); } }
        [JsonIgnore]
        public BestmixOverlayType OverlayType => BestmixOverlayType.GetByName(OverlayTypeName);
        [JsonIgnore]
        public ListSite? SiteForOverlay => GetListObject<ListSite>(siteOverlayId);
        [JsonIgnore]
        public ListCustomer? CustomerForOverlay => GetListObject<ListCustomer>(customerOverlayId);
        /// <summary>
        /// Without a processing id, the result is true when the template id is missing or the
        /// template's CustomerId is anything other than -1. With a processing id, only the
        /// processing ingredient's CustomerId decides. For example, a processing ingredient with
        /// CustomerId 5 gives true whatever the template is.
        /// </summary>
        [JsonIgnore]
        public bool CannotHaveOverlay => !processingIngredientId.HasValue ? !templateIngredientId.HasValue || TemplateIngredient.CustomerId != -1 : ProcessingIngredient.CustomerId != -1;
        /// <summary>
        /// A null id and an id of -1 both count as no site overlay; the customer check below
        /// follows the same rule.
        /// </summary>
        [JsonIgnore]
        public bool IsSiteOverlay => siteOverlayId is { } val && val != -1;
        [JsonIgnore]
        public bool IsCustomerOverlay => customerOverlayId is { } val && val != -1;
        [JsonIgnore]
        public bool IsOverlay => IsSiteOverlay || IsCustomerOverlay;
        [JsonIgnore]
        public bool EquationLabelVisible => equationId.HasValue;
        [JsonIgnore]
        public string? EquationDisplayValue => Equation?.DisplayValue;
        /// <summary>
        /// When both overlay ids are set, the site overlay wins, both here and in
        /// UpdateOverlaysToken.
        /// </summary>
        [JsonIgnore]
        public string? OverlayDisplayValue => IsSiteOverlay ? SiteForOverlay?.DisplayValue : IsCustomerOverlay ? CustomerForOverlay?.DisplayValue : null;
        [JsonIgnore]
        public NorrorelTranslateToken? UpdateOverlaysToken => IsSiteOverlay ? BestmixToken.UiLabel_Site_Overlays : IsCustomerOverlay ? BestmixToken.UiLabel_Customer_Overlays : null;
        /// <summary>
        /// Settable and change-notifying but excluded from JSON, so this text is not kept with the
        /// serialized parameters. Changing it also notifies IngredientDescription, which reads it.
        /// </summary>
        [JsonIgnore]
        public string? IngredientOverlayDescription { get => ingredientOverlayDescription; set { if (string.Equals(ingredientOverlayDescription, value, StringComparison.Ordinal)) return; ingredientOverlayDescription = value; NotifyOfPropertyChange(nameof(IngredientDescription)); NotifyOfPropertyChange(nameof(IngredientOverlayDescription)); } }
        /// <summary>
        /// A whitespace-only overlay description falls back to the ingredient's own description.
        /// For example, Code "A1" with overlay "  " gives "A1 - " followed by DescriptionText. With
        /// no processing ingredient, the null parts concatenate as empty, leaving " - " plus the
        /// overlay text.
        /// </summary>
        [JsonIgnore]
        public string? IngredientDescription => ProcessingIngredient?.Code + " - " + (string.IsNullOrWhiteSpace(IngredientOverlayDescription) ? ProcessingIngredient?.DescriptionText : IngredientOverlayDescription);
        /// <summary>
        /// Takes the analysis-base token from the processing ingredient first and from the template
        /// only when the processing ingredient is absent, then converts it to a string.
        /// </summary>
        [JsonIgnore]
        public string? IngredientAnaBase => (string)(ProcessingIngredient?.AnalysisBase.TranslateToken ?? TemplateIngredient?.AnalysisBase.TranslateToken);

        public int? TemplateIngredientId
        {
            get => templateIngredientId;
            // TemplateIngredientRequired is not notified here because it reads only
            // processingIngredientId. IngredientDescription is also left out because it never
            // reads the template.
            set
            {
                if (Nullable.Equals(templateIngredientId, value)) return;
                templateIngredientId = value;
                NotifyOfPropertyChange(nameof(TemplateIngredient));
                NotifyOfPropertyChange(nameof(IngredientRequired));
                NotifyOfPropertyChange(nameof(SiteAnalysisLocked));
                NotifyOfPropertyChange(nameof(CustomerAnalysisLocked));
                NotifyOfPropertyChange(nameof(CannotHaveOverlay));
                NotifyOfPropertyChange(nameof(IngredientAnaBase));
                NotifyOfPropertyChange(nameof(TemplateIngredientId));
            }
        }

        public int? ProcessingIngredientId
        {
            get => processingIngredientId;
            // IngredientRequired is not notified here because it depends only on the template.
            // CannotHaveOverlay is notified because its branch is chosen by whether this id has a
            // value.
            set
            {
                if (Nullable.Equals(processingIngredientId, value)) return;
                processingIngredientId = value;
                NotifyOfPropertyChange(nameof(TemplateIngredientRequired));
                NotifyOfPropertyChange(nameof(ProcessingIngredient));
                NotifyOfPropertyChange(nameof(SiteAnalysisLocked));
                NotifyOfPropertyChange(nameof(CustomerAnalysisLocked));
                NotifyOfPropertyChange(nameof(CannotHaveOverlay));
                NotifyOfPropertyChange(nameof(IngredientDescription));
                NotifyOfPropertyChange(nameof(IngredientAnaBase));
                NotifyOfPropertyChange(nameof(ProcessingIngredientId));
            }
        }

        public int? NutrientSelectionTableId
        {
            get => nutrientSelectionTableId;
            // Notifies the resolved table as well as the id, so views bound to either refresh
            // together.
            set
            {
                if (Nullable.Equals(nutrientSelectionTableId, value)) return;
                nutrientSelectionTableId = value;
                NotifyOfPropertyChange(nameof(NutrientSelectionTable));
                NotifyOfPropertyChange(nameof(NutrientSelectionTableId));
            }
        }

        /// <summary>
        /// A plain flag with no derived members, so the setter notifies only itself.
        /// </summary>
        public bool EnforceNutrientSelection
        {
            get => enforceNutrientSelection;
            set
            {
                if (enforceNutrientSelection == value) return;
                enforceNutrientSelection = value;
                NotifyOfPropertyChange(nameof(EnforceNutrientSelection));
            }
        }

        public int? CoefficientSetId
        {
            get => coefficientSetId;
            set
            {
                if (Nullable.Equals(coefficientSetId, value)) return;
                coefficientSetId = value;
                NotifyOfPropertyChange(nameof(CoefficientSet));
                NotifyOfPropertyChange(nameof(CoefficientSetId));
            }
        }

        public int? EquationId
        {
            get => equationId;
            // EquationLabelVisible and EquationDisplayValue both depend on this id, so a cleared
            // id hides the label and empties the display value together.
            set
            {
                if (Nullable.Equals(equationId, value)) return;
                equationId = value;
                NotifyOfPropertyChange(nameof(Equation));
                NotifyOfPropertyChange(nameof(EquationDisplayValue));
                NotifyOfPropertyChange(nameof(EquationLabelVisible));
                NotifyOfPropertyChange(nameof(EquationId));
            }
        }

        public bool AutomaticallyExecuteEquation
        {
            get => automaticallyExecuteEquation;
            set
            {
                if (automaticallyExecuteEquation == value) return;
                automaticallyExecuteEquation = value;
                NotifyOfPropertyChange(nameof(AutomaticallyExecuteEquation));
            }
        }

        public int? SiteOverlayId
        {
            get => siteOverlayId;
            // OverlayDisplayValue and UpdateOverlaysToken are notified because the site id takes
            // precedence in both. Setting it to -1 or null lets the customer overlay show through
            // again.
            set
            {
                if (Nullable.Equals(siteOverlayId, value)) return;
                siteOverlayId = value;
                NotifyOfPropertyChange(nameof(SiteForOverlay));
                NotifyOfPropertyChange(nameof(OverlayDisplayValue));
                NotifyOfPropertyChange(nameof(IsSiteOverlay));
                NotifyOfPropertyChange(nameof(IsOverlay));
                NotifyOfPropertyChange(nameof(UpdateOverlaysToken));
                NotifyOfPropertyChange(nameof(SiteOverlayId));
            }
        }

        public int? CustomerOverlayId
        {
            get => customerOverlayId;
            // The customer id affects OverlayDisplayValue and UpdateOverlaysToken only while no
            // site overlay is set, but both are notified on every change.
            set
            {
                if (Nullable.Equals(customerOverlayId, value)) return;
                customerOverlayId = value;
                NotifyOfPropertyChange(nameof(CustomerForOverlay));
                NotifyOfPropertyChange(nameof(OverlayDisplayValue));
                NotifyOfPropertyChange(nameof(IsCustomerOverlay));
                NotifyOfPropertyChange(nameof(IsOverlay));
                NotifyOfPropertyChange(nameof(UpdateOverlaysToken));
                NotifyOfPropertyChange(nameof(CustomerOverlayId));
            }
        }
    }
}
