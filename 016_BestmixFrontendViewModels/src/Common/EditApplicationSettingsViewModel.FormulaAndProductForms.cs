/*
 * Builds the form contexts for the formula, ingredient and product sections of the
 * application-settings dialog and stores them in the view model's context properties. The recipe
 * and ration general forms come from one shared builder that takes positional field bindings. Each
 * of these bindings reads a property of ApplicationSettings and writes the edited value back onto
 * WorkingCopy. The product forms use WorkingCopy as their entity, so edits land on that working
 * copy rather than on stored settings. The ingredient and tag builders are asynchronous because
 * they await a sub-builder or an API call before their context is set. The tag form also runs its
 * checkbox handler once at load to settle the folder field.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;

namespace Bestmix.Frontend.ViewModels.Common
{
    public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        #region Formula formcontexts

        /// <summary>
        /// Builds the recipe forms first and the ration forms second. Each half creates a batch of
        /// bindings, makes one call to the shared builder, then calls the builders for its
        /// section-specific contexts. All of it is synchronous and only assigns view-model context
        /// properties. Bindings and contexts are created fresh on every call, so calling it again
        /// replaces the earlier contexts.
        /// </summary>
        private void CreateFormulaSettingsFormContexts()
        {
            // The image is the first argument of the shared builder. It is the only argument that
            // is neither a binding nor null, and the ration call passes BestmixImage.Ration in its
            // place.
            NorrorelImage formulaType = BestmixImage.Recipe;
            // Each binding pairs a getter expression over ApplicationSettings with a setter that
            // copies the edited value onto WorkingCopy. The setter does nothing else, so it
            // returns Task.CompletedTask instead of being declared async.
            FormFieldBinding<bool, object> reportMaterialAvailability = new FormFieldBinding<bool, object>(x => x.RecipeReportMaterialAvailability, o =>
                                                                                                                                                {
                                                                                                                                                    WorkingCopy.RecipeReportMaterialAvailability = o;
                                                                                                                                                    return Task.CompletedTask;
                                                                                                                                                });
            // Recipe and ration keep separate properties for this option. The ration call further
            // down therefore gets its own binding to RationCalculateSupplySumRatio instead of
            // reusing this one.
            FormFieldBinding<bool, object> calculateSupplySumRatio = new FormFieldBinding<bool, object>(x => x.RecipeCalculateSupplySumRatio, o =>
                                                                                                                                              {
                                                                                                                                                  WorkingCopy.RecipeCalculateSupplySumRatio = o;
                                                                                                                                                  return Task.CompletedTask;
                                                                                                                                              });
            // The apply option is stored apart from the report option above. They are independent
            // booleans, and neither setter touches the other.
            FormFieldBinding<bool, object> applyMaterialAvailability = new FormFieldBinding<bool, object>(x => x.RecipeApplyMaterialAvailability, o =>
                                                                                                                                                  {
                                                                                                                                                      WorkingCopy.RecipeApplyMaterialAvailability = o;
                                                                                                                                                      return Task.CompletedTask;
                                                                                                                                                  });
            // This binding fills the sixth argument, counting the image as the first. The ration
            // call passes null there, so site availability is offered only on the recipe form.
            FormFieldBinding<bool, object> defaultSiteAvailability = new FormFieldBinding<bool, object>(x => x.RecipesDefaultSiteAvailability, o =>
                                                                                                                                                {
                                                                                                                                                    WorkingCopy.RecipesDefaultSiteAvailability = o;
                                                                                                                                                    return Task.CompletedTask;
                                                                                                                                                });
            // The property carries the General prefix, but this binding is passed only in the
            // recipe call. The ration call leaves the seventh argument null.
            FormFieldBinding<bool, object> subRecipesUnavailableInCustomer = new FormFieldBinding<bool, object>(x => x.GeneralSubRecipesUnavailableInCustomerRecipes, o =>
                                                                                                                                                                        {
                                                                                                                                                                            WorkingCopy.GeneralSubRecipesUnavailableInCustomerRecipes = o;
                                                                                                                                                                            return Task.CompletedTask;
                                                                                                                                                                        });
            // The post-processing status and sorting order are kept as name strings. These
            // bindings therefore use string for both type parameters, and the setter stores the
            // received string as it is.
            FormFieldBinding<string, string> postProcessingMinimalOptimizationStatusName = new FormFieldBinding<string, string>(x => x.PostProcessingMinimalOptimizationStatusName, o =>
                                                                                                                                                                                     {
                                                                                                                                                                                         WorkingCopy.PostProcessingMinimalOptimizationStatusName = o;
                                                                                                                                                                                         return Task.CompletedTask;
                                                                                                                                                                                     });
            FormFieldBinding<string, string> postProcessingSortingOrderName = new FormFieldBinding<string, string>(x => x.PostProcessingSortingOrderName, o =>
                                                                                                                                                            {
                                                                                                                                                                WorkingCopy.PostProcessingSortingOrderName = o;
                                                                                                                                                                return Task.CompletedTask;
                                                                                                                                                            });
            // The reference recipe type is also stored by name. This binding and the
            // framework-link binding below fill the last two arguments, which the ration call
            // passes as null.
            FormFieldBinding<string, string> recipeTypeName = new FormFieldBinding<string, string>(x => x.ReferenceRecipeTypeName, o =>
                                                                                                                                   {
                                                                                                                                       WorkingCopy.ReferenceRecipeTypeName = o;
                                                                                                                                       return Task.CompletedTask;
                                                                                                                                   });
            FormFieldBinding<string, string> copyFrameworkLinkName = new FormFieldBinding<string, string>(x => x.CopyFrameworkLinkName, o =>
                                                                                                                                        {
                                                                                                                                            WorkingCopy.CopyFrameworkLinkName = o;
                                                                                                                                            return Task.CompletedTask;
                                                                                                                                        });

            // The argument list is positional and shared with the ration form. A null slot leaves
            // that option out of the recipe form, so every binding must stay in its own position.
            // Swapping two bool bindings would still compile but would bind the wrong setting.
            GeneralRecipeFormContext = CreateCommonFormulaSettingsFormContext(formulaType,
                                                                              reportMaterialAvailability,
                                                                              calculateSupplySumRatio,
                                                                              applyMaterialAvailability,
                                                                              null,
                                                                              defaultSiteAvailability,
                                                                              subRecipesUnavailableInCustomer,
                                                                              postProcessingMinimalOptimizationStatusName,
                                                                              postProcessingSortingOrderName,
                                                                              null,
                                                                              null,
                                                                              null,
                                                                              null,
                                                                              recipeTypeName,
                                                                              copyFrameworkLinkName);

            // These recipe-only contexts are built by their own methods after the general recipe
            // form and assigned one at a time. None of them takes any of the bindings created
            // above.
            RecipeSavingOptionsForIngredientPricesFormContext = CreateRecipeSavingOptionsForIngredientPricesFormContext();
            RecipeActionWhenNoIngredientPriceFormContext = CreateRecipeActionWhenNoIngredientPriceFormContext();
            RecipeUseProductionParametersAsConstraintsFormContext = CreateRecipeUseProductionParametersAsConstraintsFormContext();
            // The declaration context is built only for recipes. The ration half of this method
            // creates no counterpart.
            RecipeDeclarationSettingsFormContext = CreateRecipeDeclarationSettingsContext();

            // The cost-constraint context is created here with no feature check in this method.
            // The cost-constraint row of the evaluation optimization grid, by contrast, is added
            // only when Permissions reports that feature.
            RecipeCostConstraintOptimizationFormContext = CreateRecipeCostConstraintOptimizationFormContext();

            // The ration forms reuse the same shared builder. Only this image and the bindings
            // passed with it differ from the recipe call.
            NorrorelImage rationFormulaType = BestmixImage.Ration;
            // The first three ration bindings sit in the same positions as their recipe
            // counterparts but write the Ration-prefixed properties. This keeps recipe and ration
            // settings independent of each other.
            FormFieldBinding<bool, object> reportMaterialAvailabilityRation = new FormFieldBinding<bool, object>(x => x.RationReportMaterialAvailability, o =>
                                                                                                                                     {
                                                                                                                                         WorkingCopy.RationReportMaterialAvailability = o;
                                                                                                                                         return Task.CompletedTask;
                                                                                                                                     });
            FormFieldBinding<bool, object> calculateSupplySumRatioRation = new FormFieldBinding<bool, object>(x => x.RationCalculateSupplySumRatio, o =>
                                                                                                                                                   {
                                                                                                                                                       WorkingCopy.RationCalculateSupplySumRatio = o;
                                                                                                                                                       return Task.CompletedTask;
                                                                                                                                                   });
            FormFieldBinding<bool, object> applyMaterialAvailabilityRation = new FormFieldBinding<bool, object>(x => x.RationApplyMaterialAvailability, o =>
                                                                                                                                                       {
                                                                                                                                                           WorkingCopy.RationApplyMaterialAvailability = o;
                                                                                                                                                           return Task.CompletedTask;
                                                                                                                                                       });
            // Suboptimal DM fills the fifth argument, which the recipe call passes as null, so
            // this checkbox appears only on the ration form.
            FormFieldBinding<bool, object> allowSuboptimalDMRation = new FormFieldBinding<bool, object>(x => x.RationAllowSuboptimalDM, o =>
                                                                                                                                                           {
                                                                                                                                                               WorkingCopy.RationAllowSuboptimalDM = o;
                                                                                                                                                               return Task.CompletedTask;
                                                                                                                                                           });
            // This binding and the three after it take the tenth to thirteenth arguments. The
            // recipe call leaves all four null.
            FormFieldBinding<bool, object> calculateConstraintsForSubrecipesRation = new FormFieldBinding<bool, object>(x => x.RationCalculateConstraintsForSubrecipes, o =>
                                                                                                                                                     {
                                                                                                                                                         WorkingCopy.RationCalculateConstraintsForSubrecipes = o;
                                                                                                                                                         return Task.CompletedTask;
                                                                                                                                                     });
            FormFieldBinding<bool, object> useSubRecipeOverlayPriceDuringOptimizationRation = new FormFieldBinding<bool, object>(x => x.RationUseSubRecipeOverlayPriceDuringOptimization,
                                                                                                                         o =>
                                                                                                                         {
                                                                                                                             WorkingCopy.RationUseSubRecipeOverlayPriceDuringOptimization = o;
                                                                                                                             return Task.CompletedTask;
                                                                                                                         });
            FormFieldBinding<bool, object> overwriteLowerUpperLimitWhenUpdatingConcentrateRation =
                new FormFieldBinding<bool, object>(x => x.RationOverwriteLowerUpperLimitWhenUpdatingConcentrate,
                                                    o =>
                                                    {
                                                        WorkingCopy.RationOverwriteLowerUpperLimitWhenUpdatingConcentrate = o;
                                                        return Task.CompletedTask;
                                                    });
            // This is the last ration-only binding and fills the thirteenth argument. The two
            // arguments after it, for recipe type and framework link, are null for ration.
            FormFieldBinding<bool, object> addCostConcentrateToRecipeFromRationRation =
                new FormFieldBinding<bool, object>(x => x.RationAddCostConcentrateToRecipeFromRation,
                                                    o =>
                                                    {
                                                        WorkingCopy.RationAddCostConcentrateToRecipeFromRation = o;
                                                        return Task.CompletedTask;
                                                    });

            // Same positional layout as the recipe call. Ration passes a binding for suboptimal DM
            // and the four concentrate and subrecipe options, and null for the recipe-only fields
            // such as site availability, post-processing, recipe type and framework link.
            GeneralRationFormContext = CreateCommonFormulaSettingsFormContext(rationFormulaType,
                                                                              reportMaterialAvailabilityRation,
                                                                              calculateSupplySumRatioRation,
                                                                              applyMaterialAvailabilityRation,
                                                                              allowSuboptimalDMRation,
                                                                              null,
                                                                              null,
                                                                              null,
                                                                              null,
                                                                              calculateConstraintsForSubrecipesRation,
                                                                              useSubRecipeOverlayPriceDuringOptimizationRation,
                                                                              overwriteLowerUpperLimitWhenUpdatingConcentrateRation,
                                                                              addCostConcentrateToRecipeFromRationRation,
                                                                              null,
                                                                              null);

            // Ration gets its own saving, no-price and production-parameter contexts, matching
            // three of the recipe ones.
            RationSavingOptionsForIngredientPricesFormContext = CreateRationSavingOptionsForIngredientPricesFormContext();
            RationActionWhenNoIngredientPriceFormContext = CreateRationActionWhenNoIngredientPriceFormContext();
            RationUseProductionParametersAsConstraintsFormContext = CreateRationUseProductionParametersAsConstraintsFormContext();

            // This runs after every formula form context has been built, so it comes last in the
            // method.
            SetPricePostfixToken();
        }

        #endregion Formula formcontexts

        #region Ingredient formcontexts

        /// <summary>
        /// The calculate-ingredient form is built only when the feature is licensed. Without it,
        /// CalculateIngredientSettingsFormContext keeps whatever value it had before, which the
        /// view has to tolerate.
        /// </summary>
        private async Task CreateIngredientSettingsFormContexts()
        {
            // The three synchronous builders run in this order, and each result is assigned before
            // the next builder starts.
            GeneralIngredientFormContext = CreateGeneralIngredientFormContext();

            SaveAsIngredientFormContext = CreateIngredientSaveAsIngredientContext();

            // The price-list context is built before the feature check, so it exists whether or
            // not the calculate-ingredient feature is licensed.
            IngredientsPriceListsSettingsFormContext = CreateIngredientsPriceListsSettingsFormContext();

            // Unlike the other ingredient contexts, this one is awaited, so the calls that come
            // before it finish first.
            if (Permissions.HasFeature(BestmixFeature.CalculateIngredient))
            {
                // The property is assigned only after the awaited builder completes. It therefore
                // becomes available later than the three contexts above.
                CalculateIngredientSettingsFormContext = await CreateGeneralFormCtx();
            }
        }

        #endregion

        #region Product

        /// <summary>
        /// This form holds one checkbox under a title. It binds to the working copy, so changes
        /// stay pending until the dialog confirms.
        /// </summary>
        private void CreateProductMasterFormContext()
        {
            // A new context is created on each call, so building again replaces
            // ProductMasterFormContext instead of adding fields to the old one.
            NorrorelFormContext<ApplicationSettings> ctx = new NorrorelFormContext<ApplicationSettings>();

            ctx.AddFieldTitle(BestmixToken.Field_ProductMaster_Title);

            // Only a getter expression is passed. Unlike the product-version and tag fields, no
            // edit callback is given, so this method attaches no handler to the checkbox.
            ctx.AddFieldCheckBox(BestmixToken.Field_ApplicationSetting_AutomaticallyCreateProductMaster, entity => entity.AutomaticallyCreateProductMaster);

            // Entity is set only after all fields are added, and the context is published last.
            // Bindings therefore see a complete form when the property is raised.
            ctx.Entity = WorkingCopy;
            ProductMasterFormContext = ctx;
        }

        /// <summary>
        /// Builds the product-version form: a title and one required whole-number field for the
        /// starting version number, bound to WorkingCopy.
        /// </summary>
        private void CreateProductVersionFormContext()
        {
            NorrorelFormContext<ApplicationSettings> ctx = new NorrorelFormContext<ApplicationSettings>();

            ctx.AddFieldTitle(BestmixToken.Field_SelectProductVersion_Title);

            // A missing start value is defaulted to 1 before the field is bound. The required
            // numeric field then never opens empty, and saving keeps 1 unless the user changes it.
            if (!WorkingCopy.ProductVersionStart.HasValue)
            {
                // An existing value, for example 5, is left untouched; only a missing value
                // becomes 1. This write lands on WorkingCopy before the user sees the form.
                WorkingCopy.ProductVersionStart = 1;
            }

            // The field is shown eight characters wide and reads ProductVersionStart through the
            // getter. After the default above, it opens with either the stored value or 1.
            ctx.AddFieldNumericInt(BestmixToken.Field_ProductVersionStart, entity => entity.ProductVersionStart, DisplayWidth.Characters8, async x =>
                                                                                                                                          {
                                                                                                                                              // The cast keeps the nullable type of the property.
                                                                                                                                              // The field is required, so the form is expected to
                                                                                                                                              // reject an empty value on its own.
                                                                                                                                              WorkingCopy.ProductVersionStart = (int?)x;
                                                                                                                                              // This only satisfies the async delegate signature.
                                                                                                                                              // It does no work.
                                                                                                                                              await Task.FromResult(true);
                                                                                                                                          }).WithIsRequired(true);

            ctx.Entity = WorkingCopy;
            ProductVersionFormContext = ctx;
        }

        /// <summary>
        /// This is async because the tag folders are fetched from the API before the lookup field
        /// can be built. Only folders the user may read and whose domain type is Tag are offered,
        /// so a default folder outside that list cannot be chosen here.
        /// </summary>
        private async Task CreateProductTagFormContext()
        {
            NorrorelFormContext<ApplicationSettings> ctx = new NorrorelFormContext<ApplicationSettings>();

            // Both conditions are sent as string pairs, and true.ToString() gives "True". The
            // HasReadPermission key comes from nameof and follows any rename of that property,
            // whereas DomainTypeName is a fixed literal.
            ApiFilter filter = new ApiFilter
                               {
                                   {nameof(ListObject.HasReadPermission), true.ToString()},
                                   {"DomainTypeName", BestmixDomainType.Tag.Name}
                               };

            // If the call returns an empty list, the lookup has nothing to offer while it is still
            // required whenever UseTags is set.
            IList<ListFolder> folders = await ApiClient.GetListObjects<ListFolder>(filter);

            // The title uses the plural translate token of the Tag domain type rather than a token
            // of its own.
            ctx.AddFieldTitle(BestmixDomainType.Tag.TranslateTokenPlural);

            // OnUseProductTagsEdited runs on every checkbox change. It keeps the folder field's
            // visibility and required state in step with the flag. The read-only state is
            // re-evaluated through UseTagsReadOnly rather than fixed once.
            ctx.AddFieldCheckBox(BestmixToken.Field_UseTags, entity => entity.UseTags, OnUseProductTagsEdited)
               .WithDynamicIsReadOnly(() => UseTagsReadOnly)
               .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixDomainType.Product.Image, BestmixToken.UiLabel_UseTagsInformationTitle, BestmixToken.UiLabel_UseTagsInformationMessage, this));

            // The lookup displays DefaultProductTagFolder but writes only
            // DefaultProductTagFolderId. The saved value is the id, and clearing the selection
            // stores null.
            ctx.AddFieldForeignKeyLookup(null,
                                         this,
                                         BestmixToken.Field_DefaultTagFolder,
                                         entity => entity.DefaultProductTagFolder,
                                         folders,
                                         additionalOnSelectItemChanged: x =>
                                                                {
                                                                    WorkingCopy.DefaultProductTagFolderId = x?.Id;
                                                                    return Task.CompletedTask;
                                                                }).WithIndentation(25)
                                  .WithDynamicIsVisible(() => DefaultTagFolderIsVisibleAndRequired)
                                  .WithDynamicIsRequired(() => DefaultTagFolderIsVisibleAndRequired);

            // The entity is attached before the initial handler call. At that point the context is
            // still not stored in ProductTagFormContext.
            ctx.Entity = WorkingCopy;
            // The handler is called once by hand with the stored flag, because the checkbox
            // callback fires only on user edits. Without this call, the folder field would start
            // with the default flag state regardless of UseTags. This call also clears a stale
            // folder id when tags are off at load.
            await OnUseProductTagsEdited(WorkingCopy.UseTags);
            // The context is published only after the initial visibility is settled, so the view
            // never shows a transient state.
            ProductTagFormContext = ctx;
        }

        /// <summary>
        /// This sets the folder field's visible and required state from the flag.
        /// </summary>
        private async Task OnUseProductTagsEdited(bool useTags)
        {
            // One flag drives both the folder field's visibility and its required state. The
            // folder is required exactly when it is shown, so a hidden folder field is never
            // required.
            DefaultTagFolderIsVisibleAndRequired = useTags;

            // When tags are turned off, the default folder is dropped. Turning them on again does
            // not restore it, and the user must pick a folder again.
            if (!useTags)
            {
                // Only the id property is cleared, which matches the lookup callback, since that
                // callback also writes only the id.
                WorkingCopy.DefaultProductTagFolderId = null;
            }

            // The notification is raised by hand so that dynamic visibility and required checks
            // bound to this property refresh.
            NotifyOfPropertyChange(nameof(DefaultTagFolderIsVisibleAndRequired));
            // The method contains no real asynchronous work. This await lets the async signature
            // fit the Task-returning checkbox callback and be awaited at load.
            await Task.CompletedTask;
        }

        #endregion
    }
}
