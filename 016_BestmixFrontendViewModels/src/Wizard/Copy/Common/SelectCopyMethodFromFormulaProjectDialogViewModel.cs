/*
 * Offers copy methods (to new, to customer-specific, to existing) for formulas selected inside a
 * formula project, with recipes and rations handled separately. The constructor stores the project
 * context, checks general create rights for the domain type of TList and builds only the buttons
 * the caller enables, each of which runs Copy with its method. Copy checks customer-specific
 * create rights for the working data's customer, closes this dialog, and then branches. Several
 * items are copied through CopyMultipleFactory and their new ids are added to the project with an
 * API function. A single item is copied, opened in its edit dialog, and the copied entity is
 * closed once that dialog returns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Norrorel.Framework.Frontend.Interfaces.Other;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common
{
    /// <summary>
    /// TList only fixes the domain type used for the title and the permission checks; Copy picks
    /// recipe or ration handling from the runtime type of the selected items instead.
    /// </summary>
    public class SelectCopyMethodFromFormulaProjectDialogViewModel<TList> : ButtonBarDialogViewModelBase where TList : class, IListObject, new()
    {
        /// <summary>
        /// Owner passed to the copy factories and used as parent for the edit dialog and message
        /// box, and for running the project API function.
        /// </summary>
        private readonly ViewModelBase _viewModelBase;
        /// <summary>
        /// Count decides between single and multiple copy, and the first element's runtime type
        /// decides recipe or ration handling for the whole selection.
        /// </summary>
        private readonly IEnumerable<IListObject> _selectedItems;
        private readonly FormulaProject _formulaProject;
        private readonly FormulaProjectEditController _formulaProjectEditController;
        private readonly NorrorelDomainType _parentDomainType;
        private readonly ITabManager _tabManager;

        /// <summary>
        /// Title parameterised with the lower-cased translated name of the parent domain type.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CopyEntity.WithParamsToLower(
            _parentDomainType.TranslateToken.TokenTranslatedValue);

        /// <summary>
        /// Starts as true, but the constructor overwrites it; the to-new button's can-execute reads
        /// it, and the change notification fires only on a real change.
        /// </summary>
        public bool HasCreateRightsOnBaseCustomer
        {
            get => field;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged(nameof(HasCreateRightsOnBaseCustomer));
            }
        } = true;

        /// <summary>
        /// With an empty list this is false, so Copy takes the single path, where First() throws.
        /// </summary>
        public bool IsMultiple => _selectedItems.Count() > 1;

        public SelectCopyMethodFromFormulaProjectDialogViewModel(ViewModelBase viewModelBase,
            bool canCopyToNew,
            bool canCopyToNewCustomerSpecific,
            bool canCopyToExisting,
            List<IListFormula> listFormula,
            FormulaProject formulaProject,
            FormulaProjectEditController formulaProjectEditController,
            ITabManager tabManager)
        {
            _viewModelBase = viewModelBase;
            _formulaProject = formulaProject;
            _formulaProjectEditController = formulaProjectEditController;
            // Must be set before the permission check below, which reads it.
            _parentDomainType = NorrorelDomainType.GetByType<TList>();
            _tabManager = tabManager;

            // General create right for this domain type, checked only against the general customer
            // permission version.
            HasCreateRightsOnBaseCustomer = Permissions.HasPermissionForGivenDomainType(_parentDomainType,
                EntityPermission.Create, false,
                new HashSet<string>
                {
                    PermissionVersions.HasCustomerPermissionVersion.General.Name
                }
            );

            // Uses the same persisted window setting key as the multiple-copy dialog.
            WindowUserSetting =
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                    UserSettingKey.CopyMethod_Dialog, 400, 200);

            Icon = NorrorelImage.Copy;
            _selectedItems = listFormula;
            // Buttons come last; their can-execute delegates read the properties at evaluation
            // time rather than here.
            Buttons = CreateButtons(canCopyToNew, canCopyToNewCustomerSpecific, canCopyToExisting);
        }

        /// <summary>
        /// Each enabled flag adds one button in the order to new, customer-specific, existing; with
        /// all flags false the collection is empty.
        /// </summary>
        protected Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection CreateButtons(bool canCopyToNew,
            bool canCopyToNewCustomerSpecific,
            bool canCopyToExisting)
        {
            var amc = new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection();
            // Only this button depends on HasCreateRightsOnBaseCustomer; the customer-specific
            // button stays enabled because its permission is checked on click inside Copy.
            if (canCopyToNew)
                amc.Add(new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                    NorrorelTranslateToken.UiLabel_ToNew,
                    NorrorelImage.Copy,
                    CommandBuilder.CreateAsync(o => Copy(CopyMethod.CopyToNew)),
                    () => HasCreateRightsOnBaseCustomer,
                    noHintInTooltip: true
                ));

            if (canCopyToNewCustomerSpecific)
                amc.Add(new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                    NorrorelTranslateToken.UiLabel_ToCustomerSpecific,
                    BestmixImage.CopyToCustomerSpecific,
                    CommandBuilder.CreateAsync(o => Copy(CopyMethod.CopyToNewCustomerSpecific)),
                    () => true,
                    noHintInTooltip: true));

            if (canCopyToExisting)
                amc.Add(new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                    NorrorelTranslateToken.UiLabel_ToExisting,
                    NorrorelImage.CopyToExisting,
                    CommandBuilder.CreateAsync(o => Copy(CopyMethod.CopyToExisting)),
                    () => true,
                    noHintInTooltip: true));


            return amc;
        }

        /// <summary>
        /// All three buttons end here; only the customer-specific method can be refused before any
        /// copy starts.
        /// </summary>
        private async Task Copy(CopyMethod copyMethod)
        {
            var workingData = new WorkingDataSet(ClientContext);
            // The customer is looked up before the check so the refusal message can show its code
            // and description.
            var listCustomer = ApiClient.ListObjectCache.Get<ListCustomer>(workingData.CustomerId);
            // Proceeds unless the method is customer-specific and the check fails; for example,
            // CopyToExisting always proceeds, and a customer id of -1 also proceeds because the
            // check returns true.
            if (copyMethod != CopyMethod.CopyToNewCustomerSpecific ||
                (copyMethod == CopyMethod.CopyToNewCustomerSpecific &&
                 CanUserCreateEntityWithSpecificCustomer(workingData.CustomerId, listCustomer)))
            {
                // Closed before copying, so the dialog is already gone if a copy later returns
                // null.
                await TryCloseAsync();
                if (IsMultiple)
                {
                    // CopyMultiple
                    var copyMultipleFactory = new CopyMultipleFactory();
                    IEnumerable<IDomainObject>? copyEntities = null;
                    // Only the first item's type is inspected; any other type throws a domain
                    // exception.
                    if (_selectedItems.First() is ListRecipe)
                        copyEntities = await copyMultipleFactory
                            .CopyFormulasFromFormulaProject<Recipe, ListRecipe>(this, _selectedItems, copyMethod);
                    else if (_selectedItems.First() is ListRation)
                        copyEntities = await copyMultipleFactory
                            .CopyFormulasFromFormulaProject<Ration, ListRation>(this, _selectedItems, copyMethod);
                    else
                        throw new NorrorelException(NorrorelExceptionCode.DomainException,
                            $"{_selectedItems.First().GetType()} is not a valid project type");
                    // When the factory returns null, nothing is added to the project.
                    if (copyEntities != null)
                        await _viewModelBase.ExecuteFunction(ApiFunction.ProjectAddFormulas, _formulaProject,
                            new FunctionArgument().WithIntList(copyEntities.Select(x => x.Id).ToList()));
                }
                else
                {
                    // SingleCopy
                    var copyFactory = new CopyFactory(this);
                    var viewModelFactory = new FormulaEditViewModelFactory();
                    Formula? copyEntity;
                    ViewModelBase? dialogViewModel;
                    if (_selectedItems.First() is ListRecipe)
                    {
                        copyEntity = await copyFactory
                            .CopyFormulaFromFormulaProject<Recipe, ListRecipe>(_viewModelBase,
                                _selectedItems.First(), copyMethod);
                        // A null copy ends here without opening an edit dialog.
                        if (copyEntity == null)
                            return;

                        // The template is loaded by the copy's TemplateId because the edit dialog
                        // is built from template and copy together.
                        var recipeTemplate = await ApplicationServices.SharedBusinessServices.DomainObjectCache
                            .Cache<RecipeTemplate>(copyEntity.TemplateId);

                        dialogViewModel = viewModelFactory.CreateFormulaProjectRecipeEditDialogViewModelOpenedFromCopy(
                            recipeTemplate, copyEntity, _formulaProject, _formulaProjectEditController, _tabManager);
                    }
                    else if (_selectedItems.First() is ListRation)
                    {
                        copyEntity = await copyFactory
                            .CopyFormulaFromFormulaProject<Ration, ListRation>(_viewModelBase, _selectedItems.First(),
                                copyMethod);
                        if (copyEntity == null)
                            return;

                        var rationTemplate = await ApplicationServices.SharedBusinessServices.DomainObjectCache
                            .Cache<RationTemplate>(copyEntity.TemplateId);
                        // Unlike the recipe case, the ration dialog receives no tab manager.
                        dialogViewModel = viewModelFactory.CreateFormulaProjectRationEditDialogViewModelOpenedFromCopy(
                            rationTemplate, copyEntity as Ration, _formulaProject, _formulaProjectEditController);
                    }
                    else
                    {
                        throw new NorrorelException(NorrorelExceptionCode.DomainException,
                            $"{_selectedItems.First().GetType()} is not a valid project type");
                    }

                    // Awaited so the copied entity is closed only after the edit window returns.
                    await DialogProvider.ShowWindow(dialogViewModel, true, _viewModelBase);
                    //Close newly created entity
                    await ApiClient.Close(copyEntity);
                }
            }
            else
            {
                // Reports the refused customer-specific copy using the customer's code and
                // description.
                await Task.FromResult(DialogProvider.ShowMessageBox(_viewModelBase,
                    BestmixToken.MsgBox_NoCreatePermissionsForSpecificCustomer.WithParams(listCustomer.Code,
                        listCustomer.DescriptionOrNoDescription),
                    BestmixToken.MsgBox_NoPermissions));
            }
        }

        /// <summary>
        /// Ids above -1 get a data permission check of the Formula.CustomerId foreign key with the
        /// id as a string, limited to the customer permission version; any other id returns true
        /// without a check.
        /// </summary>
        private bool CanUserCreateEntityWithSpecificCustomer(int customerId, ListCustomer listCustomer)
        {
            if (customerId > -1)
            {
                return Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey<ListCustomer>(
                    listCustomer, _parentDomainType, nameof(Bestmix.Domain.DomainObjects.Formulas.Formula.CustomerId), customerId.ToString(),
                    EntityPermission.Create, false, false, new HashSet<string>
                    {
                        PermissionVersions.HasCustomerPermissionVersion.Customer
                            .Name
                    });
            }

            return true;
        }
    }
}
