/*
 * Provides the parameters tab of a formula project edit screen, generic over the project,
 * template, formula and list types, with subclasses deciding which result parameters may be
 * edited. OnInitialized builds an InputResultParametersViewModel over the current Entity and the
 * parent's ProjectTemplate, fills its grids, and then builds the form context. That form context
 * holds a pricelist lookup, any fields a subclass adds, and a batch weight field. After an entity
 * refresh the same child view model is pointed at the new entity and template and rebuilt, and the
 * template settings are applied to the form again. Pricelist and batch weight edits run server
 * functions and then notify the parent FormulaProjectEditViewModel, which must be the
 * ParentViewModel for almost every member here to work.
 */
using ParameterEditPermissions = Bestmix.Frontend.ViewModels.Common.ParametersFromTemplateViewModel.ParameterEditPermissions;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Caliburn.Micro;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public abstract class FormulaProjectParameterViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula> : EditViewModelPartBase<TFormulaProject>, IFormulaProjectParameterViewModel<TFormulaProject>
       where TFormulaProject : FormulaProject, new()
       where TFormulaProjectTemplate : FormulaProjectTemplate, new()
       where TFormula : Formula, new()
       where TFormulaTemplate : DomainObject, IHasParameterSelectionValues, IHasExtraInformationValues, IHasNutrientSelectionTableSelection, new()
       where TListFormula : class, IListFormula, new()
   {
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Parameters;

        /// <summary>
        /// The "as" cast gives null when the parent is not this exact generic
        /// FormulaProjectEditViewModel type, and every member that reads it, ProjectTemplate
        /// included, would then throw a NullReferenceException.
        /// </summary>
        public FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula> FormulaProjectEditViewModel => ParentViewModel as FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula>;

        protected abstract bool HasFunctionManageResultParameterValues { get; }
        protected abstract bool HasFunctionManageResultParameterTargets { get; }
        protected abstract bool HasFunctionManageResultParameterMinMax { get; }

        /// <summary>
        /// Read through the parent on each access, so after a refresh it returns whatever template
        /// the parent holds at that moment.
        /// </summary>
        protected TFormulaProjectTemplate ProjectTemplate => FormulaProjectEditViewModel.ProjectTemplate;

        private NorrorelFormContext<TFormulaProject> parametersFormContext;
        public NorrorelFormContext<TFormulaProject> ParametersFormContext
        {
            get => parametersFormContext;
            set
            {
                // The static Equals handles null on either side, and skipping equal values keeps
                // bound views from reacting when the same context is assigned again.
                if (Equals(parametersFormContext, value))
                {
                    return;
                }

                parametersFormContext = value;
                OnPropertyChanged(nameof(ParametersFormContext));
            }
        }

        private InputResultParametersViewModel<TFormulaProject> inputResultParametersViewModel;
        public InputResultParametersViewModel<TFormulaProject> InputResultParametersViewModel
        {
            get => inputResultParametersViewModel;
            private set
            {
                if (Equals(inputResultParametersViewModel, value))
                {
                    return;
                }

                inputResultParametersViewModel = value;
                OnPropertyChanged(nameof(InputResultParametersViewModel));
            }
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Built from the subclass's abstract flags; the min/max flag supplies both of the last
            // two arguments.
            ParameterEditPermissions parameterEditPermissions = new ParameterEditPermissions(HasFunctionManageResultParameterValues, HasFunctionManageResultParameterTargets, HasFunctionManageResultParameterMinMax, HasFunctionManageResultParameterMinMax);

            // The child is created with per-user grid setting keys from the parent, and with the
            // parent's OnInputParameterValueChanged so that input edits reach the edit screen.
            InputResultParametersViewModel = new InputResultParametersViewModel<TFormulaProject>(
                Entity,
                ProjectTemplate,
                FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_InputParametersGrid),
                FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_ResultParametersGrid),
                FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_InputParametersGrid),
                FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_ResultParametersGrid),
                FormulaProjectEditViewModel.OnInputParameterValueChanged);

            // The grids are built here, before the form context is created below.
            await InputResultParametersViewModel.BuildInputResultParameters(false, false, parameterEditPermissions);

            await CreateAndSetParametersFormContext();
        }

        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();

            // Before OnInitialized has finished, InputResultParametersViewModel is still null, so
            // the rebuild is skipped; the child keeps its own Entity reference, which is why it is
            // reassigned before rebuilding.
            if (IsInitialized)
            {
                InputResultParametersViewModel.Entity = Entity;
                InputResultParametersViewModel.RefreshTemplate(ProjectTemplate);

                ParameterEditPermissions parameterEditPermissions = new ParameterEditPermissions(HasFunctionManageResultParameterValues, HasFunctionManageResultParameterTargets, HasFunctionManageResultParameterMinMax, HasFunctionManageResultParameterMinMax);
                await InputResultParametersViewModel.BuildInputResultParameters(false, false, parameterEditPermissions);
            }

            // The null-conditional covers refreshes that happen before
            // CreateAndSetParametersFormContext has assigned the context.
            ParametersFormContext?.ApplyTemplateSettings(FormulaProjectEditViewModel.GetPropertySettings());
        }

        /// <summary>
        /// Fields are added in the order pricelist, subclass general parameters, batch weight,
        /// ration composition hook; the context is published to the bound property only once it is
        /// fully configured.
        /// </summary>
        private async Task CreateAndSetParametersFormContext()
        {
            NorrorelFormContext<TFormulaProject> ctx = new NorrorelFormContext<TFormulaProject>();

            await AddPricelistToFormContext(ctx, BestmixToken.Field_Pricelist, p => p.IngredientPricelist, ApiFunction.ProjectSetIngredientPricelist, FormulaProjectFormFieldKey.Pricelist);

            await SetGeneralParametersFormContextAfterPricelist(ctx);

            WorkingDataSet workingDataSet = new WorkingDataSet(ClientContext);
            // When UnitSystem is null the postfix text is null; the operator guards only
            // UnitSystem and not CompositionUnit.
            string weightUnitDescriptionOrEmpty = workingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;

            // User edits are routed to SetBatchWeight, which writes through a server function
            // instead of the property; the value is shown with two decimals.
            ctx.AddFieldNumeric(BestmixToken.Field_BatchWeight, p => p.VisualBatchWeight, displayWidth: (DisplayWidth)150, onFieldUserEdited: SetBatchWeight)
                .WithKey(FormulaProjectFormFieldKey.BatchWeight)
                .WithPostfixToken(NorrorelTranslateToken.FromText(weightUnitDescriptionOrEmpty))
                .WithNumberOfDecimals(2);

            SetCompositionTypeForRationProject(ctx);

            // A lambda rather than a captured instance, so the form always reads the Entity that
            // is current after a refresh.
            ctx.DynamicEntity = () => Entity;
            ctx.ApplyTemplateSettings(FormulaProjectEditViewModel.GetPropertySettings());

            ParametersFormContext = ctx;
        }

        /// <summary>
        /// A null argument is passed on unchanged; the parent is notified only after the server
        /// function call has completed.
        /// </summary>
        public async Task SetBatchWeight(double? arg)
        {
            await this.ExecuteFunction(ApiFunction.ProjectSetBatchWeight, Entity, new FunctionArgument().WithDouble(arg));

            FormulaProjectEditViewModel.OnAfterBatchWeightChanged();
        }

        /// <summary>
        /// This default hook does nothing; subclasses add their fields here, after the pricelist.
        /// </summary>
        internal virtual async Task SetGeneralParametersFormContextAfterPricelist(NorrorelFormContext<TFormulaProject> ctx)
        {
            await Task.CompletedTask;
        }

        internal virtual void SetCompositionTypeForRationProject(NorrorelFormContext<TFormulaProject> ctx)
        {
            // Deliberately left empty, overridden in ration formulas project.
        }

        /// <summary>
        /// All pricelists are fetched once, when the form is built, and the lookup reads that list
        /// through a closure; the customer filter is also built once, from the Entity at that
        /// moment.
        /// </summary>
        internal async Task AddPricelistToFormContext(NorrorelFormContext<TFormulaProject> ctx, NorrorelTranslateToken translatetoken, Expression<System.Func<TFormulaProject, ListIngredientPricelist>> foreignKeyObjectProperty, NorrorelApiFunction apiFunction, FormulaProjectFormFieldKey formFieldKey)
        {
            IList<ListIngredientPricelist> allIngredientPricelists = await this.ApiClient.GetListObjects<ListIngredientPricelist>(null, false);

            // The cast throws InvalidCastException if the project entity does not implement
            // IHasCustomer.
            NorrorelFilter<IngredientPricelist> customerPricelistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<IngredientPricelist>((IHasCustomer)Entity, true);
            // Choosing a pricelist runs the given API function, and the callback then lets the
            // parent react through OnAfterPricelistChanged.
            ctx.AddFieldForeignKeyLookup(this, this, translatetoken, foreignKeyObjectProperty, () => allIngredientPricelists, () => customerPricelistFilter, apiFunction, async o =>
            {
                await FormulaProjectEditViewModel.OnAfterPricelistChanged();
            })
             .WithDisplayWidth((DisplayWidth)600)
             .WithKey(formFieldKey);
        }
    }
}
