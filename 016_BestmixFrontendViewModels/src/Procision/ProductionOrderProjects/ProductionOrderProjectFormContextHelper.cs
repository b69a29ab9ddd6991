/*
 * Builds the form fields for production order project views: a header form and a settings form.
 * ExtendEntityHeaderFormContext re-keys the entity's existing fields and adds type, template,
 * animal type and memo fields, depending on the flags in the form origin.
 * ExtendProductionOrderProjectFormContext adds pricelist, production line, optimization type and
 * allowed deviation fields. Lookup selections are handed to shared functions run on the owner view
 * model with the chosen item's id. Optimization type and allowed deviation are written straight
 * onto the entity. GetOrCreateUserTemplateKey derives a separate user setting key for each
 * template.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects
{
    public class ProductionOrderProjectFormContextHelper
    {
        /// <summary>
        /// The key name joins the base key's name and the template id, so templateId 7 on a key
        /// named "Layout" gives "Layout_7" in the ProductionOrderProject category.
        /// </summary>
        public static NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey, int templateId)
        {
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ProductionOrderProject, $"{userSettingKey.Name}_{templateId}");
        }

        /// <summary>
        /// formOrigin is tested with HasFlag, so a value carrying both CreateNewView and
        /// EditGeneralView runs the blocks for both origins. A value with neither flag leaves the
        /// context unchanged.
        /// </summary>
        public void ExtendEntityHeaderFormContext<TViewModel>(NorrorelFormContext2<TViewModel> ctx, TViewModel ownerViewModel, ProductionOrderProjectHeaderFormOrigin formOrigin)
            where TViewModel : ViewModelBase, IHasEntity<ProductionOrderProject>, IHasAnimalTypes
        {
            if (formOrigin.HasFlag(ProductionOrderProjectHeaderFormOrigin.CreateNewView) || formOrigin.HasFlag(ProductionOrderProjectHeaderFormOrigin.EditGeneralView))
            {
                // These fields are fetched with GetField rather than added, and only their keys
                // are set.
                ctx.GetField(x => x.Entity.Code).Key = ProductionOrderProjectFormFieldKey.Code;
                ctx.GetField(x => x.Entity.Description).Key = ProductionOrderProjectFormFieldKey.Descr;
                ctx.GetField(x => x.Entity.ExtendedDescription).Key = ProductionOrderProjectFormFieldKey.ExtDescr;
            }


            if (formOrigin.HasFlag(ProductionOrderProjectHeaderFormOrigin.CreateNewView))
            {
                // The create view keys the Folder field itself.
                ctx.GetField(x => x.Entity.Folder).Key = ProductionOrderProjectFormFieldKey.Folder;
            }


            if (formOrigin.HasFlag(ProductionOrderProjectHeaderFormOrigin.EditGeneralView))
            {
                // The edit view keys the field bound to the folder's DisplayValue instead, so the
                // same Folder key points at a different binding in each origin.
                ctx.GetField(x => x.Entity.Folder.DisplayValue).Key = ProductionOrderProjectFormFieldKey.Folder;
            }


            if (formOrigin.HasFlag(ProductionOrderProjectHeaderFormOrigin.CreateNewView) || formOrigin.HasFlag(ProductionOrderProjectHeaderFormOrigin.EditGeneralView))
            {
                // Type and template are shown one-way and read-only. Type displays the translated
                // value of the entity's domain subtype token.
                ctx.AddFieldText(FormFieldKeys.ProductionOrderProjectFormFieldKey.Type.TranslateToken, x => x.Entity.DomainSubType.TranslateToken.TokenTranslatedValue, displayWidth: DisplayWidth.W300)
                    .WithIsOneWayBinding(true)
                    .WithIsReadOnly(true)
                    .WithKey(FormFieldKeys.ProductionOrderProjectFormFieldKey.Type);

                ctx.AddFieldText(FormFieldKeys.ProductionOrderProjectFormFieldKey.Template.TranslateToken, x => x.Entity.ProductionOrderProjectTemplate, displayWidth: DisplayWidth.W300)
                    .WithIsOneWayBinding(true)
                    .WithIsReadOnly(true)
                    .WithKey(FormFieldKeys.ProductionOrderProjectFormFieldKey.Template);

                // The choices come from ownerViewModel.AnimalTypes on each call of the delegate.
                // The lookup reports a chosen item through wip, and the value is hidden when the
                // user lacks permission.
                ctx.AddFieldForeignKeyLookup<TViewModel, ProductionOrderProject, ListAnimalType>(ownerViewModel,
                    BestmixToken.UILabel_UseNutrientSelectionOfAnimalType,
                    x => x.Entity.AnimalType!,
                    () => ownerViewModel.AnimalTypes,
                    () => new NorrorelFilter<ListProductionLine>(),
                    NorrorelApiFunction.Nothing,
                    wip)
                    .WithKey(ProductionOrderProjectFormFieldKey.AnimalType)
                    .GridContext.HideLookupEditValueWhenNoPermission = true;

                // This local function captures ownerViewModel and formOrigin, so the lookup
                // callback needs only the selected animal type.
                Task wip(ListAnimalType animalType)
                {
                    return AnimalTypeChanged(ownerViewModel, animalType, formOrigin);
                }


                ctx.AddFieldText(FormFieldKeys.ProductionOrderProjectFormFieldKey.Memo.TranslateToken, x => x.Entity.Memo, displayWidth: DisplayWidth.W600)
                   .WithDisplayHeightInPixels(100)
                   .WithKey(FormFieldKeys.ProductionOrderProjectFormFieldKey.Memo);
            }


        }

        /// <summary>
        /// A cleared selection sends a null id, because animalType?.Id yields null. The nutrient
        /// refresh waits until the shared function has finished. It is only requested from the edit
        /// general view.
        /// </summary>
        private static async Task AnimalTypeChanged<TViewModel>(TViewModel ownerViewModel, ListAnimalType animalType, ProductionOrderProjectHeaderFormOrigin formOrigin)
            where TViewModel : ViewModelBase, IHasEntity<ProductionOrderProject>
        {
            await ownerViewModel
                    .ExecuteSharedFunction(Domain.SharedFunctions.SharedFunction.ProductionOrderProjectSetAnimalType, ownerViewModel.Entity, new FunctionArgument().WithInt(animalType?.Id));

            if (formOrigin.HasFlag(ProductionOrderProjectHeaderFormOrigin.EditGeneralView))
            {
                // The parent is cast directly, so in this case it must be a
                // ProductionOrderProjectEditViewModel. A null NutrientsViewModel skips the
                // refresh.
                if (ownerViewModel is ProductionOrderProjectGeneralViewModel egvm)
                {
                    ((ProductionOrderProjectEditViewModel)egvm.ParentViewModel).NutrientsViewModel?.RefreshNutrientSelectionTableOnNextActivate();
                }
            }
        }


        /// <summary>
        /// The owner must supply pricelists, production lines and the allowed deviation visibility
        /// flag that these fields read.
        /// </summary>
        public void ExtendProductionOrderProjectFormContext<TViewModel>(NorrorelFormContext2<TViewModel> ctx, TViewModel ownerViewModel)
            where TViewModel : ViewModelBase, IHasEntity<ProductionOrderProject>, IHasPricelists, IHasProductionLines, IHasAllowedDeviation
        {
            ctx.AddFieldForeignKeyLookup<TViewModel, ProductionOrderProject, ListIngredientPricelist>(ownerViewModel,
            BestmixToken.UILabel_Priceliste,
            x => x.Entity.IngredientPricelist!,
            () => ownerViewModel.Pricelists,
            () => new NorrorelFilter<ListProductionLine>(),
            NorrorelApiFunction.Nothing,
            wiq)
            .WithKey(ProductionOrderProjectFormFieldKey.Pricelist)
            .GridContext.HideLookupEditValueWhenNoPermission = true;

            // This adapter captures ownerViewModel for the pricelist lookup callback.
            Task wiq(ListIngredientPricelist pricelist)
            {
                return PricelistChanged(ownerViewModel, pricelist);
            }


            ctx.AddFieldForeignKeyLookup<TViewModel, ProductionOrderProject, ListProductionLine>(ownerViewModel,
            BestmixToken.UILabel_ProductionLine,
            x => x.Entity.ProductionLine!,
            () => ownerViewModel.ProductionLines,
            () => new NorrorelFilter<ListProductionLine>(),
            NorrorelApiFunction.Nothing,
            wir)
            .WithKey(ProductionOrderProjectFormFieldKey.ProductionLine)
            .GridContext.HideLookupEditValueWhenNoPermission = true;

            // This adapter captures ownerViewModel for the production line lookup callback.
            Task wir(ListProductionLine productionLine)
            {
                return ProductionLineChanged(ownerViewModel, productionLine);
            }



            // The field binds the optimization type's name string, and the callback turns the
            // chosen name back into a BestmixFormulaOptimizationType.
            ctx.AddFieldEnumLookup(
                BestmixToken.UILabel_OptimizationType,
                x => x.Entity.OptimizationTypeName,
                BestmixFormulaOptimizationType.GetAll(),
                async name =>
                {
                    await OptimizationTypeChanged(ownerViewModel, BestmixFormulaOptimizationType.GetByName(name));
                    // The entity is updated first, and then ShowAllowedDeviation is announced, so
                    // anything bound to it can re-read its value after the change.
                    ownerViewModel.NotifyOfPropertyChange("ShowAllowedDeviation");
                },
                DisplayWidth.W300
                ).WithKey(ProductionOrderProjectFormFieldKey.OptimizationType);


            // The label adds a grams unit to the translated text. The visibility is read from
            // ShowAllowedDeviation once, when the field is built.
            ctx.AddFieldNumericInt(
                NorrorelTranslateToken.FromText(BestmixToken.UILabel_AllowedDeviation + " (g)"),
                x => x.Entity.VisualAllowedDeviation,
                DisplayWidth.W300,
                onFieldUserEdited: allowedDeviation => AllowedDeviationChanged(ownerViewModel, allowedDeviation)
                ).WithKey(FormFieldKeys.ProductionOrderProjectFormFieldKey.AllowedDeviation)
                .WithIsVisible(ownerViewModel.ShowAllowedDeviation);

        }

        /// <summary>
        /// The entity is passed together with the pricelist id, or null when the selection is
        /// cleared. The shared function applies the change.
        /// </summary>
        private static async Task PricelistChanged<TViewModel>(TViewModel ownerViewModel, ListIngredientPricelist pricelist)
            where TViewModel : ViewModelBase, IHasEntity<ProductionOrderProject>
        {
            var result = await ownerViewModel
                    .ExecuteSharedFunction(Bestmix.Domain.SharedFunctions.SharedFunction.ProductionOrderProjectSetPricelist, ownerViewModel.Entity, new FunctionArgument().WithInt(pricelist?.Id));
        }

        /// <summary>
        /// This works like PricelistChanged, but sends the production line id, or null when the
        /// selection is cleared.
        /// </summary>
        private static async Task ProductionLineChanged<TViewModel>(TViewModel ownerViewModel, ListProductionLine productionLine)
            where TViewModel : ViewModelBase, IHasEntity<ProductionOrderProject>
        {
            var result = await ownerViewModel
                    .ExecuteSharedFunction(Bestmix.Domain.SharedFunctions.SharedFunction.ProductionOrderProjectSetProductionLine, ownerViewModel.Entity, new FunctionArgument().WithInt(productionLine?.Id));

        }

        private static async Task OptimizationTypeChanged<TViewModel>(TViewModel ownerViewModel, BestmixFormulaOptimizationType optimizationType)
            where TViewModel : IHasEntity<ProductionOrderProject>
        {
            // The entity stores only the name, matching the name-bound lookup field.
            ownerViewModel.Entity.OptimizationTypeName = optimizationType.Name;

            // Awaiting a completed task lets this synchronous assignment fit the async callback
            // signature.
            await Task.CompletedTask;
        }

        private static async Task AllowedDeviationChanged<TViewModel>(TViewModel ownerViewModel, double? allowedDeviation)
          where TViewModel : ViewModelBase, IHasEntity<ProductionOrderProject>
        {
            // A null value is stored as it is, which clears the entity's visual allowed deviation.
            ownerViewModel.Entity.VisualAllowedDeviation = allowedDeviation;
            await Task.CompletedTask;
        }

    }
}
