/*
 * Runs the parameters tab of a product master edit screen: a grid model for input and result
 * parameters, and a general-parameters form, both bound to the shared entity and driven by the
 * parent edit view model. OnInitialized creates and builds the grid model, then builds the form.
 * After an entity refresh, the grid is given the current template and rebuilt, and the form is
 * replaced by a newly built one. Form callbacks write selected values back onto the entity, while
 * batch weight edits go through a server function. The three settable properties raise change
 * notifications only when the assigned value differs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters
{
    public class ProductMasterParameterViewModel : EditViewModelPartBase<ProductMaster>,
                                                   IProductMasterParameterViewModel
    {
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Parameters;

        /// <summary>
        /// Stays null until OnInitialized runs, so every member that dereferences it with the
        /// null-forgiving operator checks IsInitialized first.
        /// </summary>
        private InputResultParametersViewModel<ProductMaster>? inputResultParametersViewModel;
        public InputResultParametersViewModel<ProductMaster>? InputResultParametersViewModel
        {
            get => inputResultParametersViewModel;
            private set
            {
                // object.Equals is true for the same reference or an equal value, so assigning the
                // current model again raises no PropertyChanged event.
                if (Equals(inputResultParametersViewModel, value))
                {
                    return;
                }

                inputResultParametersViewModel = value;

                OnPropertyChanged(nameof(InputResultParametersViewModel));
            }
        }

        /// <summary>
        /// Null when the parent is not a ProductMasterEditViewModel; OnInitialized and the form
        /// builder dereference it with the null-forgiving operator and would then throw.
        /// </summary>
        protected ProductMasterEditViewModel? EditViewModel => ParentViewModel as ProductMasterEditViewModel;

        /// <summary>
        /// May be null when there is no parent edit view model or it has no template; it is passed
        /// to the grid model as is, but OnAfterEntityRefresh forces it non-null.
        /// </summary>
        protected ProductMasterTemplate? ProductMasterTemplate => EditViewModel?.ProductMasterTemplate;

        private NorrorelFormContext<ProductMaster>? generalParametersFormContext;
        public NorrorelFormContext<ProductMaster>? GeneralParametersFormContext
        {
            get => generalParametersFormContext;
            set
            {
                if (Equals(generalParametersFormContext, value))
                {
                    return;
                }

                generalParametersFormContext = value;

                OnPropertyChanged(nameof(GeneralParametersFormContext));
            }
        }

        private NorrorelFilter<IngredientPricelist>? customerPricelistFilter;
        public NorrorelFilter<IngredientPricelist>? CustomerPricelistFilter
        {
            get => customerPricelistFilter;
            set
            {
                if (Equals(customerPricelistFilter, value))
                {
                    return;
                }

                customerPricelistFilter = value;

                OnPropertyChanged(nameof(CustomerPricelistFilter));
            }
        }

        /// <summary>
        /// The guard matters because the grid model only exists after OnInitialized; calling before
        /// that is a no-op rather than a null dereference.
        /// </summary>
        public async Task RefreshParameters()
        {
            if (IsInitialized)
            {
                await InputResultParametersViewModel!.BuildInputResultParameters(false);
            }
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The parent's OnParameterValueChanged is handed in as the callback, so grid edits
            // reach the parent. The input-grid and result-grid setting keys are each requested
            // twice and fill two argument positions apiece.
            InputResultParametersViewModel = new(Entity,
                                                 ProductMasterTemplate,
                                                 EditViewModel!.GetOrCreateUserTemplateKey(UserSettingKey.ProductMaster_Edit_InputParametersGrid),
                                                 EditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.ProductMaster_Edit_ResultParametersGrid),
                                                 EditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.ProductMaster_Edit_InputParametersGrid),
                                                 EditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.ProductMaster_Edit_ResultParametersGrid),
                                                 EditViewModel.OnParameterValueChanged);
            await InputResultParametersViewModel.BuildInputResultParameters(false);

            var propertyKeys = EditViewModel.GetPropertySettings().ToDictionary(x => x.FieldKeyName);

            await CreateAndSetGeneralParametersFormContext();
        }

        /// <summary>
        /// Base refresh runs first so Entity is current. The template is reapplied before
        /// rebuilding so the grid uses the new template. The form is rebuilt because the pricelist
        /// filter and lookups are derived from the entity at build time.
        /// </summary>
        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();
            if (IsInitialized)
            {
                InputResultParametersViewModel!.RefreshTemplate(ProductMasterTemplate!);

                await InputResultParametersViewModel.BuildInputResultParameters(false);
                await CreateAndSetGeneralParametersFormContext();
            }
        }

        /// <summary>
        /// Builds a new form on every call rather than updating the old one. ToDictionary throws if
        /// two property settings share a FieldKeyName.
        /// </summary>
        private async Task CreateAndSetGeneralParametersFormContext()
        {
            NorrorelFormContext<ProductMaster> form = new(this);
            var propertyKeys = EditViewModel!.GetPropertySettings().ToDictionary(x => x.FieldKeyName);

            // The pricelist field exists only when prices are shown. The filter is recomputed from
            // the current entity and stored in the property; the lookup reads it through a lambda,
            // so a later replacement of CustomerPricelistFilter is picked up.
            if (ShowPrices)
            {
                var allIngredientPricelists = await ApiClient.GetListObjects<ListIngredientPricelist>();
                CustomerPricelistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<IngredientPricelist>(Entity);

                form.AddFieldForeignKeyLookup(this,
                                              this,
                                              BestmixToken.Field_Pricelist,
                                              x => x.IngredientPricelist!,
                                              () => allIngredientPricelists,
                                              () => CustomerPricelistFilter)
                    .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.Large)
                    .WithKey(ProductMasterFormFieldKey.Pricelist);
            }

            // When the working data set has no unit system, the label is null and the weight
            // fields get a null postfix text.
            WorkingDataSet workingDataSet = new(ClientContext);
            var unitLabel = workingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription ?? null;
            // Edits are routed to BatchWeightChanged, which sends the value to the server instead
            // of setting the property locally.
            form.AddFieldNumeric(BestmixToken.Field_BatchWeight,
                                 x => x.VisualBatchWeight,
                                 Norrorel.Framework.Enums.DisplayWidth.Small,
                                 BatchWeightChanged)
                .WithKey(ProductMasterFormFieldKey.BatchWeight)
                .WithPostfixToken(NorrorelTranslateToken.FromText(unitLabel))
                .WithNumberOfDecimals(2);

            // Read-only, so the net weight is only displayed, with the same unit and two decimals
            // as the batch weight.
            var netBatchWeightField = form.AddFieldNumeric(BestmixToken.Field_NetBatchWeight,
                                 x => x.VisualNetBatchWeight,
                                 Norrorel.Framework.Enums.DisplayWidth.Small)
                .WithIsReadOnly(true)
                .WithKey(ProductMasterFormFieldKey.NetBatchWeight)
                .WithPostfixToken(NorrorelTranslateToken.FromText(unitLabel))
                .WithNumberOfDecimals(2);

            // Scrap is entered as a percentage; its entity property is added to validation in
            // GetFieldsForValidation.
            form.AddFieldNumeric(BestmixToken.Field_Scrap,
                                 x => x.VisualScrap,
                                 Norrorel.Framework.Enums.DisplayWidth.Small)
                .WithKey(ProductMasterFormFieldKey.Scrap)
                .WithNumberOfDecimals(2)
                .WithPostfixToken(NorrorelTranslateToken.FromText("%"));

            form.AddFieldCheckBox(BestmixToken.Field_ActivateNewProduct,
                                  x => x.ActivateNewProduct)
                .WithKey(ProductMasterFormFieldKey.ActivateNewProduct);

            // The "when used as sub product" heading shows if at least one of the two use-option
            // fields is marked available in the parent's property settings. If both are
            // unavailable, the heading is hidden with them.
            var anyUseOptionsAreAvailable = (propertyKeys.GetValueForKey(ProductMasterFormFieldKey.UsePriceOption.Name).IsAvailable
                                            || propertyKeys.GetValueForKey(ProductMasterFormFieldKey.UseAnalysisOption.Name).IsAvailable);
            form.AddFieldLabel(BestmixToken.UILabel_WhenUsedAsSubProduct)
                .WithIsVisible(anyUseOptionsAreAvailable);

            // An indentation of 25 places the option lookups visually under the heading above. The
            // selection goes to UsePriceOptionChanged, which stores the option name on the entity.
            form.AddFieldEnumLookup(BestmixToken.Field_UsePrice,
                                           x => x.UsePriceOptionName,
                                           () => BestmixProductMasterUseOption.GetAll(),
                                           UsePriceOptionChanged, Norrorel.Framework.Enums.DisplayWidth.Auto)
                .WithKey(ProductMasterFormFieldKey.UsePriceOption)
                .WithIndentation(25);

            form.AddFieldEnumLookup(BestmixToken.Field_UseAnalysis,
                                           x => x.UseAnalysisOptionName,
                                           () => BestmixProductMasterUseOption.GetAll(),
                                           UseAnalysisOptionChanged, Norrorel.Framework.Enums.DisplayWidth.Auto)
                .WithKey(ProductMasterFormFieldKey.UseAnalysisOption)
                .WithIndentation(25);


            // The GHS checkbox is added only when the user's permissions include the GHS feature;
            // otherwise the field does not exist in the form at all.
            if (Permissions.HasFeature(BestmixFeature.GHS)) 
            {
                form.AddFieldCheckBox(BestmixToken.Field_PerformGhsClassification,
                                  x => x.PerformGhsClassification)
                .WithKey(ProductMasterFormFieldKey.PerformGhsClassification);
            }

            var anyPostprocessingIsAvailable = (propertyKeys.GetValueForKey(ProductMasterFormFieldKey.ProductMasterConfigurationMain.Name).IsAvailable
                                            || propertyKeys.GetValueForKey(ProductMasterFormFieldKey.ProductMasterConfigurationSub.Name).IsAvailable);
            form.AddFieldLabel(BestmixToken.UILabel_PostProcessingConfiguration)
                .WithIsVisible(anyPostprocessingIsAvailable);

            // Restricts the list to configurations the user may read and whose composed type is
            // post-processing; the filter values are strings, so the boolean is sent as its text
            // form.
            ApiFilter filter = new()
            {
                { nameof(ListConfiguration.HasReadPermission), bool.TrueString },
                { nameof(ListConfiguration.ConfigurationComposedTypeName), BestmixConfigurationComposedType.PostProcessing.Name }
            };

            // Fetched once and shared by both the main and the sub configuration lookups below.
            var allPostProcessConfigurations = await ApiClient.GetListObjects<ListConfiguration>(filter);

            // No extra filter and no API function are attached, so choosing an entry only triggers
            // ProductMasterConfigurationMainChanged, which stores the id.
            form.AddFieldForeignKeyLookup(this,
                                          this,
                                          ProductMasterFormFieldKey.ProductMasterConfigurationMain.TranslateToken,
                                          x => x.ProductMasterConfigurationMain!,
                                          allPostProcessConfigurations,
                                          null, ApiFunction.Nothing,
                                          ProductMasterConfigurationMainChanged)
                .WithKey(ProductMasterFormFieldKey.ProductMasterConfigurationMain)
                .WithIndentation(25);

            form.AddFieldForeignKeyLookup(this,
                                          this,
                                          ProductMasterFormFieldKey.ProductMasterConfigurationSub.TranslateToken,
                                          x => x.ProductMasterConfigurationSub!,
                                          allPostProcessConfigurations,
                                          null, ApiFunction.Nothing,
                                          ProductMasterConfigurationSubChanged)
                .WithKey(ProductMasterFormFieldKey.ProductMasterConfigurationSub)
                .WithIndentation(25);

            // A lambda rather than a captured value, so the form always reads the view model's
            // current Entity, even after a refresh replaces it.
            form.DynamicEntity = () => Entity;

            // Applied after all fields are added, so the template settings can reach every keyed
            // field, including the conditional pricelist and GHS fields.
            form.ApplyTemplateSettings(EditViewModel.GetPropertySettings());

            // Assigned last, so listeners notified by the setter receive a fully built form.
            GeneralParametersFormContext = form;
        }

        /// <summary>
        /// A null selection clears the option name on the entity.
        /// </summary>
        private Task UsePriceOptionChanged(string? selectedOption)
        {
            Entity.UsePriceOptionName = selectedOption;

            return Task.CompletedTask;
        }

        private Task UseAnalysisOptionChanged(string? selectedOption)
        {
            Entity.UseAnalysisOptionName = selectedOption;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The value, including null, is passed as a double argument to the SetBatchWeight server
        /// function, which acts on the entity.
        /// </summary>
        private async Task BatchWeightChanged(double? o) => await ExecuteFunction(ApiFunction.SetBatchWeight, Entity, new FunctionArgument().WithDouble(o));

        /// <summary>
        /// Extends the base list, so Scrap is validated along with the base fields.
        /// </summary>
        public override List<string> GetFieldsForValidation()
        {
            var toValidate = base.GetFieldsForValidation();
            toValidate.Add(nameof(Entity.Scrap));
            return toValidate;
        }
        /// <summary>
        /// Only the id is stored; a null selection clears the main configuration id.
        /// </summary>
        private async Task ProductMasterConfigurationMainChanged(ListConfiguration? x)
        {
            Entity.ProductMasterConfigurationMainId = x?.Id;

            await Task.FromResult(true);
        }

        /// <summary>
        /// Same as the main handler, but for the sub configuration id.
        /// </summary>
        private async Task ProductMasterConfigurationSubChanged(ListConfiguration? x)
        {
            Entity.ProductMasterConfigurationSubId = x?.Id;

            await Task.FromResult(true);
        }
    }
}
