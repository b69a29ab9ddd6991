/*
 * Drives a batch-processing wizard step that edits ingredient parameter values in one of two
 * views, by ingredient or by parameter. The three API function overrides tell the base class which
 * calls to use to calculate rows, execute the batch and set single values. A navigation grid lists
 * ingredients or parameters from the shared configuration, and selecting an entry replaces a
 * filter that the processing grid reads through a lambda. Grid contexts are built on first use and
 * cached per view; they read ProcessingRows and the filters through lambdas, so assigning those
 * properties changes what the grids show without rebuilding them. A cell edit in either processing
 * grid goes through ProcessingValueEdited to the base class's SetValueBatchProcessing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    [UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
    public class IngredientParameterProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingIngredientParameterRow>
    {
        /// <summary>
        /// Created once in the constructor; only OnFinish reads it.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;

        public IngredientParameterProcessingViewModel(ISharedConfiguration sharedState, NorrorelUserSettingKey processingUserSettingKey) : base(sharedState)
        {
            ProcessingUserSettingKey = processingUserSettingKey;
            // Only these two option names have branches in the grid setup methods; any other
            // ViewOptionName makes both SetNavigationGridContext and SetProcessingGridContext
            // throw.
            this.OptionViewDomainTypes = new List<NorrorelDomainType>()
            {
                BestmixDomainType.Ingredient,
                BestmixDomainType.Parameter
            };
            _applicationSettings = new ApplicationSettings(ClientContext);
        }

        protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingIngredientParameterRows;

        protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingIngredientParameter;

        protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetIngredientParameterValueBatchProcessing;

        /// <summary>
        /// Stays null until an ingredient is first selected; the ingredient processing grid reads
        /// it through its DynamicFixedFilter lambda.
        /// </summary>
        private NorrorelFilter<BatchProcessingIngredientParameterRow> ingredientFilter;

        public NorrorelFilter<BatchProcessingIngredientParameterRow> IngredientFilter
        {
            get => ingredientFilter;
            set
            {
                // Returning early on an equal value means no PropertyChanged is raised for a
                // repeated assignment of the same filter.
                if (Equals(ingredientFilter, value))
                {
                    return;
                }

                ingredientFilter = value;
                OnPropertyChanged(nameof(IngredientFilter));
            }
        }

        /// <summary>
        /// Kept separate from ingredientFilter, so each view keeps its own last selection when the
        /// user switches views.
        /// </summary>
        private NorrorelFilter<BatchProcessingIngredientParameterRow> parameterFilter;

        public NorrorelFilter<BatchProcessingIngredientParameterRow> ParameterFilter
        {
            get => parameterFilter;
            set
            {
                if (Equals(parameterFilter, value))
                {
                    return;
                }

                parameterFilter = value;
                OnPropertyChanged(nameof(ParameterFilter));
            }
        }

        private List<ListIngredient> ingredients;

        public List<ListIngredient> Ingredients
        {
            get => ingredients;
            set
            {
                // List<T> does not override Equals, so this is a reference check: assigning a new
                // list with the same contents still raises PropertyChanged.
                if (Equals(ingredients, value))
                {
                    return;
                }

                ingredients = value;
                OnPropertyChanged(nameof(Ingredients));
            }
        }

        private List<ListParameter> parameters;

        public List<ListParameter> Parameters
        {
            get => parameters;
            set
            {
                if (Equals(parameters, value))
                {
                    return;
                }

                parameters = value;
                OnPropertyChanged(nameof(Parameters));
            }
        }

        /// <summary>
        /// Starts as an empty list so the DynamicItems lambdas return a non-null list before
        /// SetProcessingGridContext first runs.
        /// </summary>
        private List<BatchProcessingIngredientParameterRow> processingRows = new List<BatchProcessingIngredientParameterRow>();

        public List<BatchProcessingIngredientParameterRow> ProcessingRows
        {
            get => processingRows;
            set
            {
                if (Equals(processingRows, value))
                {
                    return;
                }

                processingRows = value;
                OnPropertyChanged(nameof(ProcessingRows));
            }
        }

        /// <summary>
        /// Returns true when either setting is off, so the dialog only appears when both are on;
        /// returns false only when the dialog is canceled.
        /// </summary>
        public override async Task<bool> OnFinish()
        {
            //Als de audit parameters aanstaan geeft hij wel altijd vragen om reden van wijzigen
            if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailParameters)
            {
                ReasonForChangeViewModel dialog = new ReasonForChangeViewModel(ReasonForChange);

                // ShowDialog yielding false is read as a cancel, which stops the finish.
                bool actionCanceled = !(await DialogProvider.ShowDialog(dialog, this));
                if (actionCanceled)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clearing both lists makes them reload from the configuration. The cached navigation
        /// contexts read the lists through lambdas, so they pick up the new lists without being
        /// rebuilt.
        /// </summary>
        protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
        {
            if (refreshData)
            {
                Ingredients = null;
                Parameters = null;
            }

            // Ingredients are loaded here for either view, while Parameters are loaded only when
            // the parameter view is built.
            if (Ingredients == null)
            {
                Ingredients = Configuration.GetEntities<ListIngredient>(ConfigurationObjectIndex.Main);
            }

            if (ViewOptionName == BestmixDomainType.Ingredient.Name)
            {
                return CreateIngredientNavigationGridContext();
            }
            else if (ViewOptionName == BestmixDomainType.Parameter.Name)
            {
                return CreateParameterNavigationContext();
            }
            else
            {
                throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
            }
        }

        NorrorelGridContext<ListIngredient> _ingredientNavigationContext;

        /// <summary>
        /// Built once, on the first call in the ingredient view, and reused after that.
        /// </summary>
        private INorrorelGridContext CreateIngredientNavigationGridContext()
        {
            if (_ingredientNavigationContext == null)
            {
                _ingredientNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext<ListIngredient>(() => Ingredients);
                // For example, selecting an ingredient with Id 42 sets a filter on IngredientId
                // equal to 42, and the processing grid then shows only that ingredient's rows. The
                // work is synchronous; awaiting a completed task just fits the async signature.
                _ingredientNavigationContext.SelectedItemChanged = async ingredient =>
                {
                    IngredientFilter = new NorrorelFilter<BatchProcessingIngredientParameterRow>(x => x.IngredientId, ingredient.Id);
                    await Task.CompletedTask;
                };
            }

            return _ingredientNavigationContext;
        }

        NorrorelGridContext<ListParameter> _parameterNavigationContext;

        private INorrorelGridContext CreateParameterNavigationContext()
        {
            // Loaded lazily on the first parameter view, or again after a refresh has set the list
            // to null.
            if (Parameters == null)
            {
                Parameters = Configuration.GetEntities<ListParameter>(ConfigurationObjectIndex.Index2);
            }

            if (_parameterNavigationContext == null)
            {
                // Uses the with-unit variant of the navigation grid, unlike the ingredient list.
                _parameterNavigationContext = CommonGridContexts.CreateEntityWithUnitNavigationGridContext<ListParameter>(() => Parameters);
                _parameterNavigationContext.SelectedItemChanged = async parameter =>
                {
                    // Narrows the processing rows to the selected parameter's Id, mirroring the
                    // ingredient handler.
                    ParameterFilter = new NorrorelFilter<BatchProcessingIngredientParameterRow>(x => x.ParameterId, parameter.Id);
                    await Task.CompletedTask;
                };
            }

            return _parameterNavigationContext;
        }

        NorrorelGridContext<BatchProcessingIngredientParameterRow> _ingredientProcessingGridContext;
        NorrorelGridContext<BatchProcessingIngredientParameterRow> _parameterProcessingGridContext;

        protected override Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
        {
            // Refreshed from BaseProcessingRows on every call, whatever refreshData is, so cached
            // contexts always read the latest rows.
            ProcessingRows = BaseProcessingRows;

            if (ViewOptionName == BestmixDomainType.Ingredient.Name)
            {
                if (_ingredientProcessingGridContext == null)
                {
                    _ingredientProcessingGridContext = CreateIngredientProcessingGridContext();
                }

                // No asynchronous work happens here, so the cached context is wrapped in a
                // completed task.
                return Task.FromResult<INorrorelGridContext>(_ingredientProcessingGridContext);
            }
            else if (ViewOptionName == BestmixDomainType.Parameter.Name)
            {
                if (_parameterProcessingGridContext == null)
                {
                    _parameterProcessingGridContext = CreateParameterProcessingGridContext();
                }

                return Task.FromResult<INorrorelGridContext>(_parameterProcessingGridContext);
            }
            else
            {
                throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
            }
        }

        private NorrorelGridContext<BatchProcessingIngredientParameterRow> CreateIngredientProcessingGridContext()
        {
            NorrorelGridContext<BatchProcessingIngredientParameterRow> context = new NorrorelGridContext<BatchProcessingIngredientParameterRow>();
            context.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();

            // The helper adds the columns for this view, wiring ProcessingValueEdited as the edit
            // callback and passing the user settings for list-value grid layout and lookup.
            BatchProcessingViewModelHelper.AddParameterFieldsForIngredientsGridContext(context, ProcessingValueEdited, UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout), UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup));

            // The lambdas are evaluated by the grid each time, so later assignments to
            // ProcessingRows or IngredientFilter take effect without recreating the context.
            context.DynamicItems = () => ProcessingRows;

            context.DynamicFixedFilter = () => IngredientFilter;
            return context;
        }


        /// <summary>
        /// Shared edit handler for both processing grids. It casts the edited row, then builds the
        /// argument from the row's ingredient and parameter ids, the new cell value and the row's
        /// data type name.
        /// </summary>
        private async Task ProcessingValueEdited(RowCellValue rowcell)
        {
            BatchProcessingIngredientParameterRow row = (BatchProcessingIngredientParameterRow)rowcell.CurrentRow;
            var value = rowcell.CellValue;

            SetIngredientParameterValueBatchProcessingArg arg = new SetIngredientParameterValueBatchProcessingArg(row.IngredientId, row.ParameterId, value, row.DataType.Name);
            await SetValueBatchProcessing(arg);
        }

        private NorrorelGridContext<BatchProcessingIngredientParameterRow> CreateParameterProcessingGridContext()
        {
            NorrorelGridContext<BatchProcessingIngredientParameterRow> context = new NorrorelGridContext<BatchProcessingIngredientParameterRow>();
            context.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();

            // A fresh instance built from ClientContext; only its UseStatuses flag is read here.
            ApplicationSettings applicationSettings = new ApplicationSettings(ClientContext);

            // In the parameter view each row is one ingredient's value for the chosen parameter,
            // so the columns identify the ingredient; the extended description starts hidden.
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);

            // The status column exists only when statuses are in use, and even then starts hidden.
            if (applicationSettings.UseStatuses)
            {
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription).WithIsVisible(false);
            }

            // Each row carries its own data type, list values and decimal count, so one column
            // edits values of mixed types. Text is limited to 2000 characters, edits go to
            // ProcessingValueEdited, and sorting is turned off.
            context.AddFieldVariableType(name: "paramvalue", headerToken: NorrorelTranslateToken.Field_Value, fieldBindingPath: x => x.VisualValue, typeBindingPath: x => x.DataType, listValuesBindingPath: x => x.ListValues,
                numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
                maxLength: 2000,
                isEditable: true,
                onGridCellUserEdited: ProcessingValueEdited,
                settingForListValuesGrid: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout),
                settingForListValuesLookup: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup)).WithIsSortable(false);

            context.DynamicItems = () => ProcessingRows;
            // Reads ParameterFilter lazily, so selecting a parameter in the navigation grid
            // re-filters this grid.
            context.DynamicFixedFilter = () => ParameterFilter;

            return context;
        }
    }
}
