/*
 * Drives the edit screen for a product. It narrows the shared formula editor to the tabs and
 * functions a product may use, wires up the product status combo and adds toolbar actions that
 * only products have. Tab and function visibility combine user function permissions, feature flags
 * and the tab settings of the product master template, so a missing template hides every tab that
 * the template gates. When an entity is opened, OnAfterEntityOpened installs the validator, loads
 * approval role statuses and, if allowed, fills the status combo. The toolbar buttons start
 * wizards for post-processing, label creation and saving the product as an existing or new
 * ingredient; each wizard method checks its conditions again before acting and refreshes or opens
 * tabs when the wizard succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.EntityProcessing;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Wizard.CreateLabels;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient;
using Caliburn.Micro;
using Newtonsoft.Json;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Norrorel.Framework.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Products
{
    /// <summary>
    /// Reuses the view of the generic formula editor, so no product-specific view is bound; the
    /// parts returned by the Get...ViewModel factories below fill that shared view.
    /// </summary>
    [UseViewFrom(typeof(FormulaEditViewModel<>))]
    public class ProductEditViewModel : FormulaEditViewModel<Product>
    {
        /// <summary>
        /// Built once in the constructor and used for UseStatuses and UpdateIngredientDecriptions,
        /// while other members here build a fresh ApplicationSettings from ClientContext each time
        /// they need one.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Backing field for ShouldShowProductStatusControl, assigned from
        /// EnableProductStatusControlDisplay each time an entity is opened.
        /// </summary>
        private bool _shouldShowProductStatusControl;
        /// <summary>
        /// Assigned in OnAfterEntityOpened only when the status control is to be shown and stays
        /// null otherwise, a case SetSelectedItemForStatusComboFormContext checks for.
        /// </summary>
        private SelectFromComboFormContext _productStatusComboFormContext;

        /// <summary>
        /// Each tab flag needs both the function permission and a visible entry in the template's
        /// product tab settings; the null-conditional chain yields null when the template or any
        /// settings level is missing, and null == true is false, so the tab hides.
        /// </summary>
        public override bool IsParametersVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Parameters) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.Parameters.Name) == true;
        public override bool IsCompositionVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Composition) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.Composition.Name) == true;
        public override bool IsConsolidatedVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_ConsComposition) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.Consolidated.Name) == true;
        public override bool IsInternalConstraintsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_InternalConstraints) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.InternalConstraints.Name) == true;
        public override bool IsConsolidatedInternalConstraintsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_ConsInternalConstraints) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.ConsolidatedInternalConstraints.Name) == true;
        public override bool IsExternalConstraintsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_ExternalConstraints) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.ExternalConstraints.Name) == true;
        /// <summary>
        /// Tabs fixed to false are never shown for products, and each of their matching factory
        /// methods below returns null.
        /// </summary>
        public override bool IsSwingVisible => false;
        public override bool IsCostConstraintsVisible => false;
        public override bool IsNutrientDeviationVisible => false;
        /// <summary>
        /// GHS also needs its feature flag, checked before the permission and the template
        /// settings; servings, communication status and measures follow the same three-part
        /// pattern.
        /// </summary>
        public override bool IsGhsVisible => Permissions.HasFeature(BestmixFeature.GHS) && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Ghs) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.GHS.Name) == true;
        public override bool IsServingsVisible => Permissions.HasFeature(BestmixFeature.FoodOrPetFood) && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Serving) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.Servings.Name) == true;
        public override bool IsGeneralConstraintsVisible => false;
        public override bool IsAllergensVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Allergens) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.Allergens.Name) == true;
        public override bool IsClaimsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Claims) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.Claims.Name) == true;
        public override bool IsProductMastersVisible => false;
        /// <summary>
        /// Here the feature is tested after the permission; &amp;&amp; stops at the first false
        /// either way, so the order only changes which lookups run.
        /// </summary>
        public override bool IsDeclarationVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Declaration) && Permissions.HasFeature(BestmixFeature.UseDeclaration) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.Declaration.Name) == true;

        public override bool IsPackagingSetsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Packaging) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.Packaging.Name) == true;

        public override bool IsLoadingSheetVisible => false;
        public override bool IsFeedingSheetVisible => false;
        /// <summary>
        /// Communication status needs the ManageProducts feature, the same feature that
        /// post-processing and label creation require.
        /// </summary>
        public override bool IsProductCommunicationStatusVisible => Permissions.HasFeature(BestmixFeature.ManageProducts) && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_CommunicationStatus) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.CommunicationStatus.Name) == true;
        public override bool IsApprovalStatusVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_ApprovalStatus) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.ApprovalStatus.Name) == true;
        public override bool IsMeasuresVisible => Permissions.HasFeature(BestmixFeature.Food) && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Measures) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.Measures.Name) == true;
        public override bool IsLibraryVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Library) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.Library.Name) == true;
        public override bool IsLinksVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Links) && ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.Links.Name) == true;
        public override bool IsFrameworkVisible => false;

        /// <summary>
        /// ApplicationSettings is built from ClientContext here, so that context must be available
        /// once the base constructor has run; the tab manager is kept for the declaration part and
        /// for opening ingredient tabs after the save-as wizards.
        /// </summary>
        public ProductEditViewModel(FormulaOpenedFrom openedFrom, ITabManager tabManager) : base(openedFrom)
        {
            _applicationSettings = new ApplicationSettings(ClientContext);
            TabManager = tabManager;
        }

        /// <summary>
        /// Casts the shared template to the product type; a null template gives null, which the
        /// visibility flags above handle through their null-conditional access.
        /// </summary>
        public ProductMasterTemplate ProductMasterTemplate => (ProductMasterTemplate)FormulaRelatedTemplate;

        /// <summary>
        /// Also raises a change for StatusFormContext, because that property returns either the
        /// product combo or the empty context depending on this flag; setting an equal value raises
        /// nothing.
        /// </summary>
        private bool ShouldShowProductStatusControl
        {
            get => _shouldShowProductStatusControl;
            set
            {
                if (_shouldShowProductStatusControl == value)
                {
                    return;
                }

                _shouldShowProductStatusControl = value;
                NotifyOfPropertyChange(() => StatusFormContext);
                NotifyOfPropertyChange(() => ShouldShowProductStatusControl);
            }
        }

        /// <summary>
        /// The parameter part gets the controller and this editor, so it can reach both the shared
        /// formula state and this view model.
        /// </summary>
        public override FormulaParameterViewModel<Product> GetFormulaParameterViewModel() => new ProductParameterViewModel(Controller, this);

        /// <summary>
        /// The composition part is always built with FormulaOpenedFrom.Product rather than the
        /// value this editor was opened with, and the sharedFormula argument is not used.
        /// </summary>
        public override FormulaCompositionViewModel<Product> GetFormulaCompositionViewModel(ISharedFormula sharedFormula) => new ProductCompositionViewModel(Controller, FormulaOpenedFrom.Product);

        /// <summary>
        /// Chooses the header token. While Entity is null the busy token shows. For products
        /// created by substitution, a new entity gets the create label, then update access outside
        /// view mode gives the edit label, then read access gives the red view label, and otherwise
        /// an empty token is returned. All other products use the base header.
        /// </summary>
        public override NorrorelTranslateToken DisplayTokenWithEntityState
        {
            get
            {
                if (Entity == null)
                {
                    return NorrorelTranslateToken.BusyLoading;
                }

                if (Entity.CreatedBySubstitution)
                {
                    if (IsNewlyCreatedEntity)
                    {
                        return DisplayTokenWithEntityStateForCreateWithSubstitutionLabel;
                    }

                    if (HasAccessUpdate && !IsViewMode)
                    {
                        return DisplayTokenWithEntityStateForUpdateWithSubstitutionLabel;
                    }

                    return HasAccessRead ? DisplayTokenWithEntityStateForReadWithSubstitutionLabel : NorrorelTranslateToken.Empty;
                }

                return base.DisplayTokenWithEntityState;
            }
        }

        /// <summary>
        /// Runs after the base open logic, so the validator, approval statuses and status combo are
        /// built on the entity state the base call leaves; the sensitivity hydration runs last on
        /// every open.
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            Validator = new ProductValidator(this, ProductMasterTemplate, Wds.DataLanguageId);

            // Approval role statuses are fetched through an API function that takes a one-element
            // id list, and the JSON result replaces the entity's whole list.
            if (new ApplicationSettings(ClientContext).UseApprovalRoles)
            {
                var apiFunctionResult = await ExecuteFunction(ApiFunction.GetApprovalRoleStatusesByProductIds, Entity, new FunctionArgument().WithIntList(new[] { Entity.Id }), null);
                var approvalRoleStatuses = apiFunctionResult.Result.Json.FromJson<List<ProductApprovalRoleStatus>>();
                Entity.ApprovalRoleStatuses = approvalRoleStatuses;
            }

            // Setting the flag before the combo exists raises StatusFormContext while the old
            // combo, or null on the first open, is still in place; the
            // ProductStatusComboFormContext setter then raises it again with the new combo.
            ShouldShowProductStatusControl = EnableProductStatusControlDisplay();
            if (ShouldShowProductStatusControl)
            {
                ProductStatusComboFormContext = CreateStatusComboFormContext();

                // Only statuses of the product status subtype are requested; the list keeps those
                // the user may update, ordered by Sequence, and each one becomes a combo item of
                // id, list value and display value.
                var filter = ApiFilter.ForField("DomainSubTypeName", BestmixStatusType.ProductStatus.Name);
                var values = (await ApiClient.GetListObjects<ListStatus>(filter))
                    .Where(x => x.HasUpdatePermission)
                    .OrderBy(x => x.Sequence)
                    .Select(x => new ComboFormItem(x.Id, x.ValueOnList, x.DisplayValue))
                    .ToList();
                // When the product has no StatusId, -1 is passed as the id to select.
                await ProductStatusComboFormContext.SetItems(values, Entity.StatusId ?? -1);
            }

            await new FormulaHydrateSensitivityInformationHelper(new BestmixSharedBusinessServices(SharedBusinessServices)).HydrateSensitivityInformation(Entity);
        }

        /// <summary>
        /// Also raises StatusFormContext, because a newly assigned combo reaches the view through
        /// that property, and only while ShouldShowProductStatusControl is true.
        /// </summary>
        public SelectFromComboFormContext ProductStatusComboFormContext
        {
            get => _productStatusComboFormContext;
            set
            {
                if (Equals(_productStatusComboFormContext, value))
                {
                    return;
                }

                _productStatusComboFormContext = value;
                NotifyOfPropertyChange(() => StatusFormContext);
                NotifyOfPropertyChange(() => ProductStatusComboFormContext);
            }
        }

        /// <summary>
        /// The enabled check is a lambda, so it is evaluated on each query and follows later
        /// changes of view mode or access; picking an item writes its id straight into
        /// Entity.StatusId and completes with true.
        /// </summary>
        private SelectFromComboFormContext CreateStatusComboFormContext()
        {
            return new SelectFromComboFormContext(() => !IsViewMode && HasAccessUpdate)
            {
                // Standard settings:
                ComboBoxTitle = BestmixDomainType.Status.TranslateToken,

                // Selection attempt for standard combo item options: (Optional)
                OnItemSelectionAttempt = selectedStatus =>
                {
                    Entity.StatusId = selectedStatus.Id;
                    return Task.FromResult(true);
                }
            };
        }

        /// <summary>
        /// Returns true only when statuses are switched on in the application settings, the
        /// template's intermediate screen settings contain a Status field that is visible in edit,
        /// and the editor was not opened from a formula or a sub-recipe. Example: UseStatuses true,
        /// Status visible and opened from Product gives true; the same settings opened from
        /// ManageSubRecipe give false.
        /// </summary>
        private bool EnableProductStatusControlDisplay()
        {
            if (!_applicationSettings.UseStatuses)
            {
                return false;
            }

            // FirstOrDefault takes the first matching entry, so any later duplicate Status entry
            // is ignored.
            var intermediateScreenStatusProperty = ProductMasterTemplate.TemplateSettings.ProductIntermediateScreenSettings.FirstOrDefault(x => x.PropertyName == FormulaFormFieldKey.Status.Name);

            if (intermediateScreenStatusProperty == null || !intermediateScreenStatusProperty.IsVisibleEdit)
            {
                return false;
            }

            return !(FormulaOpenedFrom == FormulaOpenedFrom.Formula || FormulaOpenedFrom == FormulaOpenedFrom.ManageSubRecipe);
        }

        /// <summary>
        /// Callback handed to the general tab so that a status chosen there is mirrored into the
        /// combo; it does nothing before the combo exists, and a null status makes it select
        /// int.MinValue.
        /// </summary>
        private Task SetSelectedItemForStatusComboFormContext(ListStatus selectedStatus)
        {
            if (ProductStatusComboFormContext == null)
            {
                return Task.CompletedTask;
            }

            ProductStatusComboFormContext.SetSelectedItem(selectedStatus?.Id ?? int.MinValue);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The general part receives the status-mirroring callback, which links it to the combo
        /// built in OnAfterEntityOpened.
        /// </summary>
        public override FormulaGeneralViewModel<Product> GetFormulaGeneralViewModel()
        {
            return new FormulaGeneralViewModel<Product>(FormulaOpenedFrom, SetSelectedItemForStatusComboFormContext);
        }

        public override FormulaConsolidatedCompositionViewModel<Product> GetFormulaConsolidatedCompositionViewModel()
        {
            // The composition grid settings come from the shared template and are converted to
            // composition grid field keys by the helper.
            return new ProductConsolidatedCompositionViewModel(Controller, TemplateSettingsHelper.GetCompositionGridSettings<FormulaCompositionGridFieldKey>(FormulaRelatedTemplate.CompositionGridSettings), FormulaOpenedFrom.Product);
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaInternalConstraintsViewModel()
        {
            return new ProductInternalConstraintsViewModel(Controller, FormulaOpenedFrom.Product);
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaConsolidatedInternalConstraintsViewModel()
        {
            return new ProductConsolidatedInternalConstraintsViewModel(Controller, FormulaOpenedFrom.Product);
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaExternalConstraintsViewModel()
        {
            // External constraints receive RecipeSwingHelper even though the swing tab itself is
            // switched off for products.
            return new ProductExternalConstraintsViewModel(Controller, FormulaOpenedFrom.Product, RecipeSwingHelper);
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaSwingViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaCostConstraintsViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaNutrientDeviationViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaGhsViewModel()
        {
            return new ProductGhsViewModel();
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaServingsViewModel()
        {
            return new FormulaServingsViewModel<Product>();
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaAllergensViewModel()
        {
            return new ProductAllergensViewModel();
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaClaimsViewModel()
        {
            return new ProductClaimsViewModel();
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaProductMastersViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaDeclarationViewModel()
        {
            // The declaration part gets the tab manager; ShowCreateLabelWizard reloads its labels
            // after a label wizard succeeds, as long as the part is of this type.
            return new ProductDeclarationViewModel(TabManager);
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaPackagingSetsViewModel()
        {
            return new ProductPackagingSetsViewModel(Controller);
        }

        public override FormulaLoadingSheetViewModel<Product> GetFormulaLoadingSheetViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaGeneralConstraintsViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaFeedingSheetViewModel()
        {
            return null;
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaCommunicationStatusViewModel()
        {
            return new ProductCommunicationStatusViewModel(Controller);
        }

        public override EditViewModelPartBase<Product> GetMeasuresViewModel() => new MeasuresViewModel<Product>(false, false);

        public override FormulaEditViewModelPartBase<Product> GetFormulaLibraryValuesViewModel()
        {
            // Library values use the formula grid user-setting key together with the product
            // origin.
            return new ProductLibraryValuesViewModel(UserSettingKey.Formula_LibraryValuesGrid, LibraryValuesViewModel.ViewModelOrigin.Product);
        }

        public override FormulaEditViewModelPartBase<Product> GetFormulaLinkValuesViewModel()
        {
            return new FormulaLinkValuesViewModel<Product>();
        }

        /// <summary>
        /// The approval status part calls OnApprovalStatusChanged on each change, which marks the
        /// entity dirty and recomputes its overall status.
        /// </summary>
        public override ProductApprovalStatusViewModel GetProductApprovalStatusViewModel()
        {
            return new ProductApprovalStatusViewModel(OnApprovalStatusChanged);
        }

        public override FormulaEditViewModelPartBase<Product> GetFrameworkViewModel()
        {
            return null;
        }

        /// <summary>
        /// Hands out SelectFromComboFormContext.Empty instead of the combo when the control is
        /// hidden, so the view always gets a context object to bind while the flag is false.
        /// </summary>
        public override SelectFromComboFormContext StatusFormContext => ShouldShowProductStatusControl ? ProductStatusComboFormContext : SelectFromComboFormContext.Empty;

        /// <summary>
        /// Optimisation, equation, control, snapshot, reference and parametric functions are off
        /// for products, and customer values and the overview report are off as well; item reports,
        /// price comparison, price display and result parameter management follow their product
        /// function permissions.
        /// </summary>
        protected override bool HasFunctionOptimize => false;

        protected override bool HasFunctionRootOptimization => false;
        protected override bool HasFunctionOptimizeWithCostConstraints => false;
        protected override bool HasFunctionRequirementsEquation => false;
        protected override bool HasFunctionEvaluationEquation => false;
        protected override bool HasFunctionFinancialEquation => false;
        protected override bool HasFunctionNutrientControl => false;
        protected override bool HasFunctionAllergenControl => false;
        protected override bool HasFunctionClaimControl => false;
        protected override bool HasFunctionItemReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ItemReport);
        protected override bool HasFunctionOverviewReport => false;
        public override bool HasFunctionCustomerValues => false;
        protected override bool HasFunctionSnapshotComparison => false;
        protected override bool HasFunctionTakeSnapshot => false;
        protected override bool HasFunctionSetReference => false;
        protected override bool HasFunctionShowReference => false;
        protected override bool HasFunctionResetReference => false;
        protected override bool HasFunctionRestoreReference => false;
        protected override bool HasFunctionOptimizationParametrics => false;
        protected override bool HasFunctionEvaluationParametrics => false;
        protected override bool HasFunctionPriceComparison => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_Pricecomparison);
        protected override bool HasFunctionShowResultParameters => false;
        protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices);
        protected override bool HasFunctionManageResultParameterValues => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterValues);
        protected override bool HasFunctionManageResultParameterTargets => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterTargets);
        protected override bool HasFunctionManageResultParameterMinMax => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterMinMax);

        /// <summary>
        /// Post-processing and label creation also need the ManageProducts feature; these flags are
        /// not overrides and are read only by this class's buttons and wizard methods.
        /// </summary>
        protected bool HasFunctionPostProcessing => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_PostProcessing) && Permissions.HasFeature(BestmixFeature.ManageProducts);
        protected bool HasFunctionCreateLabel => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_CreateLabel) && Permissions.HasFeature(BestmixFeature.ManageProducts);

        protected bool HasFunctionProductionParameters => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ProductionParameters);
        /// <summary>
        /// Approve and reject each follow their own product permission.
        /// </summary>
        protected override bool HasFunctionApprove => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_Approve);
        protected override bool HasFunctionReject => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_Reject);

        /// <summary>
        /// Decides whether the save-as-ingredient button is added at all and is checked again
        /// inside both save methods.
        /// </summary>
        protected bool HasFunctionSaveAsIngredient => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_SaveAsIngredient);

        /// <summary>
        /// Decides whether the save-as-ingredient button is enabled, apart from the permission that
        /// decides whether it is added; read-only users get it disabled.
        /// </summary>
        public bool HasAccessSaveAsIngredient => !Permissions.IsReadOnlyUser;

        /// <summary>
        /// Replaces the base settings load without reading any user setting: automatic evaluation
        /// and financial equations are always off for products.
        /// </summary>
        protected override void GetUserSettings()
        {
            AutomaticRunEvaluationEquation = false;
            AutomaticRunFinancialEquation = false;
        }

        /// <summary>
        /// Lists the product master of each included sub-product followed by the product's own
        /// master; duplicates are kept, and the returned task is already complete.
        /// </summary>
        protected override Task<IEnumerable<ListProductMaster>> GetProductMasters()
        {
            var includedRecipeProductMasters = Entity.IncludedSubProducts.Select(x => x.ProductMaster).Append(Entity.ProductMaster);
            return Task.FromResult(includedRecipeProductMasters);
        }

        public override List<NorrorelFormTemplateSetting> GetPropertySettings()
        {
            // Form field settings come from the template's intermediate screen settings, the same
            // list that EnableProductStatusControlDisplay searches for the Status field.
            return TemplateSettingsHelper.GetFormTemplateSettingsForEdit<FormulaFormFieldKey>(ProductMasterTemplate.TemplateSettings.ProductIntermediateScreenSettings, BestmixDomainType.Product);
        }

        /// <summary>
        /// Opens the tab named by the template's DefaultTabName, and opens the general tab instead
        /// when the named tab is hidden. Example: DefaultTabName Claims with IsClaimsVisible false
        /// activates the general part. A name that matches no case falls through the switch and
        /// activates nothing.
        /// </summary>
        protected override async Task ActivateDefaultTab()
        {
            switch (ProductMasterTemplate.TemplateSettings.ProductTabSettings.DefaultTabName)
            {
                // The general tab has no visibility flag, so it is activated without a check.
                case "General":
                    await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    break;
                case "Parameters":
                    if (IsParametersVisible)
                    {
                        await ActivateItemAsync(FormulaParameterViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "Composition":
                    if (IsCompositionVisible)
                    {
                        await ActivateItemAsync(FormulaCompositionViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "Consolidated":
                    if (IsConsolidatedVisible)
                    {
                        await ActivateItemAsync(FormulaConsolidatedCompositionViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "InternalConstraints":
                    if (IsInternalConstraintsVisible)
                    {
                        await ActivateItemAsync(FormulaInternalConstraintsViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "ConsolidatedInternalConstraints":
                    if (IsConsolidatedInternalConstraintsVisible)
                    {
                        await ActivateItemAsync(FormulaConsolidatedInternalConstraintsViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "ExternalConstraints":
                    if (IsExternalConstraintsVisible)
                    {
                        await ActivateItemAsync(FormulaExternalConstraintsViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "GHS":
                    if (IsGhsVisible)
                    {
                        await ActivateItemAsync(FormulaGhsViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "Servings":
                    if (IsServingsVisible)
                    {
                        await ActivateItemAsync(FormulaServingsViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "CommunicationStatus":
                    if (IsProductCommunicationStatusVisible)
                    {
                        await ActivateItemAsync(FormulaCommunicationStatusViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "ApprovalStatus":
                    if (IsApprovalStatusVisible)
                    {
                        await ActivateItemAsync(ProductApprovalStatusViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "Allergens":
                    if (IsAllergensVisible)
                    {
                        await ActivateItemAsync(FormulaAllergensViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }
                    break;
                case "Claims":
                    if (IsClaimsVisible)
                    {
                        await ActivateItemAsync(FormulaClaimsViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }
                    break;
                case "Declaration":
                    if (IsDeclarationVisible)
                    {
                        await ActivateItemAsync(FormulaDeclarationViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "Measures":
                    if (IsMeasuresVisible)
                    {
                        await ActivateItemAsync(MeasuresViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "Library":
                    if (IsLibraryVisible)
                    {
                        await ActivateItemAsync(FormulaLibraryValuesViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "Links":
                    if (IsLinksVisible)
                    {
                        await ActivateItemAsync(FormulaLinkValuesViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
                case "Packaging":
                    if (IsPackagingSetsVisible)
                    {
                        await ActivateItemAsync(FormulaPackagingSetsViewModel, CancellationToken.None);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaGeneralViewModel, CancellationToken.None);
                    }

                    break;
            }
        }

        /// <summary>
        /// Base buttons are added first. Product buttons then go into numbered groups:
        /// post-processing (F6) and create label (Ctrl+F6) into group 40, production parameters
        /// into group 100, and save as ingredient (F12) into group 10.
        /// </summary>
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
            // Skipped when the editor was opened from another entity, as the label and ingredient
            // buttons are; the button is enabled only while EnableButtons is true.
            if (!IsOpenedFromOtherEntity && HasFunctionPostProcessing)
            {
                var ppButton = new NorrorelMenuButton(BestmixToken.UILabel_PostProcessing, BestmixImage.PostProcessing
                    , CommandBuilder.CreateAsync(ShowProductPostProcessingWizard, null, Key.F6, ModifierKeys.None, true), () => EnableButtons, priority: 150);
                buttonGroupsCollection.AddToSpecificGroup(40, ppButton);
            }

            if (HasFunctionProductionParameters)
            {
                // Unlike the other product buttons this one is added even when the editor was
                // opened from another entity; the creator builds a configuration button for
                // production properties with the site as detail type, and its enabled check always
                // returns true.
                var creator = new ConfigurationButtonCreator();
                var button = creator.CreateNewButtonForDetailMainTypeWithImmediateProcessing(
                    this, BestmixDomainType.Product, BestmixImage.ProductionParameters,
                    BestmixDomainType.Site, null, BestmixConfigurationCustomType.ProductionProperties, () => true);
                button.Priority = 230;
                buttonGroupsCollection.AddToSpecificGroup(100, button);
            }

            if (!IsOpenedFromOtherEntity && HasFunctionCreateLabel)
            {
                var createLabelButton = new NorrorelMenuButton(BestmixToken.Button_CreateProductLabel, BestmixImage.Label,
                    CommandBuilder.CreateAsync(ShowCreateLabelWizard, null, Key.F6, ModifierKeys.Control, true), () => EnableButtons, priority: 151);
                buttonGroupsCollection.AddToSpecificGroup(40, createLabelButton);
            }

            if (!IsOpenedFromOtherEntity && HasFunctionSaveAsIngredient)
            {
                // The command can run only while CanSave holds and the button is enabled by
                // HasAccessSaveAsIngredient; both save methods are handed to
                // OpenSaveAsIngredientModalScreen together with the label token.
                var saveAsIngredientButton = new NorrorelMenuButton(BestmixToken.UiLabel_SaveAsIngredient, BestmixImage.SaveProductAsIngredient,
                    CommandBuilder.CreateAsync(() => OpenSaveAsIngredientModalScreen(SaveAsExistingIngredient, SaveAsNewIngredient, BestmixToken.UiLabel_SaveAsIngredient)
                        , () => CanSave, Key.F12, ModifierKeys.None, true), () => HasAccessSaveAsIngredient, priority: 45);
                buttonGroupsCollection.AddToSpecificGroup(10, saveAsIngredientButton);
            }
        }

        /// <summary>
        /// Runs the wizard that writes the product's customer, allergens, claims, material
        /// constraints, composition, analysis and, when prices are shown, prices into an ingredient
        /// the user chooses. A previously linked ingredient is preselected only when the user can
        /// read both it and its template. Analysis and price defaults point at the product's site
        /// and customer only where the user may create the matching overlays.
        /// </summary>
        private async Task SaveAsExistingIngredient()
        {
            // First check whether "save as ingredient" is possible.
            // If not, return to the caller.
            if (!HasFunctionSaveAsIngredient)
            {
                return;
            }

            // Determine the previously selected "existing ingredient"-result 
            ListIngredient saveAsIngredient = null;

            // All three checks are needed, because the id alone does not show that the linked
            // ingredient and its template are readable; otherwise the select page starts without a
            // preselection.
            if (Entity.SaveAsIngredientId != null && Entity.SaveAsIngredient.HasReadPermission && Entity.SaveAsIngredient.IngredientTemplate.HasReadPermission)
            {
                saveAsIngredient = Entity.SaveAsIngredient;
            }
            // End of determining the previously selected "existing ingredient"-result 
            var saveAnalysisSiteSpecific = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SaveAnalysisSiteSpecific.Name).FromJson<bool?>() ?? false;
            // Both site-specific flags come from user settings stored as JSON; a missing or null
            // value counts as false.
            var savePricesSiteSpecific = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SavePricesSiteSpecific.Name).FromJson<bool?>() ?? false;
            var recipeSite = Entity.Site;
            var recipeCustomer = Entity.HasCustomer ? Entity.Customer : null;

            // Each of the four flags asks whether the user may create the given overlay domain
            // type for that site or customer id; both customer flags are false when the product
            // has no customer, so the matching defaults below become null.
            var useAnalysisForSite = Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(recipeSite, BestmixDomainType.IngredientSiteOverlay, nameof(Bestmix.Domain.DomainObjectInterfaces.IHasSiteId.SiteId), recipeSite.Id.ToString(), EntityPermission.Create);
            var useAnalysisForCustomer = recipeCustomer != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(recipeCustomer, BestmixDomainType.IngredientCustomerOverlay, nameof(IHasCustomerId.CustomerId), recipeCustomer.Id.ToString(), EntityPermission.Create);

            var usePricesForSite = Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(recipeSite, BestmixDomainType.IngredientPricelistSiteOverlay, nameof(Bestmix.Domain.DomainObjectInterfaces.IHasSiteId.SiteId), recipeSite.Id.ToString(), EntityPermission.Create);
            var usePricesForCustomer = recipeCustomer != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(recipeCustomer, BestmixDomainType.IngredientPricelistCustomerOverlay, nameof(IHasCustomerId.CustomerId), recipeCustomer.Id.ToString(), EntityPermission.Create);

            ListSite defaultSiteForAnalysis = useAnalysisForSite ? recipeSite : null;
            ListCustomer defaultCustomerForAnalysis = useAnalysisForCustomer ? recipeCustomer : null;
            ListSite defaultSiteForPrices = usePricesForSite ? recipeSite : null;
            ListCustomer defaultCustomerForPrices = usePricesForCustomer ? recipeCustomer : null;

            // True only when a linked ingredient exists and its CustomerId is not -1. Example:
            // with no linked ingredient the first test compares null with -1 and gives true, but
            // the null test then makes the result false.
            var customerSpecific = Entity.SaveAsIngredient?.CustomerId != -1 && Entity.SaveAsIngredient != null;

            // The shared state is passed to every wizard page; here it starts without an
            // ingredient, and the helper flag after the site id is false where the new-ingredient
            // path passes true.
            var sharedState = new SharedIngredient
            {
                SaveAsIngredientHelper = new SaveAsIngredientHelper(
                    this,
                    Entity.Site,
                    Entity.Site,
                    Entity.Customer,
                    saveAnalysisSiteSpecific,
                    savePricesSiteSpecific,
                    true,
                    Entity.VisualTotalPriceOnProduct,
                    Entity,
                    Entity,
                    Entity.IngredientPricelist,
                    Entity.SiteId,
                    false,
                    customerSpecific,
                    Entity.Id,
                    "",
                    ""
                )
            };
            // For analysis (can be re-used in prices)
            var product = Entity;
            // Set when product has been replaced by the recalculated result, so the price step
            // below skips its clone.
            var useRecalculatedAnalysis = false;
            if (Entity.UseAnalysisOptionName == BestmixProductMasterUseOption.Recalculated.Name)
            {
                product = await new FormulaHelper(new BestmixSharedBusinessServices(SharedBusinessServices)).RecalculateAnalysisForProduct(product);
                useRecalculatedAnalysis = true;
            }

            // Built before the page list so that the prices page can later be given this page's
            // SaveAnalysis value.
            var saveAsIngredientAnalysisPage = new SaveAsIngredientAnalysisViewModel(sharedState, Entity.SiteId, defaultSiteForAnalysis, defaultCustomerForAnalysis, saveAnalysisSiteSpecific, false, customerSpecific, product);

            var wizardPages = new List<IWizardPageViewModel>()
            {
                new SaveAsSelectIngredientPageViewModel(
                    sharedState
                    , saveAsIngredient
                    , product.CustomerId
                    , product.AllergenValues
                    , product.ClaimValues
                    , product.MaterialConstraints
                    , product.Composition
                    , product.EvaporationFactor
                    , product.InclusionRate
                ),

                saveAsIngredientAnalysisPage
            };

            // Only update prices if feature EX has been graded to the user
            if (ShowPrices)
            {
                // If prices must be recalculated and analysis is used from 'Calculation'-tab  
                if (Entity.UsePriceOptionName == BestmixProductMasterUseOption.Recalculated.Name)
                {
                    // I.C.W. recalculated analysis, clone the product and reset all prices 
                    if (!useRecalculatedAnalysis)
                    {
                        // Without a prior recalculation, product still refers to Entity, so it is
                        // cloned before its prices are cleared and recalculated; otherwise those
                        // steps would change the open product itself.
                        product = product.Clone();
                        useRecalculatedAnalysis = true;
                    }

                    // Remove prices from the formula
                    product.Prices = null;

                    // Price data is reloaded from the price list before prices are calculated, so
                    // the calculation sees the reloaded data.
                    var helper = new FormulaCalculatePricesHelper(new BestmixSharedBusinessServices(SharedBusinessServices));
                    await helper.UpdatePriceData(product, alwaysUsePricesFromPricelist: true);
                    await helper.CalculatePrices(product, true, false, true, true, true, false);
                }

                // The prices page reads totals, price list and site from product, which may be the
                // recalculated or cloned object, and is bound to the analysis page's SaveAnalysis
                // value.
                var pricesWizardPage = new SaveAsIngredientPricesFinisherViewModel(sharedState, false,
                    product.VisualTotalPriceOnProduct, defaultSiteForPrices,
                    defaultCustomerForPrices, product, product.IngredientPricelist, savePricesSiteSpecific,
                    product.SiteId, customerSpecific,
                    saveAsIngredientAnalysisPage.SaveAnalysis);

                wizardPages.Add(pricesWizardPage);
            }

            // The title combines the translated domain type name and the product's display value;
            // the window size is kept per user, with 1200 by 600 as the default.
            var wizardSettings = new WizardSettings(
                BestmixToken.UILabel_SaveAsIngredientTitle.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), Entity.DisplayValue),
                BestmixImage.SaveRecipeAsIngredient,
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.WizardSaveAsIngredient, defaultwidth: 1200, defaultheight: 600),
                UserSettingKey.WizardProgressBarIsCollapsed);

            var wizardContext = new WizardContext(wizardPages, wizardSettings);
            // Any working copy held by the shared ingredient is closed whatever the dialog result,
            // before the result is looked at.
            var dialogResult = await DialogProvider.ShowWizard(wizardContext, this);
            if (sharedState.Ingredient is { WorkingCopyId: not 0 })
            {
                await ApiClient.Close(sharedState.Ingredient);
            }

            if (dialogResult)
            {
                var ingredient = sharedState.Ingredient;
                // The link back to the ingredient is set only when the user may create on this
                // product and no link exists yet.
                if (Permissions.HasDataPermission(Entity, EntityPermission.Create))
                {
                    if (Entity.SaveAsIngredientId == null)
                    {
                        Entity.SaveAsIngredientId = ingredient.Id;
                    }
                }

                // If the ingredient already has an open editor tab, that tab is selected and
                // refreshed; otherwise a new ingredient editor is opened and loaded by id.
                IEditViewModel vm = (IEditViewModel)TabManager.GetEditTab(typeof(Ingredient), ingredient.Id);
                if (vm != null)
                {
                    //select tab
                    await TabManager.OpenTab(vm, null, int.MinValue);
                    await vm.RefreshData(false, true);
                }
                else
                {
                    vm = new IngredientEditViewModel { TabManager = TabManager };
                    await TabManager.OpenTab(vm, NorrorelDomainType.GetByType<Ingredient>(), ingredient.Id);
                    await vm.OpenEntity(ingredient.Id);
                }
            }
        }

        /// <summary>
        /// Creates a new ingredient from the product and runs the wizard that fills its template,
        /// fields, analysis and, when prices are shown, prices. The customer permission check runs
        /// before the function check, so a user without customer rights gets the message even when
        /// the function is off. On success the working copy's id is copied back, the copy is closed
        /// and the new ingredient opens; on cancel only the working copy is closed.
        /// </summary>
        private async Task SaveAsNewIngredient(bool isCustomerSpecific, bool isCustomerReadonly)
        {
            // The working customer is read from the list object cache for Wds.CustomerId and is
            // used both for the permission check and for the warning text.
            var workingCustomer = ApiClient.ListObjectCache.Get<ListCustomer>(Wds.CustomerId, createBlockBySecurityIfNotFound: true);

            if (isCustomerSpecific && !CanUserCreateEntityWithSpecificCustomer(Wds.CustomerId, workingCustomer))
            {
                await Task.FromResult(DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoCreatePermissionsForSpecificCustomer.WithParams(workingCustomer.Code, workingCustomer.DescriptionOrNoDescription), BestmixToken.MsgBox_NoPermissions, MsgBoxButton.OK, MsgBoxImage.Warning));
                return;
            }
            // Check whether "save as ingredient" is possible.
            // If not, return to the caller.
            if (!HasFunctionSaveAsIngredient)
            {
                return;
            }
            // Determine customerValue
            var customerValue = -1;

            // customerValue stays -1 for a general ingredient. For a customer-specific one the
            // product's own customer wins and the customer field is made editable; otherwise
            // Wds.CustomerId is used, or 0 when that is -1 or below. Example: product customer -1
            // and Wds.CustomerId 12 gives 12.
            if (isCustomerSpecific)
            {
                if (Entity.CustomerId != -1)
                {
                    customerValue = Entity.CustomerId;
                    isCustomerReadonly = false;
                }
                else
                {
                    if (Wds.CustomerId <= -1)
                    {
                        customerValue = 0;
                    }
                    else
                    {
                        customerValue = Wds.CustomerId;
                    }
                }
            }

            // The filter is built from the product's customer, not from customerValue.
            var customerFilter = CreateCustomerFilterForSaveAsNewIngredient(Entity.CustomerId);

            //Create ingredient
            var createArguments = new ApiFunctionWithArgumentCollection(
                new ApiFunctionWithArgument(NorrorelApiFunction.SetCode, new FunctionArgument() { String = Entity.Code }),
                new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument() { String = nameof(IHasCustomerId.CustomerId), Int = customerValue }));
            // Code and customer foreign key go in as a chained function argument, so both are
            // applied within the create call itself.
            var ingredient = await ApiClient.Create<Ingredient>(createArguments.ComposeChainedFunctionArgument());
            //End create ingredient

            if (_applicationSettings.UpdateIngredientDecriptions)
            {
                ingredient.Description = Entity.Description;
                ingredient.ExtendedDescription = Entity.ExtendedDescription;
            }

            // Empty allergen entries are dropped before cloning, and each remaining value then has
            // its status transformed by AllergenHelper.
            ingredient.AllergenValues = new AllergensCollection(Entity.AllergenValues.WithoutEmpty().Clone());
            ingredient.AllergenValues.ForEach(AllergenHelper.TransformStatusToPresentAndCC);

            ingredient.ClaimValues = ClaimHelper.GetIngredientClaimValues(Entity.ClaimValues);
            // Material constraints, composition, evaporation factor and inclusion rate are handed
            // to the cocktail enzyme helper together with the new ingredient.
            SaveAsIngredientCocktailEnzymeHelper.UpdateCocktailEnzyme(Entity.MaterialConstraints, Entity.Composition, Entity.EvaporationFactor, Entity.InclusionRate, ingredient);
            var saveAnalysisSiteSpecific = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SaveAnalysisSiteSpecific.Name).FromJson<bool?>() ?? false;
            var savePricesSiteSpecific = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SavePricesSiteSpecific.Name).FromJson<bool?>() ?? false;
            var recipeSite = Entity.Site;
            var recipeCustomer = Entity.HasCustomer ? Entity.Customer : null;

            var useAnalysisForSite = Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(recipeSite, BestmixDomainType.IngredientSiteOverlay, nameof(Bestmix.Domain.DomainObjectInterfaces.IHasSiteId.SiteId), recipeSite.Id.ToString(), EntityPermission.Create);
            var useAnalysisForCustomer = recipeCustomer != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(recipeCustomer, BestmixDomainType.IngredientCustomerOverlay, nameof(IHasCustomerId.CustomerId), recipeCustomer.Id.ToString(), EntityPermission.Create);

            var usePricesForSite = Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(recipeSite, BestmixDomainType.IngredientPricelistSiteOverlay, nameof(Bestmix.Domain.DomainObjectInterfaces.IHasSiteId.SiteId), recipeSite.Id.ToString(), EntityPermission.Create);
            var usePricesForCustomer = recipeCustomer != null && Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(recipeCustomer, BestmixDomainType.IngredientPricelistCustomerOverlay, nameof(IHasCustomerId.CustomerId), recipeCustomer.Id.ToString(), EntityPermission.Create);

            ListSite defaultSiteForAnalysis = useAnalysisForSite ? recipeSite : null;
            ListCustomer defaultCustomerForAnalysis = useAnalysisForCustomer ? recipeCustomer : null;
            ListSite defaultSiteForPrices = usePricesForSite ? recipeSite : null;
            ListCustomer defaultCustomerForPrices = usePricesForCustomer ? recipeCustomer : null;

            // For analysis (can be re-used in prices)
            var product = Entity;
            var useRecalculatedAnalysis = false;
            if (Entity.UseAnalysisOptionName == BestmixProductMasterUseOption.Recalculated.Name)
            {
                product = await new FormulaHelper(new BestmixSharedBusinessServices(SharedBusinessServices)).RecalculateAnalysisForProduct(product);
                useRecalculatedAnalysis = true;
            }

            // Unlike the existing-ingredient path, the shared state starts with the freshly
            // created ingredient, and the helper receives true and isCustomerSpecific in the two
            // flag slots after the site id.
            var sharedState = new SharedIngredient(ingredient, new SaveAsIngredientHelper(
                this,
                Entity.Site,
                Entity.Site,
                Entity.Customer,
                saveAnalysisSiteSpecific,
                savePricesSiteSpecific,
                true,
                Entity.VisualTotalPriceOnProduct,
                Entity,
                Entity,
                Entity.IngredientPricelist,
                Entity.SiteId,
                true,
                isCustomerSpecific,
                Entity.Id,
                "",
                ""
            ));

            var saveAsIngredientAnalysisPage = new SaveAsIngredientAnalysisViewModel(sharedState, Entity.SiteId, defaultSiteForAnalysis, defaultCustomerForAnalysis, saveAnalysisSiteSpecific, true, isCustomerSpecific, product);

            // The template page limits templates by a permission version set holding either the
            // customer or the general version; the fields page gets the customer filter and the
            // read-only flag decided above.
            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectIngredientTemplateViewModel(ingredient, new HashSet<string> { isCustomerSpecific ? PermissionVersions.HasCustomerPermissionVersion.Customer.Name : PermissionVersions.HasCustomerPermissionVersion.General.Name }),
                new ChangeNewIngredientFieldsViewModel(ingredient, customerFilter, IngredientFormOrigin.SaveAsNew, isCustomerSpecific, isCustomerReadonly),
                saveAsIngredientAnalysisPage
            };

            // Only update prices if feature EX has been graded to the user
            if (ShowPrices)
            {
                // If prices must be recalculated and analysis is used from 'Calculation'-tab  
                if (Entity.UsePriceOptionName == BestmixProductMasterUseOption.Recalculated.Name)
                {
                    // I.C.W. recalculated analysis, clone the product and reset all prices 
                    if (!useRecalculatedAnalysis)
                    {
                        product = product.Clone();
                        useRecalculatedAnalysis = true;
                    }

                    // Remove prices from the formula
                    product.Prices = null;

                    var helper = new FormulaCalculatePricesHelper(new BestmixSharedBusinessServices(SharedBusinessServices));
                    await helper.UpdatePriceData(product, alwaysUsePricesFromPricelist: true);
                    await helper.CalculatePrices(product, true, false, true, true, true, false);
                }

                var pricesWizardPage = new SaveAsIngredientPricesFinisherViewModel(sharedState, true,
                    product.VisualTotalPriceOnProduct, defaultSiteForPrices,
                    defaultCustomerForPrices, product, product.IngredientPricelist, savePricesSiteSpecific,
                    product.SiteId, isCustomerSpecific,
                    saveAsIngredientAnalysisPage.SaveAnalysis);

                wizardPages.Add(pricesWizardPage);
            }

            var wizardSettings = new WizardSettings(
                BestmixToken.UILabel_SaveAsIngredientTitle.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), Entity.DisplayValue),
                BestmixImage.SaveRecipeAsIngredient,
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.WizardSaveAsIngredient, defaultwidth: 1200, defaultheight: 600),
                UserSettingKey.WizardProgressBarIsCollapsed);
            var wizardContext = new WizardContext(wizardPages, wizardSettings);

            var dialogResult = await DialogProvider.ShowWizard(wizardContext, this);
            if (dialogResult)
            {
                //get the working copy to return the id to the back back end! 
                var workingCopy = await ApiClient.GetWorkingCopy<Ingredient>(ingredient.WorkingCopyId);
                // The working copy carries the id to keep, so it replaces the ingredient's id
                // before the ingredient is closed; every later step uses this id.
                ingredient.Id = workingCopy.Id;
                await ApiClient.Close(ingredient);
                if (Permissions.HasDataPermission(Entity, EntityPermission.Create))
                {
                    // Here an existing link is overwritten, unlike the existing-ingredient path,
                    // which only sets an empty one.
                    Entity.SaveAsIngredientId = ingredient.Id;
                }

                //if customer specific replace ingredient with  useCustomerOwnMaterial
                if (ingredient.CustomerId != -1)
                {
                    // The API receives a JSON list holding one (IngredientId, Selected) tuple with
                    // Selected true, plus the ingredient's customer id.
                    await ExecuteFunction(ApiFunction.UpdateCustomerOwnMaterials, new FunctionArgument().WithJsonObject(new List<(int IngredientId, bool Selected)> { (ingredient.Id, true) }).WithInt(ingredient.CustomerId));
                }
                // A new editor tab is always opened here, without looking for one already open.
                IngredientEditViewModel vm = new IngredientEditViewModel { TabManager = TabManager };
                await TabManager.OpenTab(vm, ingredient.GetMappedDomainType(), ingredient.Id);
                await vm.OpenEntity(ingredient.Id);
            }
            else
            {
                //Cleanup the working copy 
                if (sharedState.Ingredient is { WorkingCopyId: not 0 })
                {
                    // On cancel nothing is linked and no tab opens; only the working copy, if any,
                    // is closed.
                    await ApiClient.Close(sharedState.Ingredient);
                }
            }
        }

        /// <summary>
        /// Derive whether customer saveAsNew is allowed
        /// </summary>
        private bool CanUserCreateEntityWithSpecificCustomer(int customerId, ListCustomer listCustomer)
        {
            // Only customer ids of 0 or above are checked, requiring at least read permission on
            // ingredients for that customer under the customer permission version; -1 and below
            // always pass. Example: id -1 returns true without any lookup.
            if (customerId > -1)
            {
                return Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(listCustomer, BestmixDomainType.Ingredient, nameof(Ingredient.CustomerId),
                    customerId.ToString(), minimumRequiredPermission: EntityPermission.Read, specificVersionsToCheck: new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });
            }

            return true;
        }

        /// <summary>
        /// Generates the customefilter.
        /// </summary>
        /// <param name="recipeCustomerId">The recipe customer identifier.</param>
        private NorrorelFilter<ListCustomer> CreateCustomerFilterForSaveAsNewIngredient(int recipeCustomerId)
        {
            // With a product customer of -1 the filter is empty; otherwise it admits only id -1
            // and the product's customer. Example: recipeCustomerId 7 gives the ids {-1, 7}.
            if (recipeCustomerId == -1)
            {
                return new NorrorelFilter<ListCustomer>();
            }

            var cusomerIds = new List<int>() { -1, recipeCustomerId };
            return new NorrorelFilter<ListCustomer>(x => x.Id, cusomerIds);
        }

        #region Private Methods

        /// <summary>
        /// Shows the wizard for startin calculate the postprocessing. 
        /// </summary>
        private async Task ShowProductPostProcessingWizard()
        {
            // Repeats the button's function check, so a call that does not come through the button
            // is also gated.
            if (!HasFunctionPostProcessing)
            {
                return;
            }

            if (!HasAccessUpdate || IsViewMode)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_PostProcessingNotPossibleInViewMode, BestmixToken.UILabel_PostProcessing, image: MsgBoxImage.Warning);
                return;
            }

            // Only an active version with pending changes asks to save first; Cancel or a closed
            // box (null) aborts, while OK saves before the wizard reads the entity.
            if (Entity.ActiveVersion && await base.HasPendingChanges())
            {
                if (!(DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProductChangesWillBeSaved, BestmixToken.MsgBox_ProductChangedTitle,
                    MsgBoxButton.OKCancel, MsgBoxImage.Warning) ?? false))
                {
                    return; //cancel
                }

                await Save();
            }

            // One shared object carries the API client, entity, permissions and settings through
            // the three pages, which are listed in the order they run.
            var share = new SharedCreateLegacyProducts(ApiClient, Entity, Permissions, new ApplicationSettings(ClientContext));

            var wizardPages = new List<IWizardExPageViewModel>()
            {
                new ActionsLegacyViewModel(share),
                new ProductsLegacyViewModel(share),
                new FinishLegacyViewModel(share)
            };

            var wizardSettings = new WizardExSettings(
                BestmixToken.UILabel_PostProcessingProductForEntity.WithParams(Entity.DisplayValue),
                BestmixImage.PostProcessing,
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.PostProcessing_Wizard_Window, defaultwidth: 1400, defaultheight: 800),
                UserSettingKey.WizardProgressBarIsCollapsed);

            var wizardContext = new WizardExContext(wizardPages, wizardSettings);
            var dialogResult = await DialogProvider.ShowWizardExtended(wizardContext, this);
            if (dialogResult)
            {
                // After success the item closes only when the user setting is explicitly true; a
                // missing, null or false value refreshes the data instead.
                if (UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_CloseItemAfterPP.Name).FromJson<bool?>() == true)
                {
                    await TryCloseAsync();
                }
                else
                {
                    await RefreshData(false);
                }
            }
        }

        private async Task ShowCreateLabelWizard()
        {
            if (!HasAccessUpdate || IsViewMode)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CannotCreateRecipeLabelsViewMode, BestmixToken.Button_CreateRecipeLabel, image: MsgBoxImage.Warning);
                return;
            }

            // Label rows are fetched by the product master id, with an empty Product instance
            // passed as the call's entity argument; when no rows come back a warning is shown and
            // the wizard never opens.
            var labels = await ApiClient.ExecuteTypedFunction<int, List<ProductMasterLabelDefinitionRow>>(ApiFunction.ProductGetCreateLabelsData, new Product(), Entity.ProductMasterId);
            if (labels.IsNullOrEmpty())
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CannotCreateLabelsBecauseNoDeclarationSettingsAreSelectedInTheRecipe, BestmixToken.Button_CreateProductLabel, image: MsgBoxImage.Warning);
                return;
            }

            var share = new SharedCreateLabels(Entity, CreateLabelType.ProductLabel);
            var wizardPages = new List<IWizardExPageViewModel>()
            {
                new SelectCreateProductLabelsViewModel(share, labels),
                new ProductLabelPreviewFinisherViewModel(share)
            };

            var wizardSettings = new WizardExSettings(
                BestmixToken.UiLabel_LabelFor.WithParams(Entity.DisplayValue),
                BestmixImage.Label,
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.CreateProductLabels_Wizard_Window, defaultwidth: 1400, defaultheight: 800),
                UserSettingKey.WizardProgressBarIsCollapsed);

            // Fast finish closes the wizard on success; labels are reloaded afterwards only when
            // the declaration part is the product implementation.
            var wizardContext = new WizardExContext(wizardPages, wizardSettings)
            {
                CloseWizardOnSuccessFullFastFinish = true
            };
            var dialogResult = await DialogProvider.ShowWizardExtended(wizardContext, this);
            if (dialogResult)
            {
                if (FormulaDeclarationViewModel is ProductDeclarationViewModel productDeclarationViewModel)
                {
                    await productDeclarationViewModel.ReloadLabels();
                }
            }
        }

        /// <summary>
        /// Show the report wizard to generate Item- and Overview reports.
        /// </summary>
        /// <param name="isItemReport"></param>
        protected override async Task ShowReportWizard(bool isItemReport)
        {
            // Returns unless the matching function is allowed; the overview report is always off
            // for products, so only item reports get past this check.
            if (isItemReport ? !HasFunctionItemReport : !HasFunctionOverviewReport)
            {
                return;
            }

            // Item reports select the recipe id and overview reports the product id; an item
            // report needs RecipeId to have a value.
            List<int> selectedIds = isItemReport ? new List<int> { Entity.RecipeId.Value } : new List<int> { Entity.Id };
            ReportWizardHelper<Product, ListProduct> helper = new ReportWizardHelper<Product, ListProduct>(this, isItemReport, this);

            // Report definition selections are reloaded from the server first, so the definition
            // filter below reflects the current template.
            await RefreshProductMasterTemplateReportDefinitions();
            var listReportDefinitionIds = FormulaRelatedTemplate.ReportDefinitionSelections.Select(rd => rd.ReportDefinitionId).ToList();
            var hasPermissionForCompletedRecipes = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);
            // Without the ignore-blocked permission, products with BlockedRecipe true are filtered
            // out; with it, no product filter is passed.
            NorrorelFilter<ListProduct> productFilter = new NorrorelFilter<ListProduct>(x => x.BlockedRecipe, NorrorelFilterOperator.Equal, false);

            if (isItemReport)
            {
                // The report definition filter admits only the ids selected in the template.
                await helper.ShowProductReportWizard(Entity,
                    isItemReport ? new NorrorelFilter<ListReportDefinition>(x => x.Id, listReportDefinitionIds, true) : null,
                    null,
                    hasPermissionForCompletedRecipes ? null : productFilter, selectedIds);
            }
            else
            {
                await helper.ShowReportWizard(Entity, null, null, hasPermissionForCompletedRecipes ? null : productFilter, selectedIds);
            }
        }

        /// <summary>
        /// Fetches the template by the entity's typed template id and copies only its report
        /// definition selections into the controller's template; all other template data stay as
        /// already loaded.
        /// </summary>
        protected async Task RefreshProductMasterTemplateReportDefinitions()
        {
            var templateTypedId = Entity.GetTemplateTypedId();
            var apiFunctionResult = await ApiClient.ExecuteFunction(ApiFunction.ProductMasterGetTemplate, new ProductMaster(), new FunctionArgument().WithTypedId(templateTypedId));
            var productMasterTemplate = apiFunctionResult.Result.Json.FromJson<ProductMasterTemplate>();
            Controller.FormulaRelatedTemplate.ReportDefinitionSelections = productMasterTemplate.ReportDefinitionSelections;
        }

        private NorrorelTranslateToken DisplayTokenWithEntityStateForCreateWithSubstitutionLabel
        {
            get
            {
                // Builds header markup: the bold create label with the lowercased domain type
                // name, then DetailLine and the yellow substitution badge.
                return $"{"<b>"}{NorrorelTranslateToken.EntityCreateNewToken.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()).TokenTranslatedValue}{"</b>"} {DetailLine} {_createdBySubstitutionLabel}".AsToken();
            }
        }

        private NorrorelTranslateToken DisplayTokenWithEntityStateForUpdateWithSubstitutionLabel
        {
            get
            {
                // Same layout as the create variant, with the edit token in place of the create
                // token.
                return $"{"<b>"}{NorrorelTranslateToken.EntityEditToken.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()).TokenTranslatedValue}{"</b>"} {DetailLine} {_createdBySubstitutionLabel}".AsToken();
            }
        }

        private NorrorelTranslateToken DisplayTokenWithEntityStateForReadWithSubstitutionLabel
        {
            get
            {
                // The view token gets an empty parameter and is drawn in white on a red rounded
                // background, followed by the domain type name, DetailLine and the substitution
                // badge.
                return $"{"<b>"}{"<color name=\"White\">"}{"<bg name=\"Red\" rounded=\"true\">"}{NorrorelTranslateToken.EntityViewToken.WithParams(string.Empty).TokenTranslatedValue}{"</bg>"}{"</color>"} {Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()}{"</b>"} {DetailLine} {_createdBySubstitutionLabel}".AsToken();
            }
        }

        /// <summary>
        /// Changes the data on the page to the new approval status
        /// </summary>
        public void OnApprovalStatusChanged()
        {
            // Marks the approval role statuses as changed first, then derives the overall status
            // from the role statuses and applies it, and finally refreshes the extra information
            // panel when there is one.
            Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.ApprovalRoleStatuses);
            Entity.ApprovalStatusName = ApprovalRoleHelper.DetermineStatusForProductByProductApprovalRoles(Entity.ApprovalRoleStatuses);
            Entity.SetApprovalStatusOnTop();

            this.ExtraInformationViewModel?.RefreshData();
        }

        // In products, do nothing
        public override Task PushPullFrameworkChanged()
        {
            // Completes at once, so callers awaiting it continue without any framework push or
            // pull.
            return Task.CompletedTask;
        }

        // In products, do nothing
        public override void SetFrameworkViewModel()
        {
        }

        public override async Task<bool> HasPendingChanges()
        {
            // Adds tag changes to the base check when product tags are enabled; both set
            // differences are tested so that additions and removals both count. Example: linked
            // {A, B} against original {A} leaves B, so the result is true; linked {A} against
            // original {A, B} is caught by the second test.
            var result = await base.HasPendingChanges();

            if (new ApplicationSettings(ApplicationServices.ClientContext).UseProductTags)
            {
                result = result || Entity.LinkedTags.Except(Entity.OriginalLinkedTags).Any() ||
                         Entity.OriginalLinkedTags.Except(Entity.LinkedTags).Any();
            }

            return result;
        }
        /// <summary>
        /// Built in the field initializer, so the translation is read once when the view model is
        /// created; all three substitution headers append this badge.
        /// </summary>
        private readonly string _createdBySubstitutionLabel = $"{"<b>"}{"<bg name=\"Yellow\" rounded=\"true\">"}{NorrorelTranslateToken.UILabel_CreatedBySubstitution.WithParams(string.Empty).TokenTranslatedValue} {"</bg>"} {"</b>"}";
        #endregion

    }
}
