/*
 * Runs the copy wizard's first step when the copy starts from an overview list. The constructor
 * can switch off copy-to-new when the selected item has CustomerId among its domain key fields and
 * the user lacks general create permission. Copy checks customer-specific create permission and
 * asks for a password if the item has one. It then closes the dialog, copies through CopyFactory,
 * opens the copy in a tab chosen by its runtime type and selects it in the overview. All steps
 * read the shared overview's SelectedItem and TabManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Copy;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common
{
    public class SelectCopyMethodDialogViewModel<TList> : SelectCopyMethodBaseDialogViewModel where TList : class, Norrorel.Framework.ListObjects.IListObject, new()
    {
        /// <summary>
        /// Source of the selected item, the tab manager and the fallback edit view model factory
        /// for every copy.
        /// </summary>
        private readonly OverviewViewModel<TList> _overviewViewModel;

        /// <summary>
        /// Label text is the copy-entity token filled with the lower-cased translated name of
        /// TList's domain type.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CopyEntity.WithParamsToLower(NorrorelDomainType.GetByType<TList>().TranslateToken.TokenTranslatedValue);

        /// <summary>
        /// Starts true, so selected items without a customer key never restrict copy-to-new.
        /// </summary>
        private bool _hasCreateRightsOnBaseCustomer = true;

        /// <summary>
        /// Raises PropertyChanged only when the value really changes.
        /// </summary>
        public bool HasCreateRightsOnBaseCustomer
        {
            get => _hasCreateRightsOnBaseCustomer;
            set
            {
                if (_hasCreateRightsOnBaseCustomer == value)
                {
                    return;
                }

                _hasCreateRightsOnBaseCustomer = value;
                OnPropertyChanged(nameof(HasCreateRightsOnBaseCustomer));
            }
        }

       public SelectCopyMethodDialogViewModel(OverviewViewModel<TList> overviewViewModel, bool canCopyToNew, bool canCopyToNewCustomerSpecific, bool canCopyToExisting, bool allowCopyToNew, bool allowCopyToNewCustomer, bool allowCopyToExisting) : base(overviewViewModel.DomainType, canCopyToNew, canCopyToNewCustomerSpecific, canCopyToExisting,  allowCopyToNew,  allowCopyToNewCustomer,  allowCopyToExisting)
        {
            _overviewViewModel = overviewViewModel;

            if (canCopyToNew)
            {
                if (overviewViewModel.SelectedItem is IHasCustomer)
                {
                    // The permission check runs only when the selected item is IHasCustomer and
                    // its class metadata lists "CustomerId" as a domain key field.
                    if (NorrorelMetaModel.GetClassInfo(overviewViewModel.SelectedItem).GetDomainKeyFields()
                        .Any(x => x.FieldName == "CustomerId"))
                    {
                        var security = new HashSet<string>()
                        {
                            ((NorrorelEnum)PermissionVersions.HasCustomerPermissionVersion.General).Name
                        };

                        // Asks for Create on this domain type under the General customer
                        // permission version.
                        HasCreateRightsOnBaseCustomer =
                            Permissions.HasPermissionForGivenDomainType(DomainType,
                                EntityPermission.Create, false, security);
                    }
                }
            }

            // Combines the base class's CanCopyToNew with the check above; for example, allowed by
            // the base but denied Create gives false, and an untouched flag leaves the base value
            // unchanged.
            CanCopyToNew = CanCopyToNew && HasCreateRightsOnBaseCustomer;
        }

        /// <summary>
        /// For customerId 0 or above, checks Create data permission for that customer's id string
        /// under the Customer permission version; any value below 0 skips the check and returns
        /// true.
        /// </summary>
        private bool CanUserCreateEntityWithSpecificCustomer(int customerId, ListCustomer listCustomer)
        {
            if (customerId > -1)
            {
                var security = new HashSet<string>()
                {
                    ((NorrorelEnum)PermissionVersions.HasCustomerPermissionVersion.Customer).Name
                };

                return Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(listCustomer, DomainType, "CustomerId",
                    customerId.ToString(), EntityPermission.Create, false, false, security);
            }

            return true;
        }

        protected override async Task Copy(CopyMethod copyMethod)
        {
            // The working data set's customer feeds both the permission check and the denial
            // message, so listCustomer comes from the same id.
            var workingDataSet = new WorkingDataSet(ClientContext);
            var listCustomer = ApiClient.ListObjectCache.Get<ListCustomer>(workingDataSet.CustomerId);

            // Every method except CopyToNewCustomerSpecific passes straight through; that one must
            // also pass the customer permission check, otherwise the else branch shows a message.
            if (copyMethod != CopyMethod.CopyToNewCustomerSpecific || (copyMethod == CopyMethod.CopyToNewCustomerSpecific && CanUserCreateEntityWithSpecificCustomer(workingDataSet.CustomerId, listCustomer)))
            {
                string possiblePassword = null;
                var requiresPassword = false;

                // A password is requested only for items that report HasPassword; possiblePassword
                // is later passed to OpenEntity.
                if (_overviewViewModel.SelectedItem is ICanHavePassword canHavePassword && canHavePassword.HasPassword)
                {
                    requiresPassword = true;

                    var passwordHelper = new PasswordHelper(ApplicationServices);
                    possiblePassword = await passwordHelper.RecursiveCheckPassword(this, _overviewViewModel.SelectedItem);
                }

                // The dialog closes before the password result is checked, so a cancelled prompt
                // just ends the copy with the dialog gone.
                await TryCloseAsync();

                // A required password that came back null stops the copy here.
                if (requiresPassword && possiblePassword == null)
                {
                    return;
                }

                // Tabs opened below must go to the overview's tab manager.
                TabManager = _overviewViewModel.TabManager;

                var copyArg = new CopyArg(copyMethod, possiblePassword, IsSelectiveCopy);

                // A null result means nothing was copied, so no tab is opened.
                var copyEntity = await CopyFactory.Copy(_overviewViewModel, _overviewViewModel.SelectedItem, copyArg);

                if (copyEntity != null)
                {

                    // The copy has already happened; a blocked source recipe without the
                    // ignore-blocked permission only skips opening it.
                    if(_overviewViewModel.SelectedItem is ListRecipe listRecipe && listRecipe.BlockedRecipe && !_overviewViewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
                    {
                        return;
                    }

                    var viewModelFactory = new FormulaEditViewModelFactory();
                    IEditViewModel editViewModel;

                    // Recipes, rations and products need their template loaded from the cache to
                    // build the matching edit view model.
                    if (copyEntity is Recipe recipe)
                    {
                        var template = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<RecipeTemplate>(recipe.TemplateId);
                        // When the copy carries CopyAndOpenArg, the recipe opens through the
                        // wizard path and returns early, skipping the generic OpenEntity call
                        // below.
                        if (copyArg.CopyAndOpenArg is not null)
                        {
                            var viewModel = viewModelFactory.CreateRecipeEditViewModelOpenedFromCopyWizard(template, TabManager, copyArg.CopyAndOpenArg);
                            await _overviewViewModel.TabManager.OpenTab(viewModel, viewModel.DomainType, recipe.Id);
                            var recipeEditViewModel = (RecipeEditViewModel)viewModel;
                            // Reference data must be set before the copied recipe and its template
                            // are loaded into the view model.
                            recipeEditViewModel.OnBeforeOpenFromWizard(recipe.Id, recipe.ReferenceRecipeId, template.UseProductFromReferenceRecipe);
                            await recipeEditViewModel.OpenCopiedEntityFromWizard(recipe, template);
                            _overviewViewModel.SelectItem(recipe.Id);

                            return;
                        }

                        editViewModel = viewModelFactory.CreateRecipeEditViewModelOpenedFromOverview(template, TabManager);

                    }
                    else if (copyEntity is Ration ration)
                    {
                        var template = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<RationTemplate>(ration.TemplateId);
                        editViewModel = viewModelFactory.CreateRationEditViewModelOpenedFromOverview(template, TabManager);

                    }
                    else if(copyEntity is Product product)
                    {
                        var template = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<ProductMasterTemplate>(product.TemplateId);
                        editViewModel = viewModelFactory.CreateProductEditViewModelOpenedFromOverview(template, TabManager);
                    }
                    else if (copyEntity is RecipeProjectTemplate)
                    {
                        // The domain sub type may be null if the copy does not implement
                        // IHasDomainSubType.
                        var domainType = (copyEntity as IHasDomainSubType)?.DomainSubType;
                        editViewModel = await _overviewViewModel.CreateEditViewModelAfterCopy(domainType);

                    } 
                    else
                    {
                        // Any other copy type gets the overview's default edit view model for its
                        // domain object type.
                        editViewModel = _overviewViewModel.ViewModelFactory.CreateEditViewModel(_overviewViewModel.DomainType.DomainObjectType, _overviewViewModel.TabManager);
                    }



                    // The tab is opened first, then the entity is loaded into it with the same
                    // password used for the copy.
                    await _overviewViewModel.TabManager.OpenTab(editViewModel, editViewModel.DomainType, ((IHasId)copyEntity).Id);
                    await ((IManagesEntity)editViewModel).OpenEntity(((IHasId)copyEntity).Id, possiblePassword);

                    _overviewViewModel.SelectItem(((IHasId)copyEntity).Id);
                }
            }
            else
            {
                // Names the customer by code and description in the no-permission message.
                await Task.FromResult(DialogProvider.ShowMessageBox(_overviewViewModel, BestmixToken.MsgBox_NoCreatePermissionsForSpecificCustomer.WithParams(listCustomer.Code,
                    listCustomer.DescriptionOrNoDescription),
                    BestmixToken.MsgBox_NoPermissions));
            }
        }
    }
};
