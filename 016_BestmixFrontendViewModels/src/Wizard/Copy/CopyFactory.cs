/*
 * Runs the copy wizard for a domain entity. It first gets a copy to work on: the server makes a
 * copy from the source's id, or from the full object for save-as, and opens it as a working copy.
 * For copy-to-existing it uses a new, empty instance instead. It then sets the copy's customer
 * key, wraps the copy in a copy context chosen by type, and checks locks for formulas. Finally it
 * builds the pages and shows the wizard. Each path that ends without confirmation closes the
 * working copy held by the context. The constructors set the view model and source fields that
 * every later step reads.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Copy;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy;

public partial class CopyFactory
{
    /// <summary>
    /// Used only by CheckForLockConflicts, and there only for formula targets.
    /// </summary>
    private readonly EntityLockHelper _entityLockHelper;
    private readonly ApplicationSettings _applicationSettings;
    
    private ViewModelBase ViewModel { get; set; }
    private IListObject SourceEntity { get; set; }
    
    /// <summary>
    /// When set, CreateCopyContext sends this full object to CreateCopyForSaveAs instead of asking
    /// the server to copy by id.
    /// </summary>
    private IDomainObject SaveAsSourceEntity { get; set; }

    /// <summary>
    /// Sets only the view model, the lock helper and the settings. SourceEntity and
    /// SaveAsSourceEntity stay unset.
    /// </summary>
    public CopyFactory(ViewModelBase originViewModel)
    {
        ViewModel = originViewModel;
        _entityLockHelper = new EntityLockHelper();
        _applicationSettings = new ApplicationSettings(originViewModel.ClientContext);
    }


    /// <summary>
    /// Chains to the public constructor and then adds the list-object source that the
    /// CreateCopy-by-id path reads.
    /// </summary>
    private CopyFactory(ViewModelBase originViewModel, IListObject sourceEntity) : this(originViewModel)
    {
        SourceEntity = sourceEntity;
        _applicationSettings = new ApplicationSettings(originViewModel.ClientContext);
    }

    /// <summary>
    /// Keeps the full object for the save-as request. It also keeps its list-object form, which the
    /// copy contexts and the save-as title read.
    /// </summary>
    public CopyFactory(ViewModelBase originViewModel, IDomainObject saveAsSourceEntity) : this(originViewModel)
    {
        SaveAsSourceEntity = saveAsSourceEntity;
        SourceEntity = saveAsSourceEntity.ConvertToListObject();
    }

    /// <summary>
    /// Returns the copy's target entity if the user confirms the wizard. It returns null on a lock
    /// conflict, when there are no pages, or on cancel, and each of those paths closes the working
    /// copy first. TDomain picks the domain type, its image and the copy request; TList is passed
    /// on to the page builder.
    /// </summary>
    public async Task<IDomainObject> GenericCopy<TDomain, TList>(CopyArg arg)
        where TDomain : class, IDomainObject, new()
        where TList : class, IListObject
    {
        CopyContext<TDomain> copyContext;
        WizardContext wizard;
        // The wait cursor and busy indicator cover only the preparation. Both are disposed before
        // ShowWizard, so the UI is not busy while the dialog is open.
        using (ViewModel.WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(ViewModel))
        {
            var domainType = NorrorelDomainType.GetByType<TDomain>();
            copyContext = await CreateCopyContext<TDomain>(ViewModel, arg, SourceEntity,
                SaveAsSourceEntity);

            // A conflict ends the copy before any page is built. The working copy opened by
            // CreateCopyContext is released here.
            if (await CheckForLockConflicts(copyContext))
            {
                await RemoveFullSourceEntity(copyContext);
                return null;
            }

            NorrorelTranslateToken displayToken;
            // Picks the window title. Only the two customer-specific methods set
            // IsCustomerSpecific. Both save-as titles get two values: the source's domain type
            // name in lower case with UI-language capitalization, and the source's display value.
            switch (copyContext.CopyMethod)
            {
                case CopyMethod.CopyToNew:
                    displayToken = NorrorelTranslateToken.Button_CopyToNew;
                    break;
                case CopyMethod.CopyToNewCustomerSpecific:
                    displayToken = BestmixToken.UiLabel_CopyToCustomerSpecific;
                    copyContext.IsCustomerSpecific = true;
                    break;
                case CopyMethod.CopyToExisting:
                    displayToken = NorrorelTranslateToken.Button_CopyToExisting;
                    break;
                case CopyMethod.SaveAs:
                    displayToken = BestmixToken.UiLabel_SaveAsFor.WithParams(
                        copyContext.SourceEntity.GetMappedDomainType().TranslateToken.TokenTranslatedValue
                            ?.ToLowerWithUiLanguageCapitalization(), copyContext.SourceEntity.DisplayValue);
                    break;
                case CopyMethod.SaveAsCustomerSpecific:
                    displayToken = BestmixToken.UiLabel_SaveAsFor.WithParams(
                        copyContext.SourceEntity.GetMappedDomainType().TranslateToken.TokenTranslatedValue
                            ?.ToLowerWithUiLanguageCapitalization(), copyContext.SourceEntity.DisplayValue);
                    copyContext.IsCustomerSpecific = true;
                    break;
                // Any other CopyMethod throws here, after the context and its working copy already
                // exist.
                default:
                    throw new NotImplementedException(nameof(CopyMethod) + " " + copyContext.CopyMethod);
            }

            var pages = await CreateCopyPages<TDomain, TList>(copyContext);

            // A null page list means there is nothing to show, so the copy is released as if it
            // were cancelled.
            if (pages == null)
            {
                await RemoveFullSourceEntity(copyContext);
                return null;
            }

            // The window layout comes from the user's saved setting for the copy window. With
            // exactly one page, the wizard runs in single-page mode.
            var wizardSettings = new WizardSettings(displayToken,
                domainType.Image,
                ViewModel.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                    UserSettingKey.wizard_Copy_Window),
                UserSettingKey.WizardProgressBarIsCollapsed,
                singlePageWizard: pages.Count == 1, isResizable: true);
            wizard = new WizardContext(pages, wizardSettings);

            // Pages are synced while the busy indicator is still active, so they are in step
            // before the dialog opens.
            await wizard.SyncPages();
        }

        // On confirmation the target is returned without being closed, so the caller keeps the
        // open working copy.
        if (await ViewModel.DialogProvider.ShowWizard(wizard, ViewModel))
        {
            if (copyContext.OpenWithoutSaving)
            {
                // Gives the caller the source id, the selective flag and the copy argument, so the
                // copy can be opened without saving first.
                arg.CopyAndOpenArg =
                    new CopyAndOpenArg(copyContext.SourceEntity.Id, copyContext.IsSelectiveCopy, copyContext.CopyArgument);
            }

            return (IDomainObject)copyContext.TargetEntity;
        }

        // A cancelled wizard releases the copy just like the early exits do.
        await RemoveFullSourceEntity(copyContext);
        return null;
    }

    

    /// <summary>
    /// Releases the server-side copy of the source; a WorkingCopyId of 0 means no working copy is
    /// open, so there is nothing to close.
    /// </summary>
    private async Task RemoveFullSourceEntity<TDomain>(CopyContext<TDomain> copyContext) where TDomain : class, IDomainObject, new()
    {
        if (copyContext.TargetEntity != null && copyContext.TargetEntity.WorkingCopyId != 0)
            await ViewModel.ApiClient.Close(copyContext.TargetEntity);
    }

    private async Task<bool> CheckForLockConflicts<TDomain>(CopyContext<TDomain> copyContext) where TDomain : class, IDomainObject, new()
    {
        // SaveAs, CopyFromEntity and selective copies skip locking and always report no conflict;
        // only formulas check locks, on their sub-recipe ids plus the recipe dimensions added by
        // the helper.
        if (copyContext.CopyMethod == CopyMethod.SaveAs || copyContext.CopyMethod == CopyMethod.SaveAsCustomerSpecific || copyContext.CustomCopyType == CustomCopyType.CopyFromEntity)
        {
            return false;
        }

        if (copyContext.IsSelectiveCopy)
        {
            return false;
        }

        bool lockConflictsExist = false;
        if (copyContext.TargetEntity is Formula formula)
        {
            List<NorrorelTypedId> idsToLock = formula.GetSubRecipeIdsToLock().ToList();

            // The helper appends recipe dimensions to this same list. That is why the ids are
            // copied into a List rather than kept as a sequence.
            _entityLockHelper.HydrateRecipeDimensionsToLock(formula, idsToLock);
            lockConflictsExist =
                await _entityLockHelper.CheckForLockConflicts(EntityLockActionType.CopyingItems, idsToLock, ViewModel);
        }

        return lockConflictsExist;
    }

    /// <summary>
    /// Produces the entity to copy into, sets its customer key and wraps it in a context. The
    /// context type depends on the source list type first, then on the copy's own type.
    /// fullSourceEntity switches to the save-as request. forceCopy makes copy-to-existing still
    /// create a server copy.
    /// </summary>
    private async Task<CopyContext<TDomain>> CreateCopyContext<TDomain>(ViewModelBase origin, CopyArg arg, IListObject sourceEntity, IDomainObject fullSourceEntity = null, ICopyArgument copyArgument = null, bool forceCopy = false) 
        where TDomain : class, IDomainObject, new()
    {
        Type domainObjectType = typeof(TDomain);
        TDomain copyEntity;
        // For copy-to-existing without forceCopy, the target is a new empty TDomain and no server
        // call or working copy is made.
        var source = arg.CopyMethod == CopyMethod.CopyToExisting && !forceCopy
            ? (TDomain)Activator.CreateInstance(domainObjectType)
            : null;
        if (source == null)
        {
            if (fullSourceEntity == null)
            {
                // The server copies the entity by source id and domain type name and returns the
                // copy as JSON.
                var result = await origin.ApiClient.ExecuteFunction(NorrorelApiFunction.CreateCopy,
                    Activator.CreateInstance(domainObjectType) as IDomainObject,
                    new FunctionArgument
                    {
                        Int = sourceEntity.Id,
                        String = NorrorelDomainType.GetByType(domainObjectType).Name
                    });
                copyEntity = (TDomain)result.Result.Json.FromJson(domainObjectType);
            }
            else
            {
                // Save-as sends the full, possibly unsaved, object as JSON, so the copy reflects
                // its current state rather than the stored one.
                var result = await origin.ApiClient.ExecuteFunction(NorrorelApiFunction.CreateCopyForSaveAs,
                    fullSourceEntity,
                    new FunctionArgument().WithJsonObject(fullSourceEntity));
                copyEntity = (TDomain)result.Result.Json.FromJson(domainObjectType);
            }

            // GetWorkingCopy is generic, so it is called through reflection with the runtime type.
            // It gets the copy's working copy id and the entity password, and the returned Task is
            // awaited.
            await (Task)typeof(INorrorelApiClient).GetMethod("GetWorkingCopy").MakeGenericMethod(domainObjectType)
                .Invoke(origin.ApiClient, [copyEntity.WorkingCopyId, arg.EntityPassword, true]);
        }
        else
        {
            copyEntity = source;
        }

        // Only copies that carry a customer are adjusted. Copy-to-existing leaves the customer
        // untouched.
        if (copyEntity is IHasCustomer customer)
        {
            if (arg.CopyMethod == CopyMethod.CopyToNew || arg.CopyMethod == CopyMethod.SaveAs)
            {
                //reset customer for new products to general
                if (customer.CustomerId != -1)
                {
                    await origin.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, copyEntity,
                        new FunctionArgument { String = "CustomerId", Int = -1 });
                }
            }
            else if (arg.CopyMethod == CopyMethod.CopyToNewCustomerSpecific ||
                     arg.CopyMethod == CopyMethod.SaveAsCustomerSpecific)
            {
                var wds = new WorkingDataSet(origin.ClientContext);
                // If the source list object has no customer, no customer key is set.
                if (sourceEntity is IHasCustomer sourceCustomer)
                {
                    // A general source takes its customer from FromEntity for CopyFromEntity.
                    // Otherwise it takes the working data set's customer, and a value of 0 or less
                    // becomes null. For example, wds.CustomerId 0 gives null, and 12 gives 12.
                    if (sourceCustomer.CustomerId == -1)
                    {
                        if (arg.CustomCopyType == CustomCopyType.CopyFromEntity && arg.FromEntity is IHasCustomer customerObject)
                        {
                                await origin.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, copyEntity,
                                    new FunctionArgument { String = "CustomerId", Int = customerObject.CustomerId});
                        }
                        else
                        {
                            await origin.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, copyEntity,
                                new FunctionArgument { String = "CustomerId", Int = wds.CustomerId > 0 ? wds.CustomerId : null});
                        }
                    }
                    else
                    {
                        //set customer for new products from entity customer
                        await origin.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, copyEntity, new FunctionArgument
                        {
                            String = "CustomerId", Int = sourceCustomer.CustomerId
                        });
                    }
                }
            }
        }

        // Source list types are checked before copy types. So a customer or ingredient source gets
        // its own context whatever the copy's type.
        if (sourceEntity is ListCustomer listCustomer1)
        {
            return new CustomerCopyContext<TDomain, CustomerRelationValue>(sourceEntity, copyEntity, null,
                arg.CopyMethod);
        }
        else if (sourceEntity is ListIngredient listIngredient)
        {
            // Only this branch passes on the copyArgument parameter and the selective-copy flag.
            return new IngredientCopyContext<TDomain>(sourceEntity, copyEntity, copyArgument, arg.CopyMethod,
                arg.IsSelectiveCopy);
        }
        else if (copyEntity is RecipeProject recipeProject)
        {
            return await CreateFormulaProjectCopyContext<TDomain, Recipe, RecipeProject>(origin, arg.CopyMethod, sourceEntity, recipeProject, copyEntity);
        }
        else if (copyEntity is RationProject rationProject)
        {
            return await CreateFormulaProjectCopyContext<TDomain, Ration, RationProject>(origin, arg.CopyMethod, sourceEntity, rationProject, copyEntity);
        }
        else if (copyEntity is Recipe)
        {
            // Recipes and rations get a default copy argument. IsSaveAs is true for both save-as
            // methods.
            return new FormulaCopyContext<TDomain>(sourceEntity, copyEntity, new CopyRecipeArgument()
            {
                IsDefaultCopyArgument = true,
                IsSaveAs = arg.CopyMethod.IsIn(CopyMethod.SaveAs, CopyMethod.SaveAsCustomerSpecific)
            }, arg);
        }
        else if (copyEntity is Ration)
        {
            return new FormulaCopyContext<TDomain>(sourceEntity, copyEntity, new CopyRationArgument()
            {
                IsDefaultCopyArgument = true,
                IsSaveAs = arg.CopyMethod.IsIn(CopyMethod.SaveAs, CopyMethod.SaveAsCustomerSpecific)
            }, arg);
        }
        else if (sourceEntity is ListProductMaster listProductMaster &&
                 copyEntity is ProductMaster productMaster &&
                 listProductMaster.CustomerId != -1 &&
                 listProductMaster.CustomerId != productMaster.CustomerId &&
                 productMaster.IngredientPricelistId.HasValue &&
                 productMaster.IngredientPricelist.CustomerId != -1)
        {
            await origin.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, copyEntity,
                new FunctionArgument { String = "IngredientPricelistId", Int = null });
        }
        else if (copyEntity is User user)
        {
            return new UserCopyContext(sourceEntity, user, null, arg.CopyMethod,false, arg.EntityPassword) as CopyContext<TDomain>;
        }
        // This is a separate if rather than an else-if, so it is also reached after the product
        // master branch.
        if (copyEntity is Status status)
        {
            return new StatusCopyContext(sourceEntity, status, null, arg.CopyMethod, false, arg.EntityPassword) as CopyContext<TDomain>;
        }

        return new CopyContext<TDomain>(sourceEntity, copyEntity, null, arg.CopyMethod,false, arg.EntityPassword);
    }

    /// <summary>
    /// Copies a formula project's formulas in one server call and opens each copy as a working
    /// copy. A project with no formulas gets a context with no server call at all.
    /// </summary>
    private static async Task<FormulaProjectCopyContext<TDomain, TFormula>> CreateFormulaProjectCopyContext<TDomain, TFormula, TFormulaProject>(ViewModelBase origin, CopyMethod copyMethod, IListObject sourceEntity, TFormulaProject formulaProject, TDomain copyEntity)
        where TFormula : Formula, new()
        where TFormulaProject : FormulaProject, new()
        where TDomain : class, IDomainObject, new()
    {
        if (!formulaProject.Formulas.Any())
        {
            return new FormulaProjectCopyContext<TDomain, TFormula>(sourceEntity, copyEntity, null, copyMethod);
        }

        // Sends every formula id in a single request, together with the formula type name.
        var copyResult = await origin.ApiClient.ExecuteFunction(NorrorelApiFunction.CreateMultipleCopies,
            Activator.CreateInstance(typeof(TFormula)) as IDomainObject, new FunctionArgument
            {
                IntList = [..formulaProject.Formulas.Select(x => (int?)x.Id)],
                String = NorrorelDomainType.GetByType<TFormula>().Name
            });
        var list = copyResult.Result.Json.FromJson<List<Tuple<int, TFormula>>>();
        // The server returns (int, formula) pairs, which are keyed by the int. A repeated key
        // would make ToDictionary throw.
        Dictionary<int, TFormula> formulas = list.ToDictionary(x => x.Item1, x => x.Item2);
        FormulaProjectCopyContext<TDomain, TFormula> context = new FormulaProjectCopyContext<TDomain, TFormula>(sourceEntity, copyEntity, null, copyMethod) { Formulas = formulas };

        var genericGetWorkingCopy = typeof(INorrorelApiClient).GetMethod("GetWorkingCopy").MakeGenericMethod(typeof(TFormula));
        foreach (KeyValuePair<int, TFormula> kvp in context.Formulas)
        {
            // Working copies are opened one at a time, with no password.
            await (Task)genericGetWorkingCopy.Invoke(origin.ApiClient, [kvp.Value.WorkingCopyId, null, true]);
        }
        return context;
    }
}
