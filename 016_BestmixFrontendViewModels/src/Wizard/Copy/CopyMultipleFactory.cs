/*
 * Copies several listed domain objects at once through the API and then lets the user edit the
 * copies in a dialog. The static Copy method uses reflection to pick GenericCopy for a given
 * domain type. GenericCopy builds a context through CreateCopyContext, where the server creates
 * the copies, each copy is opened as a working copy and its customer is adjusted by copy method.
 * It then checks recipe locks and builds a dialog view model chosen by the context's domain type.
 * After the dialog, the working copy of each target with a non-zero WorkingCopyId is closed.
 * ViewModel and SourceEntities are instance state that the constructor or
 * CopyFormulasFromFormulaProject sets before the generic methods read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Ingredients;
using Newtonsoft.Json;
using BestmixDomainObject = Bestmix.Domain.DomainObjects.Ingredient;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy;

/// <summary>
/// Holds the origin view model and source list rows for one copy run; after the parameterless
/// constructor both are null, and CopyFormulasFromFormulaProject assigns them itself.
/// </summary>
public class CopyMultipleFactory
{
    /// <summary>
    /// Assigned only by the two-argument constructor, so it stays null after the parameterless one;
    /// only GenericCopy uses it.
    /// </summary>
    private readonly ViewModels.Common.MultiUserDataControl.EntityLockHelper.EntityLockHelper _entityLockHelper;
    private ViewModelBase ViewModel { get; set; }
    private IEnumerable<IListObject> SourceEntities { get; set; }

    public CopyMultipleFactory()
    {
    }

    public CopyMultipleFactory(ViewModelBase origin, IEnumerable<IListObject> sourceEntities)
    {
        ViewModel = origin;
        SourceEntities = sourceEntities;
        _entityLockHelper = new ViewModels.Common.MultiUserDataControl.EntityLockHelper.EntityLockHelper();
    }

    /// <summary>
    /// Returns the copied entities after the dialog closes, whatever the dialog result, or null
    /// when the lock check ends the copy or no dialog is built. It must stay public because Copy
    /// finds it with GetMethod by name.
    /// </summary>
    public async Task<IEnumerable<IDomainObject>> GenericCopy<TDomain, TList>(CopyMethod copyMethod)
        where TDomain : class, IDomainObject, new()
        where TList : class, IListObject
    {
        CopyMultipleContext<TDomain> copyContext;
        IDialogWrappable dialogWrappable;

        // The wait cursor and busy indicator cover only the server work and the dialog
        // construction; both are disposed before the dialog is shown.
        using (ViewModel.WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(ViewModel))
        {
            copyContext = await CreateCopyContext<TDomain>(ViewModel, copyMethod, SourceEntities);

            // Only Formula targets give sub-recipe ids, and duplicates across copies are removed;
            // for other domain types the list is empty and hydration is skipped.
            var subRecipeIds = copyContext.TargetEntities.Values.OfType<Formula>()
                .SelectMany(x => x.GetSubRecipeIdsToLock()).Distinct().ToList();

            if (subRecipeIds.Any())
                await this._entityLockHelper.HydrateRecipeDimensionsToLockForBatch(subRecipeIds);

            // The conflict check runs even with an empty id list.
            var conflictCheckSucceeded = await this._entityLockHelper.CheckForLockConflicts(
                EntityLockActionType.CopyingItems,
                subRecipeIds, this.ViewModel);

            // A true result ends the copy here and returns null.
            if (conflictCheckSucceeded)
                return null;

            dialogWrappable = await CreateCopyMultipleDialogViewModel<TDomain, TList>(copyContext);

            if (dialogWrappable == null)
            {
                // When no dialog is built, the working copies opened in CreateCopyContext are
                // closed before returning null.
                await CloseWorkingCopies<TDomain, TList>(copyContext);
                return null;
            }
        }

        // The dialog result is not read here; the copies are returned after closing either way.
        await ViewModel.DialogProvider.ShowDialog(dialogWrappable, ViewModel);

        await CloseWorkingCopies<TDomain, TList>(copyContext);

        return copyContext.TargetEntities.Values;
    }

    /// <summary>
    /// Closes the server working copy of each target that has one; a target with WorkingCopyId 0 is
    /// skipped.
    /// </summary>
    private async Task CloseWorkingCopies<TDomain, TList>(CopyMultipleContext<TDomain> copyContext) where TDomain : class, IDomainObject, new()
        where TList : class, IListObject
    {
        if (copyContext.TargetEntities.IsNotNullOrEmpty())
            foreach (var target in copyContext.TargetEntities.Values)
            {
                if (target.WorkingCopyId != 0)
                    await ViewModel.ApiClient.Close(target);
            }
    }

    /// <summary>
    /// Makes all copies in one API call, opens each copy as a working copy, then sets its customer
    /// according to the copy method.
    /// </summary>
    private async Task<CopyMultipleContext<TDomain>> CreateCopyContext<TDomain>(ViewModelBase origin, CopyMethod copyMethod,
        IEnumerable<IListObject> sourceEntities, ICopyArgument copyArgument = null) where TDomain : class, IDomainObject, new()
    {
        var domainType = typeof(TDomain);
        // The call gets a new blank TDomain, the source ids as a nullable int list, and the domain
        // type's name in the argument's String.
        var responseByApi = await origin.ApiClient.ExecuteFunction(NorrorelApiFunction.CreateMultipleCopies,
            Activator.CreateInstance(domainType) as IDomainObject,
            new FunctionArgument()
            {
                IntList = sourceEntities.Select(x => (int?)x.Id).ToList(),
                String = NorrorelDomainType.GetByType(domainType).Name,
            });

        // The response JSON is a list of pairs; Item1 becomes the dictionary key and Item2 the
        // copied entity, so a repeated Item1 would make ToDictionary throw.
        var serializedResult = JsonExtensions.FromJson<List<Tuple<int, TDomain>>>(responseByApi.Result.Json);

        var targetEntities = serializedResult.ToDictionary(x => x.Item1, x => x.Item2);

        // An empty result gives null instead of a context.
        if (!targetEntities.Any())
            return null;

        // The method is looked up by name; renaming GetWorkingCopy on INorrorelApiClient breaks
        // this only at runtime.
        var getWorkingCopyMethod = typeof(INorrorelApiClient).GetMethod("GetWorkingCopy").MakeGenericMethod(domainType);

        foreach (var asWorkingCopy in targetEntities.Values)
        {
            // Each copy is opened in turn with its WorkingCopyId, null and true; the result is
            // cast to the non-generic Task, so only completion is awaited.
            await (Task)getWorkingCopyMethod.Invoke(origin.ApiClient, new object[] { asWorkingCopy.WorkingCopyId, null, true });
        }

        // Only the first copy is tested for IHasCustomer, and the loop then casts every copy to
        // it.
        if (targetEntities.Values.First() is IHasCustomer)
        {
            foreach (var copiedEntity in targetEntities.Values)
            {
                var iHaveCustomer = copiedEntity as IHasCustomer;

                // CopyToNew moves each copy whose CustomerId is not -1 to -1, formulas through the
                // FormulaSetCustomer shared function and other types through the CustomerId
                // foreign key; for example, 12 becomes -1, and a copy already at -1 is left alone.
                if (copyMethod == CopyMethod.CopyToNew && iHaveCustomer.CustomerId != -1)
                {
                    if (copiedEntity is Formula copiedFormula)
                    {
                        var formulaIsSetToCustomerResponse = await origin.ExecuteSharedFunction(SharedFunction.FormulaSetCustomer, copiedFormula,
                            new FunctionArgument().WithInt(-1));
                    }
                    else
                    {
                        var foreignKeysResponse = await origin.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, (IDomainObject)copiedEntity,
                            new FunctionArgument
                            {
                                String = "CustomerId",
                                Int = -1,
                            });
                    }
                }

                // CopyToNewCustomerSpecific handles copies at -1, taking the customer from a
                // WorkingDataSet of the client context; an id of 0 or less is sent as null, so 7
                // is set while 0 gives null.
                if (copyMethod == CopyMethod.CopyToNewCustomerSpecific && iHaveCustomer.CustomerId == -1)
                {
                    var correctCustomer = new WorkingDataSet(origin.ClientContext);
                    if (copiedEntity is Formula copiedFormula)
                    {
                        var setToCorrectCustomerResponse = await origin.ExecuteSharedFunction(SharedFunction.FormulaSetCustomer, copiedFormula,
                            new FunctionArgument().WithInt(correctCustomer.CustomerId > 0 ? correctCustomer.CustomerId : null));
                    }
                    else
                    {
                        var foreignKeysResponse2 = await origin.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, (IDomainObject)copiedEntity,
                            new FunctionArgument
                            {
                                String = "CustomerId",
                                Int = correctCustomer.CustomerId > 0 ? correctCustomer.CustomerId : null,
                            });
                    }
                }
            }
        }

        return new CopyMultipleContext<TDomain>(sourceEntities, targetEntities, null, copyMethod, false);
    }

    /// <summary>
    /// A null result means a formula copy was refused, and GenericCopy then closes the working
    /// copies and returns null.
    /// </summary>
    private Task<IDialogWrappable> CreateCopyMultipleDialogViewModel<TDomain, TList>(CopyMultipleContext<TDomain> copyMultipleContext)
        where TDomain : class, IDomainObject, new()
        where TList : class, IListObject
    {
        // Dispatch is on the closed generic context type; an unlisted domain type throws a
        // NorrorelException.
        if (copyMultipleContext is CopyMultipleContext<Recipe> copyMultipleRecipeContext)
        {
            return CreateCopyDialogForRecipe(copyMultipleRecipeContext);
        }

        if (copyMultipleContext is CopyMultipleContext<Ration> copyMultipleRationContext)
        {
            return CreateCopyDialogsForRation(copyMultipleRationContext);
        }

        if (copyMultipleContext is CopyMultipleContext<Bestmix.Domain.DomainObjects.Ingredient> copyMultipleIngredientContext)
        {
            return CreateCopyDialogForIngredient<TDomain, ListIngredient>(copyMultipleIngredientContext);
        }

        throw new NorrorelException(NorrorelExceptionCode.Enums, "Copy Multiple not yet implemented for DomainType");
    }

    /// <summary>
    /// Returns null when CheckIfCopyNotAllowed refuses; otherwise it builds the recipe dialog with
    /// a customer filter that is null unless the method is CopyToNewCustomerSpecific.
    /// </summary>
    private async Task<IDialogWrappable> CreateCopyDialogForRecipe(
        CopyMultipleContext<Recipe> copyMultipleContext)
    {
        if (await CheckIfCopyNotAllowed(copyMultipleContext)) 
            return null;

        var customerFilter = CreateCustomerFilter(copyMultipleContext.CopyMethod);

        var changeMultipleRecipesViewModel = new ChangeMultipleRecipesDialogViewModel(copyMultipleContext, customerFilter);
        return changeMultipleRecipesViewModel;
    }

    /// <summary>
    /// Same steps as the recipe path, but the ration dialog also gets a selector for each item's
    /// Entity.RationTemplate.
    /// </summary>
    private async Task<IDialogWrappable> CreateCopyDialogsForRation(
        CopyMultipleContext<Ration> copyMultipleContext)
    {
        if (await CheckIfCopyNotAllowed(copyMultipleContext))
            return null;

        var customerFilter = CreateCustomerFilter(copyMultipleContext.CopyMethod);

        var changeMultipleRationFieldsViewModel =
            new ChangeMultipleFormulaFieldsViewModel<Ration, ListRationTemplate>(copyMultipleContext,
                x => x.Entity.RationTemplate, customerFilter);
        return changeMultipleRationFieldsViewModel;
    }

    /// <summary>
    /// Checks only CopyToNew: the server reports for each copy whether it holds only customer base
    /// materials, and the first copy at CustomerId -1 that does not shows a message box and returns
    /// true. Other methods return false without a server call.
    /// </summary>
    private async Task<bool> CheckIfCopyNotAllowed<TFormula>(CopyMultipleContext<TFormula> copyMultipleContext)
        where TFormula : Formula, new()
    {
        if (copyMultipleContext.CopyMethod == CopyMethod.CopyToNew)
        {
            foreach (var copiedEntity in copyMultipleContext.TargetEntities.Values)
            {
                var customerSpecific = await ViewModel.ExecuteSharedFunction<TFormula>(
                    SharedFunction.FormulaCheckForCustomerSpecific, copiedEntity,
                    new FormulaCheckForCustomerSpecificArg());

                var formulaInfo = customerSpecific.Result.Json.FromJson<FormulaCheckForCustomerSpecificArg>();

                if (copiedEntity.CustomerId == -1 && !formulaInfo.ContainsOnlyCustomerBaseMaterials)
                {
                    ViewModel.DialogProvider.ShowMessageBox(ViewModel,
                        BestmixToken.MsgBox_YouCanOnlyCopyToNewWhenNoSpecificSelected, BestmixToken.UiLabel_Copy,
                        MsgBoxButton.OK,
                        MsgBoxImage.Definition);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Ingredients skip the customer-specific check; awaiting the completed task only keeps the
    /// method asynchronous.
    /// </summary>
    private async Task<IDialogWrappable> CreateCopyDialogForIngredient<TDomain, TList>(CopyMultipleContext<BestmixDomainObject> copyMultipleContext)
        where TDomain : class, IDomainObject, new()
    {
        await Task.CompletedTask;
        var customerFilter = CreateCustomerFilter(copyMultipleContext.CopyMethod);

        var changeMultipleIngredientFieldsViewModel = new ChangeMultipleIngredientFieldsViewModel(copyMultipleContext, customerFilter);
        return changeMultipleIngredientFieldsViewModel;
    }

    /// <summary>
    /// The two conditions are joined with And, so in effect Id &gt;= -1 is required: -2 fails,
    /// while -1 and 5 pass. The filter is returned only for CopyToNewCustomerSpecific, and every
    /// other method gets null.
    /// </summary>
    private static NorrorelFilter<ListCustomer> CreateCustomerFilter(CopyMethod copyMethod)
    {
        var customerFilter = new NorrorelFilter<ListCustomer>(x => x.Id, NorrorelFilterOperator.GreaterOrEqual,
            -1);

        customerFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.GreaterOrEqual,
            -2);

        if (copyMethod == CopyMethod.CopyToNewCustomerSpecific)
            return customerFilter;

        return null;
    }

    /// <summary>
    /// Creates a factory for this run, invokes GenericCopy closed over the given domain type, and
    /// returns its result, or null when a NorrorelException was handled.
    /// </summary>
    public static async Task<IEnumerable<IDomainObject>> Copy(ViewModelBase origin, IEnumerable<IListObject> sourceEntities,
        CopyMethod copyMethod, NorrorelDomainType domainType)
    {
        var copyMultipleFactory = new CopyMultipleFactory(origin, sourceEntities);
        // GenericCopy is closed over the domain and list types of the given NorrorelDomainType by
        // reflection.
        var methodInfo = typeof(CopyMultipleFactory).GetMethod(nameof(GenericCopy)).MakeGenericMethod([domainType.DomainObjectType, domainType.ListObjectType]);
        IEnumerable<IDomainObject> copiedEntities = null;

        try
        {
            // Invoke returns the async method's task, so awaiting it rethrows an exception from
            // GenericCopy's body as the exception itself, which the catch below can test.
            copiedEntities = await (Task<IEnumerable<IDomainObject>>)methodInfo.Invoke(copyMultipleFactory, [copyMethod]);
        }
        catch (Exception ex)
        {
            // NorrorelExceptions are reported and the method returns null; any other exception
            // propagates.
            if (ex is NorrorelException norrorelException)
                ExceptionHandler.Handle(norrorelException);
            else
                throw;
        }
        finally
        {
            // Both references are cleared on success, on handled errors and on rethrow, so the
            // factory no longer holds the view model or source list.
            copyMultipleFactory.ViewModel = null;
            copyMultipleFactory.SourceEntities = null;
        }

        return copiedEntities;
    }

    /// <summary>
    /// Runs on an instance whose state it sets itself, makes the customer read-only, skips the lock
    /// check, shows the dialog without an owner argument, and returns the copies only when the
    /// dialog result is true.
    /// </summary>
    public async Task<IEnumerable<IDomainObject>> CopyFormulasFromFormulaProject<TDomainObject, TListObject>(ViewModelBase origin, IEnumerable<IListObject> sourceEntities,
        CopyMethod copyMethod) where TDomainObject : Formula, new() where TListObject : class, IListObject
    {
        this.ViewModel = origin;
        this.SourceEntities = sourceEntities;

        // This placeholder with an empty dictionary is what the catch returns if CreateCopyContext
        // throws; a successful call replaces it.
        var copyMultipleContext = new CopyMultipleContext<TDomainObject>(sourceEntities, new Dictionary<int, TDomainObject>(), null, CopyMethod.CopyToNew, false);

        try
        {
            IDialogWrappable dialogWrappable;

            using (ViewModel.WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(ViewModel))
            {
                copyMultipleContext = await CreateCopyContext<TDomainObject>(ViewModel, copyMethod, SourceEntities);
                // Set before the dialog view model is built, so the dialog sees the customer as
                // read-only.
                copyMultipleContext.CustomerIsReadOnly = true;
                dialogWrappable = await CreateCopyMultipleDialogViewModel<TDomainObject, TListObject>(copyMultipleContext);

                if (dialogWrappable == null)
                {
                    await CloseWorkingCopies<TDomainObject, TListObject>(copyMultipleContext);
                    return null;
                }
            }

            var result = await ViewModel.DialogProvider.ShowDialog(dialogWrappable);

            // Working copies are closed whether the dialog was confirmed or not; null targets are
            // skipped here.
            foreach (var target in copyMultipleContext.TargetEntities.Values)
            {
                if (target is not null && target.WorkingCopyId != 0)
                    await ViewModel.ApiClient.Close(target);
            }

            // A false result returns null even though the server copies were made.
            if (result)
                return copyMultipleContext.TargetEntities.Values;

            return null;
        }
        catch (Exception ex)
        {
            if (ex is NorrorelException norrorelException)
            {
                ExceptionHandler.Handle(norrorelException);
                // On a handled NorrorelException the copies made so far are returned.
                return copyMultipleContext.TargetEntities.Values;
            }

            // Any other exception is rethrown with its stack trace kept.
            throw;
        }
    }
}
