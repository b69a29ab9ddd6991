/*
 * Copies sample ingredients, formulas and recipes into new domain entities, using copy contexts
 * and, for formulas and rations, a wizard dialog. Each method stores the calling view model and
 * source entity in the shared ViewModel and SourceEntity members while it runs, and clears them
 * again in its finally block. Preparation runs under a wait cursor and a busy indicator, and the
 * wizard is shown only after both are disposed. The recipe-to-ration path first creates a
 * working-copy ration on the API. It then converts a recipe copy into that ration through a shared
 * function before building the wizard pages. NorrorelException is reported through
 * ExceptionHandler, and every other exception is rethrown.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Dtos.Copy;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy
{
    public partial class CopyFactory
    {
        /// <summary>
        /// Builds a sample ingredient copy without a wizard, then sets its equation and customer
        /// keys, its analysis and its sample selection values from the options.
        /// </summary>
        public async Task<Ingredient?> CopySampleIngredient<TViewModel>(TViewModel origin, ListIngredient copySource, IngredientCopyOptions ctx) where TViewModel : ViewModelBase
        {
            // Shared state read by CreateCopyContext and the other helpers; the finally block
            // resets it, so overlapping calls on one factory would overwrite each other.
            ViewModel = origin;
            SourceEntity = copySource;

            Ingredient? result = null;

            try
            {
                IngredientCopyContext<Ingredient> copyContext;
                using (ViewModel.WaitCursor.CreateWaitCursor(false))
                {
                    using var _ = new BusyIndicator(ViewModel);

                    // The cast assumes CopySampleIngredient yields an IngredientCopyContext; any
                    // other type throws InvalidCastException, which is not handled below and
                    // propagates.
                    copyContext = (IngredientCopyContext<Ingredient>)await CreateCopyContext<Ingredient>(ViewModel, new CopyArg(CopyMethod.CopySampleIngredient, null!), SourceEntity, null, new CopyIngredientArgument()
                    {
                        ExcludeAnalysisOverlays = true,
                    });
                    //Set analysis and ids
                    await ViewModel.ChainFunction(NorrorelApiFunction.SetForeignKey, new FunctionArgument().WithString("EquationId").WithInt(ctx.EquationId))
                    .ChainFunction(NorrorelApiFunction.SetForeignKey, new FunctionArgument().WithString("CustomerId").WithInt(ctx.CustomerId.GetValueOrDefault(-1)))
                    .Execute(copyContext.TargetEntity);

                    // Applies the caller's analysis to the target, passing the system's dry-matter
                    // nutrient id.
                    copyContext.TargetEntity.UpdateAnalysis(ctx.Analysis, _applicationSettings.SystemNutrientDryMatterId.Value);
                    copyContext.TargetEntity.SampleSelectionValues = ctx.SampleSelectionValues;

                }

                // Assigned only after the wait cursor and busy indicator are disposed and every
                // step has succeeded.
                result = copyContext.TargetEntity;
            }
            catch (Exception e)
            {
                // Only NorrorelException is handled, and it returns null here because result is
                // assigned only after every step has succeeded. Any other exception propagates.
                if (e is NorrorelException ex)
                {
                    ExceptionHandler.Handle(ex);
                    return result;
                }
                throw;
            }
            finally
            {
                // Cleared on every exit path, including rethrown exceptions.
                SourceEntity = null;
                ViewModel = null;

            }

            return result;
        }

        /// <summary>
        /// Runs the copy wizard for a formula type and returns the target entity only when the user
        /// confirms it.
        /// </summary>
        public async Task<Formula?> CopyFormulaFromFormulaProject<TDomainObject, TListObject>(ViewModelBase origin, IListObject sourceEntity, CopyMethod copyMethod)
            where TDomainObject : Formula, new()
            where TListObject : class, IListObject
        {
            ViewModel = origin;
            SourceEntity = sourceEntity;
            // Placeholder context with an empty TDomainObject, so the catch block can always read
            // TargetEntity even if CreateCopyContext fails.
            var copyContext = new CopyContext<TDomainObject>(sourceEntity, new TDomainObject(), null, CopyMethod.CopyToExisting, false, null, false);

            WizardContext wizardContext;
            try
            {

                using (ViewModel.WaitCursor.CreateWaitCursor(false))
                {
                    using var _ = new BusyIndicator(ViewModel);
                    // Used only to choose the wizard window image.
                    var domainType = NorrorelDomainType.GetByType<TDomainObject>();

                    copyContext = await CreateCopyContext<TDomainObject>(ViewModel, new CopyArg(copyMethod, null!), SourceEntity);
                    copyContext.CustomerIsReadOnly = true;
                    // Customer-specific only for CopyToNewCustomerSpecific; the customer cannot be
                    // changed in the wizard.
                    copyContext.IsCustomerSpecific = copyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific;

                    var pages = await CreateCopyPages<TDomainObject, TListObject>(copyContext);

                    // For SaveAs the title is built from the source's lowercased domain-type name
                    // and its display value; an unlisted method throws NotImplementedException,
                    // which is rethrown rather than handled.
                    var copyMethodWizardTitle = copyContext.CopyMethod switch
                    {
                        CopyMethod.CopyToNew => NorrorelTranslateToken.Button_CopyToNew,
                        CopyMethod.CopyToNewCustomerSpecific => BestmixToken.UiLabel_CopyToCustomerSpecific,
                        CopyMethod.CopyToExisting => NorrorelTranslateToken.Button_CopyToExisting,
                        CopyMethod.SaveAs => BestmixToken.UiLabel_SaveAsFor.WithParams(((IMapsToDomainType)copyContext.SourceEntity).GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), ((IHasDisplayValue)copyContext.SourceEntity).DisplayValue),
                        _ => throw new NotImplementedException(nameof(CopyMethod) + ' ' + copyContext.CopyMethod),
                    };

                    // The window size setting defaults to 900 by 600, and the settings also
                    // receive whether there is exactly one page.
                    var wizardSettings = new WizardSettings(copyMethodWizardTitle, domainType.Image,
                        ViewModel.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.wizard_Copy_Window, 900, 600),
                        UserSettingKey.WizardProgressBarIsCollapsed, pages.Count == 1, true);
                    wizardContext = new WizardContext(pages, wizardSettings);
                    await wizardContext.SyncPages(true);

                }

                // ShowWizard's result decides the return value: on true the target is returned,
                // otherwise null.
                return await ViewModel.DialogProvider.ShowWizard(wizardContext, ViewModel) ? copyContext.TargetEntity : null;
            }
            catch (Exception e)
            {
                if (e is NorrorelException ex)
                {
                    ExceptionHandler.Handle(ex);
                    // On a handled NorrorelException the current target is returned. This can be
                    // the empty placeholder entity if the failure came before the copy context was
                    // created.
                    return copyContext.TargetEntity;
                }
                throw;
            }
            finally
            {
                // Cleared so the factory holds no reference to the view model after the call.
                ViewModel = null!;
                SourceEntity = null!;
            }
        }

        /// <summary>
        /// Converts a recipe into a new ration through an API working copy, then lets the user
        /// finish the copy in the wizard.
        /// </summary>
        public async Task<IDomainObject?> CopyRecipeToRation(ViewModelBase origin, IListObject sourceEntity, CopyMethod copyMethod, bool isSelectiveCopy = false, string entityPassword = null!)
        {
            ViewModel = origin;
            SourceEntity = sourceEntity;
            // The context starts with an empty Ration so that catch and finally can check
            // TargetEntity before the conversion has run.
            var copyContext = new FormulaCopyContext<Ration>(sourceEntity, new Ration(), new CopyRationArgument(), new CopyArg(copyMethod, null!, isSelectiveCopy, CustomCopyType.CopyRecipeToRation, null));

            try
            {
                WizardContext wizardContext;

                using (ViewModel.WaitCursor.CreateWaitCursor(false))
                {
                    using var _ = new BusyIndicator(ViewModel);


                    // Create a working copy of the ration to operate on
                    // This must be done seperately since simple libraries or projects would have the same API client ID but a different workingcopy id
                    // A mocked ration prevents conflicts with functions in the convert step
                    var result = await ViewModel.ExecuteFunction(ApiFunction.RationCreateWithWorkingCopy, new Domain.DomainObjects.Formulas.Ration() as IDomainObject, new FunctionArgument());
                    // Deserialised from the function's JSON result; the null-forgiving operator
                    // assumes the call returned a ration.
                    var mockRation = result.Result.Json.FromJson<Domain.DomainObjects.Formulas.Ration>()!;

                    // Registers the new working copy with the client so later calls can resolve it
                    // by WorkingCopyId.
                    ViewModel.ApiClient.RegisterOrUpdateLocalWorkingCopy(mockRation.WorkingCopyId, mockRation);

                    // Copy recipe
                    var copyRecipeContext = await CreateCopyContext<Recipe>(ViewModel, new CopyArg(copyMethod, entityPassword, isSelectiveCopy), SourceEntity, null, null, copyMethod == CopyMethod.CopyToExisting);
                    // The conversion targets the mock ration's working copy and identifies the
                    // recipe by the source's Id, so sourceEntity must implement IHasId.
                    var arg = new RecipeConvertToRationArg(mockRation.WorkingCopyId, ((IHasId)sourceEntity).Id);
                    // using FunctionResponse since an object will not be returned
                    var response = await ViewModel.ExecuteSharedFunction(SharedFunction.RecipeConvertToRation, copyRecipeContext.TargetEntity, arg);

                    // close hijacked copyRecipe workingcopy id
                    await ViewModel.ApiClient.Close(copyRecipeContext.TargetEntity);
                    // The converted ration comes back as JSON in the shared function response.
                    var ration = response.Result.Json.FromJson<Ration>()!;

                    // update in memory rationcopycontext
                    copyContext.TargetEntity = ration;
                    // Keeps an independent clone of the converted ration as the backup, separate
                    // from the instance the wizard edits.
                    copyContext.BackupEntity = NorrorelCloner.Clone(ration);

                    var pages = await CreateCopyPages<Ration, ListRation>(copyContext);

                    var copyMethodWizardTitle = copyContext.CopyMethod switch
                    {
                        CopyMethod.CopyToNew => NorrorelTranslateToken.Button_CopyToNew,
                        CopyMethod.CopyToNewCustomerSpecific => BestmixToken.UiLabel_CopyToCustomerSpecific,
                        CopyMethod.CopyToExisting => NorrorelTranslateToken.Button_CopyToExisting,
                        CopyMethod.SaveAs => BestmixToken.UiLabel_SaveAsFor.WithParams(((IMapsToDomainType)copyContext.SourceEntity).GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), ((IHasDisplayValue)copyContext.SourceEntity).DisplayValue),
                        _ => throw new NotImplementedException(nameof(CopyMethod) + ' ' + copyContext.CopyMethod),
                    };

                    // For a customer-specific copy the flag is set only when the converted ration
                    // carries a customer, with -1 meaning none.
                    if (copyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
                        copyContext.IsCustomerSpecific = ration.CustomerId != -1;

                    // With no pages the wizard is not shown; any open working copy is closed and
                    // null is returned.
                    if (pages == null)
                    {
                        if (copyContext.TargetEntity != null && copyContext.TargetEntity.WorkingCopyId != 0)
                            await ViewModel.ApiClient.Close(copyContext.TargetEntity);

                        return null;
                    }

                    var wizardSettings = new WizardSettings(copyMethodWizardTitle, BestmixDomainType.Ration.Image,
                        ViewModel.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.wizard_Copy_Window, 900, 600),
                        UserSettingKey.WizardProgressBarIsCollapsed, pages.Count == 1, true);
                    wizardContext = new WizardContext(pages, wizardSettings);
                    // Unlike the formula path, pages are synced here with false.
                    await wizardContext.SyncPages(false);
                }

                // On confirmation the converted ration is returned.
                if (await ViewModel.DialogProvider.ShowWizard(wizardContext, ViewModel)){
                    return copyContext.TargetEntity;
                }

                // On cancel the target's working copy is closed before returning null.
                if (copyContext.TargetEntity != null && copyContext.TargetEntity.WorkingCopyId != 0)
                    await ViewModel.ApiClient.Close(copyContext.TargetEntity);
                    
                return null;
            }
            catch (Exception e)
            {
                // Only NorrorelException is handled. Other exceptions still run the finally block
                // and then propagate.
                if (e is NorrorelException ex)
                {
                    ExceptionHandler.Handle(ex);
                    // Can return the empty placeholder ration if the exception came before the
                    // conversion replaced it.
                    return copyContext.TargetEntity;
                }
                throw;
            }
            finally
            {
                // Runs on every exit path: any target with a non-zero WorkingCopyId is closed,
                // using origin, which is the same view model still held in ViewModel.
                if (copyContext.TargetEntity != null && copyContext.TargetEntity.WorkingCopyId != 0)
                    await origin.ApiClient.Close(copyContext.TargetEntity);
                ViewModel = null!;
                SourceEntity = null!;
            }
        }
    }
}
