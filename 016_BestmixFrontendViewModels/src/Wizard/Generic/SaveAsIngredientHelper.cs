/*
 * Keeps the state of a form that saves something as an ingredient. The state is the analysis and
 * price "save as" modes (general, site-specific, customer-specific), which site or customer
 * lookups the view shows, the chosen price list, and the declaration rows taken from a recipe. The
 * constructor sets the first modes and may lock both dropdowns to General. Initialize then
 * supplies the ingredient and recomputes the customer-specific visibility. FillAnalysisModes reads
 * Ingredient without a null check, so Initialize has to run first. Choosing a price list can lock
 * the price mode again, and the declaration rows are built first and filtered afterwards.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using PropertyChanged;
using ViewModelBase = Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase;

#endregion

namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
    /// <summary>
    /// The PropertyChanged weaver makes every auto-property setter raise change notifications, so
    /// the view follows the mode names and visibility flags as the methods below reassign them.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SaveAsIngredientHelper
    {
        /// <summary>
        /// The private flags are assigned before SetAnalysisMode and SetPriceMode run, because
        /// those methods read them to resolve an empty mode name. Ingredient is still null at this
        /// point, so a customer-specific mode takes the lookup branch until Initialize recomputes
        /// it.
        /// </summary>
        public SaveAsIngredientHelper(ViewModelBase vmb, ListSite siteForAnalysisOverlay, ListSite siteForPriceOverlay, ListCustomer entityCustomer,
                                       bool saveAnalysisSiteSpecific, bool savePricesSiteSpecific, bool savePrice, double? totalPrice, IHasAnalysis hasAnalysis,
                                       IHasNutrientConstraints hasNutrientConstraints, ListIngredientPricelist entityPriceList, int formulaSiteId, bool isNewIngredient, bool createCustomerSpecific, int formulaId, string selectedAnalysisModeName = "", string selectedPriceModeName = "", Recipe recipe = null,
                                       bool? saveDeclarationUserSetting = null)
        {
            // A customer Id of -1 counts as no customer, so only a real customer makes the entity
            // customer-specific.
            _customerSpecificEntity = entityCustomer != null && entityCustomer.Id != -1;
            ViewModel = vmb;
            SiteForAnalysisOverlay = siteForAnalysisOverlay;
            SiteForPriceOverlay = siteForPriceOverlay;
            AnalysisCustomerForEntity = entityCustomer;
            // The overlay customer is prefilled only for a customer-specific entity, while the
            // entity customers keep whatever was passed, null included.
            CustomerForAnalysisOverlay = _customerSpecificEntity ? AnalysisCustomerForEntity : null;
            PriceCustomerForEntity = entityCustomer;
            CustomerForPriceOverlay = _customerSpecificEntity ? PriceCustomerForEntity : null;
            _saveAnalysisSiteSpecific = saveAnalysisSiteSpecific;
            _savePricesSiteSpecific = savePricesSiteSpecific;
            SavePrice = savePrice;
            Price = totalPrice;
            HasAnalysis = hasAnalysis;
            HasNutrientConstraints = hasNutrientConstraints;
            SelectedPriceList = entityPriceList;
            FormulaSiteId = formulaSiteId;
            IsNewIngredient = isNewIngredient;
            CreateCustomerSpecific = createCustomerSpecific;
            FormulaId = formulaId;
            // Both mode setters complete synchronously and return Task.CompletedTask, so calling
            // them without awaiting leaves the flags fully set.
            SetAnalysisMode(selectedAnalysisModeName);
            SetPriceMode(selectedPriceModeName);

            // && binds tighter than ||, so this reads as CreateCustomerSpecific || (price list
            // present with a CustomerId other than -1). Because it runs after the two mode
            // setters, it overrides them. For example, a price list with CustomerId 7 forces both
            // modes to General, whatever names were passed.
            if (CreateCustomerSpecific || SelectedPriceList?.CustomerId != -1 && SelectedPriceList != null)
            {
                DisableAnalysisAndPriceModeDropdown();
            }

            // SaveDeclaration stays false without a recipe. With a recipe and no user setting, it
            // defaults to true.
            if (recipe != null)
            {
                Recipe = recipe;
                SaveDeclaration = saveDeclarationUserSetting ?? true;
            }
        }

        /// <summary>
        /// Both recomputations act only when their mode is CustomerSpecific, and they now see the
        /// ingredient's CustomerId instead of null.
        /// </summary>
        public void Initialize(Ingredient ingredient)
        {
            Ingredient = ingredient;
            SetAnalysisModeForCustomerSpecific();
            SetPriceModeForCustomerSpecific();
        }

        public ViewModelBase ViewModel { get; set; }
        public Ingredient Ingredient { get; set; }
        public string SelectedAnalysisModeName { get; set; }
        public bool IsAnalysisModeDropdownDisabled { get; set; }
        public bool AnalysisIsSiteLookupVisible { get; set; }
        public bool AnalysisIsCustomerLookupVisible { get; set; }
        public bool AnalysisIsCustomerTextVisible { get; set; }
        public ListSite SiteForAnalysisOverlay { get; set; }
        public ListCustomer CustomerForAnalysisOverlay { get; set; }
        public ListCustomer AnalysisCustomerForEntity { get; set; }
        public bool IsNewIngredient { get; }

        public IHasAnalysis HasAnalysis { get; private set; }
        public IHasNutrientConstraints HasNutrientConstraints { get; private set; }

        public bool CreateCustomerSpecific { get; set; }

        public bool SavePrice { get; set; }

        public bool PriceListIsEditable => !SavePrice;
        /// <summary>
        /// The save-price input is read-only whenever the price is not being saved, or when the
        /// price mode is locked.
        /// </summary>
        public bool SaveIngredientPriceReadOnly => PriceListIsEditable || IsPriceModeDropdownDisabled;

        public double? Price { get; set; }

        public ListSite SiteForPriceOverlay { get; set; }
        public ListCustomer CustomerForPriceOverlay { get; set; }
        public ListCustomer PriceCustomerForEntity { get; set; }
        public ListIngredientPricelist SelectedPriceList { get; set; }
        public int FormulaId { get; }
        public int FormulaSiteId { get; }
        /// <summary>
        /// This is a field rather than a property, so it raises no notification. It must be
        /// assigned before SavePriceCheckBoxChanged runs while no price list is selected.
        /// </summary>
        public NorrorelFormField<ListIngredientPricelist> PriceListFieldLookup;

        public string SelectedPriceModeName { get; set; }
        public bool IsPriceModeDropdownDisabled { get; set; }

        public bool PriceIsSiteLookupVisible { get; set; }

        public bool PriceIsCustomerLookupVisible { get; set; }

        public bool PriceIsCustomerTextVisible { get; set; }

        /// <summary>
        /// Each Show flag combines the mode's visibility with ShowPricesForm. Unchecking save price
        /// therefore hides all price lookups but keeps the mode flags for when it is checked again.
        /// </summary>
        public bool ShowPriceIsSiteLookup => PriceIsSiteLookupVisible && ShowPricesForm;

        public bool ShowPriceIsCustomerLookup => PriceIsCustomerLookupVisible && ShowPricesForm;

        public bool ShowPriceIsCustomerText => PriceIsCustomerTextVisible && ShowPricesForm;

        public bool ShowPricesForm { get; set; } = true;

        public NorrorelFilter<ListIngredientPricelist> PriceListFilter { get; set; }

        public Recipe Recipe { get; private set; }
        public bool SaveDeclaration { get; set; }
        /// <summary>
        /// DetermineListOfIngredientSettingRows appends to this list without clearing it.
        /// </summary>
        public List<ListOfIngredientSettingRow> ListOfIngredientSettingRows { get; set; } = new();

        private readonly bool _saveAnalysisSiteSpecific;
        private readonly bool _savePricesSiteSpecific;
        private readonly bool _customerSpecificEntity;

        /// <summary>
        /// General is offered only when not limited to overlay values. Site and customer modes are
        /// offered only when their lock is off or the user may ignore it. An invalid current
        /// selection is replaced only while the dropdown is enabled: SiteSpecific if that is
        /// preferred and offered, otherwise the first entry. An empty list gives null. For example,
        /// with overlay-only editing, a locked site analysis and no permission, the list is
        /// [CustomerSpecific], and a selected General becomes CustomerSpecific.
        /// </summary>
        public List<BestmixIngredientSaveAs> FillAnalysisModes(bool onlyEditOverlayValues)
        {
            var analysisModes = new List<BestmixIngredientSaveAs>();

            if (!onlyEditOverlayValues)
            {
                analysisModes.Add(BestmixIngredientSaveAs.General);
            }

            if (Ingredient.LockSiteAnalysis == false || ViewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis, false))
            {
                analysisModes.Add(BestmixIngredientSaveAs.SiteSpecific);
            }

            if (Ingredient.LockCustomerAnalysis == false || ViewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_IgnoreLockCustomerAnalysis, false))
            {
                analysisModes.Add(BestmixIngredientSaveAs.CustomerSpecific);
            }

            var analysisModeIsNotInList = !analysisModes.Exists(x => x.Name == SelectedAnalysisModeName);
            if (analysisModeIsNotInList && !IsAnalysisModeDropdownDisabled)
            {
                SelectedAnalysisModeName = _saveAnalysisSiteSpecific && analysisModes.Exists(x => x.Name == BestmixIngredientSaveAs.SiteSpecific.Name)
                                               ? BestmixIngredientSaveAs.SiteSpecific.Name
                                               : analysisModes.FirstOrDefault()?.Name;
            }

            return analysisModes;
        }

        /// <summary>
        /// An empty name resolves to SiteSpecific or General from the site-specific preference. Any
        /// name other than those two goes to the customer path, which changes flags only for
        /// CustomerSpecific. So a null or unknown name leaves all three flags as they were.
        /// </summary>
        public Task SetAnalysisMode(string arg)
        {
            if (arg == "")
            {
                arg = _saveAnalysisSiteSpecific ? BestmixIngredientSaveAs.SiteSpecific.Name : BestmixIngredientSaveAs.General.Name;
            }

            SelectedAnalysisModeName = arg;

            if (SelectedAnalysisModeName == BestmixIngredientSaveAs.General.Name)
            {
                AnalysisIsSiteLookupVisible = false;
                AnalysisIsCustomerLookupVisible = false;
                AnalysisIsCustomerTextVisible = false;
            }
            else if (SelectedAnalysisModeName == BestmixIngredientSaveAs.SiteSpecific.Name)
            {
                AnalysisIsSiteLookupVisible = true;
                AnalysisIsCustomerLookupVisible = false;
                AnalysisIsCustomerTextVisible = false;
            }
            else
            {
                SetAnalysisModeForCustomerSpecific();
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// If the entity is customer-specific and the ingredient has CustomerId -1, the customer is
        /// shown as fixed text. Otherwise a lookup is shown.
        /// </summary>
        private void SetAnalysisModeForCustomerSpecific()
        {
            if (SelectedAnalysisModeName == BestmixIngredientSaveAs.CustomerSpecific.Name)
            {
                AnalysisIsSiteLookupVisible = false;
                if (_customerSpecificEntity && Ingredient?.CustomerId == -1)
                {
                    AnalysisIsCustomerLookupVisible = false;
                    AnalysisIsCustomerTextVisible = true;
                }
                else
                {
                    // The lookup is prefilled from the working data set only when that set holds a
                    // customer (Id 0 or more). Otherwise the existing overlay customer is kept.
                    var workingDataSet = new WorkingDataSet(ViewModel.ClientContext);
                    if (workingDataSet.CustomerId >= 0)
                    {
                        CustomerForAnalysisOverlay = workingDataSet.Customer;
                    }

                    AnalysisIsCustomerLookupVisible = true;
                    AnalysisIsCustomerTextVisible = false;
                }
            }
        }

        /// <summary>
        /// Callback from the analysis site lookup; it only stores the choice.
        /// </summary>
        public Task OnSiteUpdated(ListSite site)
        {
            SiteForAnalysisOverlay = site;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Callback from the analysis customer lookup; it only stores the choice.
        /// </summary>
        public Task OnCustomerUpdated(ListCustomer customer)
        {
            CustomerForAnalysisOverlay = customer;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike FillAnalysisModes, this list starts from every mode and applies no lock or
        /// permission checks. Only General is dropped when editing overlay values alone. The
        /// fallback uses FirstOrDefault().Name without a null check, so the list must not end up
        /// empty.
        /// </summary>
        public List<BestmixIngredientSaveAs> FillPriceModes(bool onlyEditOverlayValues)
        {
            var priceModes = BestmixIngredientSaveAs.GetAll();

            if (onlyEditOverlayValues)
            {
                priceModes.Remove(BestmixIngredientSaveAs.General);
            }

            var priceModeIsNotInList = !priceModes.Exists(x => x.Name == SelectedPriceModeName);
            if (priceModeIsNotInList && !IsPriceModeDropdownDisabled)
            {
                SelectedPriceModeName = _savePricesSiteSpecific && priceModes.Exists(x => x.Name == BestmixIngredientSaveAs.SiteSpecific.Name)
                                            ? BestmixIngredientSaveAs.SiteSpecific.Name
                                            : priceModes.FirstOrDefault().Name;
            }

            return priceModes;
        }

        /// <summary>
        /// Only a Ration saved in part is replaced. The new analysis uses the given base but copies
        /// the ration's unit, base value, reference nutrient, density and concentrate analysis.
        /// Saving the entire ration or any other source leaves HasAnalysis unchanged.
        /// </summary>
        public void DetermineHasAnalysis(BestmixAnalysisBase analysisBase, bool saveEntireRation)
        {
            var ration = HasAnalysis as Ration;

            if (ration != null && !saveEntireRation)
            {
                HasAnalysis = new HasAnalysis(analysisBase, ration.PerBaseForAnalysisUnit, ration.AnalysisBaseValue, ration.ReferenceNutrientBase, ration.ReferenceNutrientId,
                                              ration.ReferenceNutrientValue, ration.Density, ration.ConcentrateAnalysis);
            }
        }

        /// <summary>
        /// Only a Ration with a concentrate recipe is replaced, by its concentrate nutrient
        /// constraints. In every other case the original constraints stay.
        /// </summary>
        public void DetermineNutrientConstraints()
        {
            var ration = HasNutrientConstraints as Ration;

            if (ration != null)
            {
                if (ration.ConcentrateRecipeId.HasValue)
                {
                    HasNutrientConstraints = new HasNutrientConstraints(ration.ConcentrateNutrientConstraints);
                }
            }
        }

        /// <summary>
        /// This mirrors SetAnalysisMode for the price flags, including how an empty, null or
        /// unknown name is handled.
        /// </summary>
        public Task SetPriceMode(string arg)
        {
            if (arg == "")
            {
                arg = _savePricesSiteSpecific ? BestmixIngredientSaveAs.SiteSpecific.Name : BestmixIngredientSaveAs.General.Name;
            }

            SelectedPriceModeName = arg;

            if (SelectedPriceModeName == BestmixIngredientSaveAs.General.Name)
            {
                PriceIsSiteLookupVisible = false;
                PriceIsCustomerLookupVisible = false;
                PriceIsCustomerTextVisible = false;
            }
            else if (SelectedPriceModeName == BestmixIngredientSaveAs.SiteSpecific.Name)
            {
                PriceIsSiteLookupVisible = true;
                PriceIsCustomerLookupVisible = false;
                PriceIsCustomerTextVisible = false;
            }
            else
            {
                SetPriceModeForCustomerSpecific();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike the analysis version, the customer lookup here is not prefilled from the working
        /// data set.
        /// </summary>
        private void SetPriceModeForCustomerSpecific()
        {
            if (SelectedPriceModeName == BestmixIngredientSaveAs.CustomerSpecific.Name)
            {
                PriceIsSiteLookupVisible = false;
                if (_customerSpecificEntity && Ingredient?.CustomerId == -1)
                {
                    PriceIsCustomerLookupVisible = false;
                    PriceIsCustomerTextVisible = true;
                }
                else
                {
                    PriceIsCustomerLookupVisible = true;
                    PriceIsCustomerTextVisible = false;
                }
            }
        }

        public Task OnPriceSiteUpdated(ListSite site)
        {
            SiteForPriceOverlay = site;
            return Task.CompletedTask;
        }

        public Task OnPriceCustomerUpdated(ListCustomer customer)
        {
            CustomerForPriceOverlay = customer;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Without a price list, checking the box marks the lookup as required, and unchecking it
        /// passes null to clear that failure. With a list selected, only the form visibility
        /// changes.
        /// </summary>
        public Task SavePriceCheckBoxChanged(bool isSavePriceChecked)
        {
            if (SelectedPriceList == null)
            {
                PriceListFieldLookup.SetFailureReason(isSavePriceChecked ? NorrorelTranslateToken.RequiredValue : null);
            }

            ShowPricesForm = isSavePriceChecked;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each non-null selection recomputes the lock. The lock is on when not creating
        /// customer-specific data, the list is general (CustomerId -1), and there is no ingredient
        /// or the ingredient belongs to a customer. For example, list CustomerId -1 with ingredient
        /// CustomerId 5 locks the dropdown and forces General, while ingredient CustomerId -1
        /// leaves it free. A null list is stored and the flags stay as they were.
        /// </summary>
        public Task SetSelectedPriceList(ListIngredientPricelist selectedPriceList)
        {
            SelectedPriceList = selectedPriceList;
            if (selectedPriceList != null)
            {
                IsPriceModeDropdownDisabled = !CreateCustomerSpecific && SelectedPriceList.CustomerId == -1 &&
                                              (Ingredient == null ||
                                               Ingredient.CustomerId !=
                                               -1);

                if (IsPriceModeDropdownDisabled)
                {
                    SetPriceMode(BestmixIngredientSaveAs.General.Name);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Both flags are set before the modes are forced to General, which hides every site and
        /// customer lookup. The mode setters do not check the flags themselves.
        /// </summary>
        public void DisableAnalysisAndPriceModeDropdown()
        {
            IsPriceModeDropdownDisabled = IsAnalysisModeDropdownDisabled = true;
            SetAnalysisMode(BestmixIngredientSaveAs.General.Name);
            SetPriceMode(BestmixIngredientSaveAs.General.Name);
        }

        /// <summary>
        /// Unlocking happens only with no price list or a general one, so a customer price list
        /// keeps both dropdowns locked. The modes stay General until changed again.
        /// </summary>
        public void EnableAnalysisAndPriceModeDropdown()
        {
            if (SelectedPriceList?.CustomerId == -1 || SelectedPriceList == null)
            {
                IsPriceModeDropdownDisabled = IsAnalysisModeDropdownDisabled = false;
            }
        }

        /// <summary>
        /// Recipe is set only when one was passed to the constructor. The code adds one row per
        /// layout component grouping in each label definition's settings, skipping groupings
        /// declared as declaration categories.
        /// </summary>
        public void DetermineListOfIngredientSettingRows()
        {
            foreach (var ingredientSettingsByWeighLabelDefinition in Recipe.ListIngredientsSettings)
            {
                foreach (var grouping in ingredientSettingsByWeighLabelDefinition.Collection
                                                                                 .Where(x => x.Settings.LabelingDeclareAsName !=
                                                                                             LayoutComponentDeclareAs.DeclarationCategories.Name))
                {
                    ListOfIngredientSettingRows.Add(new ListOfIngredientSettingRow(ingredientSettingsByWeighLabelDefinition.LabelDefinitionId,
                                                                                   ingredientSettingsByWeighLabelDefinition.DeclarationSetId,
                                                                                   ingredientSettingsByWeighLabelDefinition.AlternativeSetId,
                                                                                   grouping.LayoutComponentId));
                }
            }
        }

        /// <summary>
        /// A row is dropped when its layout component overrides the declaration set.
        /// </summary>
        public void FilterListOfIngredientSettingRows(Dictionary<int, LayoutComponent> layoutComponentById)
        {
            var listOfIngredientSettingRowsOverruled = new List<ListOfIngredientSettingRow>();
            foreach (var ingredientSettingRow in ListOfIngredientSettingRows)
            {
                var layoutComponent = layoutComponentById.GetValueForKey(ingredientSettingRow.LayoutComponentId);
                if (layoutComponent.LayoutSettingsComposition.OverwriteDeclarationSetId != null)
                {
                    listOfIngredientSettingRowsOverruled.Add(ingredientSettingRow);
                }
            }

            // Removal happens in a second loop because removing from ListOfIngredientSettingRows
            // while enumerating it would throw InvalidOperationException.
            foreach (var ingredientSettingRow in listOfIngredientSettingRowsOverruled)
            {
                ListOfIngredientSettingRows.Remove(ingredientSettingRow);
            }
        }

    }
}
