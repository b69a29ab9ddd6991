/*
 * Builds the product version of the formula parameter form: it fixes which tabs show, checks price
 * and result-parameter rights against product function permissions, and fills two
 * general-parameter sections with fields bound to the Product entity. A WorkingDataSet created in
 * the constructor supplies the density unit and the swing settings, and these decide which fields
 * get added. The Show properties are read by visibility lambdas, so they follow the entity's
 * current evaporation method and swing flag rather than the values at build time. Choosing a
 * save-as ingredient first writes the id onto the entity and then hands the choice to the edit
 * view model.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;


namespace Bestmix.Frontend.ViewModels.Main.Products
{
    [UseViewFrom(typeof(FormulaParameterViewModel<>))]
    public class ProductParameterViewModel : FormulaParameterViewModel<Product>
    {
        /// <summary>
        /// Created once in the constructor; both section builders read its unit system and swing
        /// switches, so they depend on it being set before any field is built.
        /// </summary>
        private readonly WorkingDataSet _workingDataSet = null;

        /// <summary>
        /// Each right is asked for as a product function permission, so a user's rights on products
        /// are checked separately through the ProductFunction_ entries.
        /// </summary>
        protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices);

        protected override bool HasFunctionManageResultParameterValues => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterValues);

        protected override bool HasFunctionManageResultParameterTargets => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterTargets);

        protected override bool HasFunctionManageResultParameterMinMax => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterMinMax);

        /// <summary>
        /// All three tabs are shown for products whatever the user's permissions.
        /// </summary>
        public override bool IsInputParameterTabVisible => true;

        public override bool IsResultParameterTabVisible => true;

        public override bool IsSettingsTabVisible => true;

         

        /// <summary>
        /// Left empty, so this hook activates no tab when a product is opened.
        /// </summary>
        protected override void ActivateDefaultTab()
        {
            
        }

        public ProductParameterViewModel(FormulaEditController controller, ProductEditViewModel productEditViewModel) : base(controller, productEditViewModel, true)
        {
            // Built from the client context before any section builder can run.
            _workingDataSet = new WorkingDataSet(ApplicationServices.ClientContext);
        }

        /// <summary>
        /// With a null Entity the left side is null, so the comparison is false and the field stays
        /// hidden.
        /// </summary>
        public bool ShowEvaporation => Entity?.EvaporationMethodName == BestmixFormulaEvaporationMethod.Evaporation.Name;

        public bool ShowEvaporationTill => Entity?.EvaporationMethodName == BestmixFormulaEvaporationMethod.EvaporationTill.Name;

        /// <summary>
        /// Comparing to true turns the nullable result of a null Entity into false.
        /// </summary>
        public bool ShowSwingPeriod => Entity?.SwingUseConstraints == true;



        internal override Task SetGeneralParametersForConcreteType1(NorrorelFormContext<Product> ctx)
        {
            // Density is shown only for liquid recipes and is display-only.
            if (Entity.LiquidRecipe)
            {
                // The null-conditional chain yields null when the unit system or its density unit
                // is missing, and that null text is passed on as the postfix.
                var unitDensity = _workingDataSet.UnitSystem?.DensityUnit?.DescriptionOrNoDescription;
                ctx.AddFieldNumeric(BestmixToken.Field_Density, x => x.VisualDensity, DisplayWidth.Width150, null, null, null)
                 .WithIsReadOnly(true)
                 .WithKey(FormFieldKeys.FormulaFormFieldKey.Density)
                 .WithPostfixToken(NorrorelTranslateToken.FromText(unitDensity))
                 .WithNumberOfDecimals(2);
            }


            // Scrap is the only field in this section not marked read-only, which is why
            // GetFieldsForValidation adds it.
            ctx.AddFieldNumeric(BestmixToken.Field_Scrap, x => x.VisualScrap, DisplayWidth.Width150)
                 .WithKey(FormFieldKeys.FormulaFormFieldKey.Scrap)
                 .WithNumberOfDecimals(2)
                 .WithPostfixToken("%".AsToken());

                

            // Without the evaporation feature none of the three evaporation fields exist on the
            // form.
            if (Permissions.HasFeature(BestmixFeature.Evaporation))
            {
                List<BestmixFormulaEvaporationMethod> evaporationMethods = BestmixFormulaEvaporationMethod.GetAllForDropdown();
                ctx.AddFieldEnumLookup(this, BestmixToken.Field_EvaporationMethod, x => x.EvaporationMethodName, evaporationMethods, NorrorelApiFunction.Nothing)
                  .WithIsReadOnly(true)
                  .WithKey(FormFieldKeys.FormulaFormFieldKey.EvaporationMethod);

                // This field and the next share the dropdown's key, but they are visible one at a
                // time: method Evaporation shows this one, EvaporationTill shows the next, and any
                // other method name hides both.
                ctx.AddFieldNumeric(BestmixToken.Field_Evaporation, x => x.VisualEvaporation, DisplayWidth.Width150)
                   .WithIndentation(25)
                   .WithNumberOfDecimals(2)
                   .WithDynamicIsVisible(() => ShowEvaporation)
                   .WithPostfixToken("%".AsToken())
                   .WithIsReadOnly(true)
                   .WithKey(FormFieldKeys.FormulaFormFieldKey.EvaporationMethod);


                // Uses the BestmixToken.Field_PercentageDM token as its postfix instead of a
                // literal percent sign.
                ctx.AddFieldNumeric(BestmixToken.Field_EvaporationTill, x => x.VisualEvaporationTill, DisplayWidth.Width150)
                    .WithIndentation(25)
                    .WithNumberOfDecimals(2)
                    .WithDynamicIsVisible(() => ShowEvaporationTill)
                    .WithPostfixToken(BestmixToken.Field_PercentageDM)
                    .WithIsReadOnly(true)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.EvaporationMethod);
            }

            ctx.AddFieldCheckBox(BestmixToken.Field_IgnoreIngredientRehydrationFactor, x => x.IgnoreIngredientRehydrationFactor)
               .WithIsReadOnly(true)
               .WithKey(FormFieldKeys.FormulaFormFieldKey.IgnoreIngredientRehydrationFactor);

            ctx.AddFieldCheckBox(BestmixToken.Field_AllowManualAnalysis, x => x.AllowManualAnalysis)
                .WithIsReadOnly(true)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.AllowManualAnalysis);


            // Nothing here awaits, so a completed task is returned to satisfy the async signature.
            return Task.CompletedTask;
        }

        internal override async Task SetGeneralParametersForConcreteType2(NorrorelFormContext<Product> ctx)
        {
            ctx.AddFieldCheckBox(BestmixToken.Field_ApplyProductionParameters, x => x.ApplyProductionParameters)
                .WithIsReadOnly(true)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.ApplyProductionParameters);

            ctx.AddFieldNumeric(BestmixToken.Field_InclusionRate, x => x.VisualInclusionRate, DisplayWidth.Width150, null, null)
            .WithPostfixToken("%".AsToken())
            .WithNumberOfDecimals(2)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.InclusionRate)
            .WithIsReadOnly(true);

            ctx.AddFieldNumeric(BestmixToken.Field_InclusionRateDM, x => x.VisualInclusionRateDM, DisplayWidth.Width150, null, null)
            .WithPostfixToken("%".AsToken())
            .WithNumberOfDecimals(2)
            .WithIsReadOnly(true)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.InclusionRateDM)
            .WithIsReadOnly(true);

            ctx.AddFieldText(BestmixToken.Field_Dimension, x => x.Dimension, DisplayWidth.Width300, null, null)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.Dimension);

            ctx.AddFieldText(BestmixToken.Field_ProductMaster, x => x.ProductMaster, DisplayWidth.Width600)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.ProductMaster);

            ctx.AddFieldText(BestmixToken.Field_Recipe, x => x.Recipe.DisplayValue, DisplayWidth.Width600)
            .WithIsReadOnly(true)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.Recipe)
            .WithIsOneWayBinding(true);
            

            // Swing fields appear only when swing is enabled; the period field additionally needs
            // swing periods enabled, and ExcludeFromSwing is the one swing field left editable.
            if (_workingDataSet.SwingEnabled())
            {
                ctx.AddFieldCheckBox(BestmixToken.Field_UseSwingConstraints, x => x.SwingUseConstraints)
                .WithIsReadOnly(true)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.UseSwingConstraints);

                if(_workingDataSet.SwingPeriodEnabled())
                {
                    // Shares the UseSwingConstraints key and is visible only while the entity's
                    // SwingUseConstraints is true.
                    ctx.AddFieldNumericInt(BestmixToken.Field_SwingPeriod, x => x.SwingPeriod, DisplayWidth.Width150)
                       .WithIndentation(25)
                       .WithIsReadOnly(true)
                       .WithKey(FormFieldKeys.FormulaFormFieldKey.UseSwingConstraints)
                       .WithDynamicIsVisible(() => ShowSwingPeriod)
                       .WithPostfixToken(BestmixToken.UiLabel_Days_Suffix);
                }               

                ctx.AddFieldCheckBox(BestmixToken.Field_ExcludeFromSwing, x => x.ExcludeFromSwing)
                   .WithKey(FormFieldKeys.FormulaFormFieldKey.ExcludeFromSwing);
            }

            // The full ingredient list is loaded before the filters are built; the lookup then
            // narrows it with the composite filter.
            var ingredients = await ApiClient.GetListObjects<ListIngredient>(null, false);
            NorrorelFilter <ListIngredient> filterHasReadPermission = new(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
            var filterCustomer = CommonFilters.CreateCustomerFilter<ListIngredient>(Entity);
            // Passes when the user may update the ingredient or its CustomerId is -1; for example
            // an ingredient with HasUpdatePermission false and CustomerId -1 still passes this
            // part.
            NorrorelFilter<ListIngredient> filterHasUpdatePermission = new((NorrorelBooleanOperator.Or), new NorrorelFilter<ListIngredient>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equal, true),
                                                                                                   new NorrorelFilter<ListIngredient>(x => x.CustomerId, NorrorelFilterOperator.Equal, -1));
            var filterSite = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
            // All four parts must hold together: customer, read permission, the
            // update-or-minus-one rule and the ingredient site filters.
            var compositeFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, filterCustomer, filterHasReadPermission, filterHasUpdatePermission, filterSite);
            
            // A selection runs SaveAsIngredientChanged; the custom handler gets an action that
            // resets SaveAsIngredientId to 0 plus a getter for the current ingredient, and
            // read-only follows the view model's IsReadOnly instead of a fixed true.
            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_SaveProductAsIngredient, (x) => x.SaveAsIngredient, ingredients, compositeFilter, NorrorelApiFunction.Nothing, SaveAsIngredientChanged, false)
            .WithDisplayWidth(DisplayWidth.Width600)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.SaveProductAsIngredient)
            .WithCustomHandler(new SiteChangedHelper(EventAggregator, () => Entity.SaveAsIngredientId = 0, () => Entity.SaveAsIngredient))
            .WithIsReadOnly(IsReadOnly);

            // Settings are keyed by FieldKeyName; ToDictionary throws if two settings share a key
            // name.
            var settings = FormulaEditViewModel.GetPropertySettings().ToDictionary(x => x.FieldKeyName);
            // The sub-product label is shown when either the price or the analysis use option is
            // available; this is decided once, at build time.
            var visible = settings.GetValueForKey(FormFieldKeys.ProductMasterFormFieldKey.UsePriceOption.Name).IsAvailable || settings.GetValueForKey(FormFieldKeys.ProductMasterFormFieldKey.UseAnalysisOption.Name).IsAvailable;
            ctx.AddFieldLabel(BestmixToken.UILabel_WhenUsedAsSubProduct).WithIsVisible(visible);
            // Both use-option lookups are added whether or not the label above is visible.
            ctx.AddFieldEnumLookup(BestmixToken.Field_UsePrice, (x) => x.UsePriceOptionName, () => BestmixProductMasterUseOption.GetAll(), null, DisplayWidth.Auto).WithIsReadOnly(true).WithKey(FormFieldKeys.FormulaFormFieldKey.UsePriceOption).WithIndentation(25);
            ctx.AddFieldEnumLookup(BestmixToken.Field_UseAnalysis, (x) => x.UseAnalysisOptionName, () => BestmixProductMasterUseOption.GetAll(), null, DisplayWidth.Auto).WithIsReadOnly(true).WithKey(FormFieldKeys.FormulaFormFieldKey.UseAnalysisOption).WithIndentation(25);
        }
         
        /// <summary>
        /// A cleared selection arrives as null and sets the id to null; the id is written before
        /// the edit view model handles the change, so that handler sees the new value.
        /// </summary>
        private async Task SaveAsIngredientChanged(ListIngredient arg)
        {
            Entity.SaveAsIngredientId = arg?.Id;

            await FormulaEditViewModel.HandleSaveAsIngredientChanged(arg);            
        }

        public override List<string> GetFieldsForValidation()
        {
            // Extends the base list rather than replacing it, so the base fields are still
            // validated along with the scrap property.
            var list = base.GetFieldsForValidation();
            list.Add("Scrap");
            return list;
        }
    }
}
