/*
 * Edits one action inside a task definition: it either appends a new action with the next free
 * sequence number or opens an existing one by its sequence, then builds two form contexts that
 * read and write that same action. The type form picks the action type, and choosing one clears
 * the item, configuration and external link and rebuilds the settings form. The settings form's
 * item list depends on the type and is trimmed by the price and feed permissions. Picking an item
 * resets the configuration and rebuilds a filter that limits the configuration lookup to readable
 * configurations of the matching composed type, and to public ones when the task definition is
 * public.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main
{
    public sealed class TaskDefinitionActionEditViewModel : ViewModelBase
    {
        /// <summary>
        /// Used only by the Selected setter, which passes it this action's sequence, so it must be
        /// non-null before Selected is set to true.
        /// </summary>
        private readonly TaskDefinitionEditViewModel _parentViewModel;
        /// <summary>
        /// Full cached configuration list, loaded each time a settings form is built for a type
        /// other than ExternalLink. The item handlers copy it into Configurations, so it stays null
        /// until such a form exists.
        /// </summary>
        private IEnumerable<ListConfiguration> _allConfigurations;

        #region Properties

        private TaskDefinitionActionValidator _validator;
        /// <summary>
        /// True both when no entity is loaded and when the loaded entity reports itself invalid,
        /// because the comparison is against true rather than false.
        /// </summary>
        public override bool HasValidationErrors => Entity?.IsValid != true;

        public TaskDefinitionActionValidator Validator
        {
            get => _validator;
            set
            {
                if(Equals(_validator, value))
                {
                    return;
                }

                _validator = value;
                OnPropertyChanged(nameof(Validator));
            }
        }

        private TaskDefinitionAction _entity;
        public TaskDefinitionAction Entity
        {
            get => _entity;
            set
            {
                if(Equals(_entity, value))
                {
                    return;
                }

                _entity = value;
                // HasValidationErrors is computed from Entity, so it is announced together with
                // the entity change.
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(Entity));
            }
        }

        private TaskDefinition _taskDefinitionEntity;
        public TaskDefinition TaskDefinitionEntity
        {
            get => _taskDefinitionEntity;
            set
            {
                if(Equals(_taskDefinitionEntity, value))
                {
                    return;
                }

                _taskDefinitionEntity = value;
                OnPropertyChanged(nameof(TaskDefinitionEntity));
            }
        }

        private bool _isNewlyCreatedEntity;
        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if(_isNewlyCreatedEntity == value)
                {
                    return;
                }

                _isNewlyCreatedEntity = value;
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }

        private NorrorelFormContext<TaskDefinitionAction> _typeFormContext;
        public NorrorelFormContext<TaskDefinitionAction> TypeFormContext
        {
            get => _typeFormContext;
            set
            {
                if(Equals(_typeFormContext, value))
                {
                    return;
                }

                _typeFormContext = value;
                OnPropertyChanged(nameof(TypeFormContext));
            }
        }

        private NorrorelFormContext<TaskDefinitionAction> _settingsFormContext;
        public NorrorelFormContext<TaskDefinitionAction> SettingsFormContext
        {
            get => _settingsFormContext;
            set
            {
                if(Equals(_settingsFormContext, value))
                {
                    return;
                }

                _settingsFormContext = value;
                OnPropertyChanged(nameof(SettingsFormContext));
            }
        }

        private NorrorelFilter<ListConfiguration> _configurationFilter;
        public NorrorelFilter<ListConfiguration> ConfigurationFilter
        {
            get => _configurationFilter;
            set
            {
                if(Equals(_configurationFilter, value))
                {
                    return;
                }

                _configurationFilter = value;
                OnPropertyChanged(nameof(ConfigurationFilter));
            }
        }

        private IEnumerable<ListConfiguration> _configurations;
        public IEnumerable<ListConfiguration> Configurations
        {
            get => _configurations;
            set
            {
                if(Equals(_configurations, value))
                {
                    return;
                }

                _configurations = value;
                OnPropertyChanged(nameof(Configurations));
            }
        }

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set
            {
                if(_selected == value)
                {
                    return;
                }

                _selected = value;
                OnPropertyChanged(nameof(Selected));

                // Only a change to true reaches the parent; it needs Entity to be set, since its
                // Sequence is read here.
                if(value)
                {
                    _parentViewModel.UncheckOtherTasks(Entity.Sequence);
                }
            }
        }

        #endregion

        #region Constructor

        public TaskDefinitionActionEditViewModel(TaskDefinitionEditViewModel parentViewModel)
        {
            _parentViewModel = parentViewModel;
        }

        #endregion

        #region CreateNew

        /// <summary>
        /// Appends a fresh action to the given definition and prepares the forms for it. The action
        /// is added to the collection before Initialize runs, so it already counts as one of the
        /// definition's actions while being edited.
        /// </summary>
        public void CreateNew(TaskDefinition taskDefinition)
        {
            TaskDefinitionEntity = taskDefinition;
            Entity = new TaskDefinitionAction();

            // The new sequence is one above the highest existing one, not the count. Example:
            // actions with sequences 0, 1 and 4 give 5, and an empty list gives 0.
            var highestSequence = TaskDefinitionEntity.TaskDefinitionActions.OrderByDescending(x => x.Sequence).FirstOrDefault();
            Entity.Sequence = highestSequence != null ? highestSequence.Sequence + 1 : 0;
            TaskDefinitionEntity.TaskDefinitionActions.Add(Entity);
            // Must be set before Initialize, which installs the default configuration filter only
            // for new entities.
            IsNewlyCreatedEntity = true;

            Initialize();
        }

        #endregion

        #region OpenEntity

        /// <summary>
        /// Finds the action by its sequence; the sequence must exist, because the next steps read
        /// properties of Entity.
        /// </summary>
        public void OpenEntity(TaskDefinition taskDefinition, int taskDefinitionSequence)
        {
            TaskDefinitionEntity = taskDefinition;
            Entity = TaskDefinitionEntity.TaskDefinitionActions.FirstOrDefault(x => x.Sequence == taskDefinitionSequence);
            // Runs before Initialize so that an existing action's configuration lookup is already
            // narrowed to its item. Initialize does not replace this filter, because
            // IsNewlyCreatedEntity is not set on this path.
            ApplyConfigurationFilter();
            Initialize();
        }

        #endregion

        #region Initialize

        private void Initialize()
        {
            // The type form is built first because CreateSettingsFormContext copies its
            // DynamicEntity.
            TypeFormContext = CreateTypeFormContext();
            // An action without a type has no settings form, so no item or configuration fields
            // are shown until a type is chosen.
            SettingsFormContext = Entity.TypeName.IsNullOrEmpty()
                ? null
                : CreateSettingsFormContext(NorrorelEnum.GetByName<TaskDefinitionType>(Entity.TypeName));

            Validator = new TaskDefinitionActionValidator(this);

            if(IsNewlyCreatedEntity)
            {
                // A new action gets a filter keyed on ConfigurationComposedTypeName in place of
                // any earlier one. Once an item is picked, the handlers replace it with the full
                // filter.
                ConfigurationFilter = new NorrorelFilter<ListConfiguration>(x => x.ConfigurationComposedTypeName);
            }

            // The validator is subscribed last, after both forms exist and the entity is final.
            Validator.Subscribe(Entity);
        }

        #endregion

        #region CreateTypeFormContext

        private NorrorelFormContext<TaskDefinitionAction> CreateTypeFormContext()
        {
            // The lambda reads Entity on every access, so the form always works on the current
            // action even if Entity is later replaced.
            var formContext = new NorrorelFormContext<TaskDefinitionAction>
            {
                DynamicEntity = () => Entity
            };

            formContext.AddFieldEnumLookup(
                    NorrorelTranslateToken.Field_Type, 
                    x => x.TypeName,
                    NorrorelEnum.GetAll<TaskDefinitionType>(),
                    OnTypeSelected,
                    Norrorel.Framework.Enums.DisplayWidth.Medium)
                .WithIsRequired();

            return formContext;
        }

        /// <summary>
        /// An empty or unknown name resolves to null, which clears TypeName and removes the
        /// settings form. The item, configuration and external link are cleared in every case
        /// because they belong to the previous type.
        /// </summary>
        private Task OnTypeSelected(string obj)
        {
            var taskDefinitionType = NorrorelEnum.GetByName<TaskDefinitionType>(obj);
            Entity.TypeName = taskDefinitionType?.Name;
            Entity.ItemName = null;
            Entity.ConfigurationId = null;
            Entity.ExternalLink = null;

            SettingsFormContext = taskDefinitionType == null ? null : CreateSettingsFormContext(taskDefinitionType);
            return Task.CompletedTask;
        }

        #endregion

        #region CreateSettingsFormContext

        /// <summary>
        /// Needs TypeFormContext to be assigned already, since the new form shares its entity
        /// accessor.
        /// </summary>
        private NorrorelFormContext<TaskDefinitionAction> CreateSettingsFormContext(TaskDefinitionType taskDefinitionType)
        {
            var formContext = new NorrorelFormContext<TaskDefinitionAction>
            {
                DynamicEntity = TypeFormContext.DynamicEntity
            };

            if(TaskDefinitionType.Import == taskDefinitionType)
            {
                // Items are sorted by display text before the permission-based removals, so the
                // remaining entries keep that order.
                var taskDefinitionImportTypes = NorrorelEnum.GetAll<TaskDefinitionImportType>()
                    .OrderBy(x => x.DisplayValue)
                    .ToList();

                if(!ShowPrices)
                {
                    // List.Remove simply returns false when an entry is absent. Entries removed by
                    // both the price and the feed checks, such as RationProjects in the export
                    // list, therefore cause no error.
                    taskDefinitionImportTypes.Remove(TaskDefinitionImportType.IngredientPriceLists);
                }

                if(!Permissions.HasFeature(BestmixFeature.Feed))
                {
                    taskDefinitionImportTypes.Remove(TaskDefinitionImportType.RationTemplates);
                }

                formContext.AddFieldEnumLookup(
                        BestmixToken.Field_Item,
                        x => x.ItemName,
                        taskDefinitionImportTypes,
                        OnImportItemSelected,
                        Norrorel.Framework.Enums.DisplayWidth.Medium)
                    .WithIndentation()
                    .WithIsRequired();
            }
            else if(TaskDefinitionType.Export == taskDefinitionType)
            {
                var taskDefinitionExportTypes = NorrorelEnum.GetAll<TaskDefinitionExportType>()
                    .OrderBy(x => x.DisplayValue)
                    .ToList();

                if(!ShowPrices)
                {
                    taskDefinitionExportTypes.Remove(TaskDefinitionExportType.RationProjects);
                    taskDefinitionExportTypes.Remove(TaskDefinitionExportType.RecipeProjects);
                    taskDefinitionExportTypes.Remove(TaskDefinitionExportType.RecipePriceLists);
                    taskDefinitionExportTypes.Remove(TaskDefinitionExportType.IngredientPriceLists);
                }

                if(!Permissions.HasFeature(BestmixFeature.Feed))
                {
                    taskDefinitionExportTypes.Remove(TaskDefinitionExportType.RationTemplates);
                    taskDefinitionExportTypes.Remove(TaskDefinitionExportType.RationProjects);
                    taskDefinitionExportTypes.Remove(TaskDefinitionExportType.Rations);
                }

                formContext.AddFieldEnumLookup(
                        BestmixToken.Field_Item,
                        x => x.ItemName,
                        taskDefinitionExportTypes,
                        OnExportItemSelected,
                        Norrorel.Framework.Enums.DisplayWidth.Medium)
                    .WithIndentation()
                    .WithIsRequired();
            }
            else if(TaskDefinitionType.Report == taskDefinitionType)
            {
                var taskDefinitionReportTypes = NorrorelEnum.GetAll<TaskDefinitionReportType>()
                    .OrderBy(x => x.DisplayValue)
                    .ToList();

                if(!ShowPrices)
                {
                    taskDefinitionReportTypes.Remove(TaskDefinitionReportType.ItemReportRecipeProjects);
                    taskDefinitionReportTypes.Remove(TaskDefinitionReportType.ItemReportRationProjects);
                    taskDefinitionReportTypes.Remove(TaskDefinitionReportType.ListReportRecipePrices);
                    taskDefinitionReportTypes.Remove(TaskDefinitionReportType.ListReportProductPrices);
                    taskDefinitionReportTypes.Remove(TaskDefinitionReportType.ListReportIngredientPrices);
                }

                if(!Permissions.HasFeature(BestmixFeature.Feed))
                {
                    taskDefinitionReportTypes.Remove(TaskDefinitionReportType.ItemReportRationProjects);
                    taskDefinitionReportTypes.Remove(TaskDefinitionReportType.ItemReportRations);
                    taskDefinitionReportTypes.Remove(TaskDefinitionReportType.ListReportRationCompare);
                    taskDefinitionReportTypes.Remove(TaskDefinitionReportType.OverviewReportRations);
                }

                formContext.AddFieldEnumLookup(
                        BestmixToken.Field_Item,
                        x => x.ItemName,
                        taskDefinitionReportTypes,
                        OnReportItemSelected,
                        Norrorel.Framework.Enums.DisplayWidth.Medium)
                    .WithIndentation()
                    .WithIsRequired();
            }
            else if(TaskDefinitionType.ExternalLink == taskDefinitionType)
            {
                // An external link action has only a file field for the link and no item or
                // configuration field.
                formContext.AddFieldFileEdit(
                        BestmixToken.Field_External_Link,
                        BestmixToken.UiLabel_SelectExternalLink,
                        x => x.ExternalLink,
                        Norrorel.Framework.Enums.DisplayWidth.Medium)
                    .WithIndentation()
                    .WithIsRequired();
            }

            // Every type except ExternalLink gets a configuration lookup, including a type that
            // matched none of the branches above, which then shows only this field.
            if(TaskDefinitionType.ExternalLink != taskDefinitionType)
            {
                _allConfigurations = ApiClient.ListObjectCache.Get<ListConfiguration>();
                // Until an item is chosen the lookup offers nothing. Example: a new Import action
                // with no item shows an empty list; after OnImportItemSelected it shows the cached
                // list, narrowed by ConfigurationFilter.
                Configurations = Entity.ItemName == null ? Array.Empty<ListConfiguration>() : _allConfigurations;

                // Both the item list and the filter are passed as lambdas, so later assignments to
                // Configurations and ConfigurationFilter take effect without rebuilding the form.
                formContext.AddFieldForeignKeyLookup(
                        viewmodel: null,
                        owner: this,
                        label: BestmixToken.UiLabel_Configuration,
                        foreignKeyObjectProperty: x => x.Configuration,
                        lookupItemList: () => Configurations,
                        dynamicFilter: () => ConfigurationFilter,
                        overridefunctionToExecute: null,
                        additionalOnSelectItemChanged: OnConfigurationItemSelected)
                    .WithIndentation()
                    .WithIsRequired();
            }

            return formContext;
        }

        /// <summary>
        /// Clearing the selection passes null, which also clears the stored id.
        /// </summary>
        private Task OnConfigurationItemSelected(ListConfiguration configuration)
        {
            Entity.ConfigurationId = configuration?.Id;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each item change invalidates the earlier configuration, so the id is cleared. The full
        /// list is then exposed, and the filter is rebuilt for the new item.
        /// </summary>
        private Task OnExportItemSelected(string taskDefinitionExportTypeName)
        {
            var taskDefinitionExportType = NorrorelEnum.GetByName<TaskDefinitionExportType>(taskDefinitionExportTypeName);

            Entity.ItemName = taskDefinitionExportType?.Name;

            Entity.ConfigurationId = null;
            Configurations = _allConfigurations;

            ApplyConfigurationFilter(taskDefinitionExportType);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same sequence as the export handler, resolving the name as an import item type.
        /// </summary>
        private Task OnImportItemSelected(string taskDefinitionImportTypeName)
        {
            var taskDefinitionImportType = NorrorelEnum.GetByName<TaskDefinitionImportType>(taskDefinitionImportTypeName);

            Entity.ItemName = taskDefinitionImportType?.Name;

            Entity.ConfigurationId = null;
            Configurations = _allConfigurations;

            ApplyConfigurationFilter(taskDefinitionImportType);
            return Task.CompletedTask;
        }

        private Task OnReportItemSelected(string taskDefinitionReportTypeName)
        {
            // Resolved through the report type's own GetByName instead of the generic lookup used
            // by the other two handlers.
            var taskDefinitionReportType = TaskDefinitionReportType.GetByName(taskDefinitionReportTypeName);
            
            Entity.ItemName = taskDefinitionReportType?.Name;

            Entity.ConfigurationId = null;
            Configurations = _allConfigurations;

            ApplyConfigurationFilter(taskDefinitionReportType);
            return Task.CompletedTask;
        }

        #endregion

        #region ApplyConfigurationFilter

        /// <summary>
        /// Rebuilds the filter from the saved type and item names, for an action opened from
        /// storage. ExternalLink or an empty type matches no branch, which leaves
        /// ConfigurationFilter as it was.
        /// </summary>
        public void ApplyConfigurationFilter()
        {
            if(Entity.TypeName == TaskDefinitionType.Export.Name)
            {
                ApplyConfigurationFilter(NorrorelEnum.GetByName<TaskDefinitionExportType>(Entity.ItemName));
                return;
            }

            if(Entity.TypeName == TaskDefinitionType.Import.Name)
            {
                ApplyConfigurationFilter(NorrorelEnum.GetByName<TaskDefinitionImportType>(Entity.ItemName));
                return;
            }

            if(Entity.TypeName == TaskDefinitionType.Report.Name)
            {
                ApplyConfigurationFilter(NorrorelEnum.GetByName<TaskDefinitionReportType>(Entity.ItemName));
            }
        }

        /// <summary>
        /// Builds a new filter on every call, so no condition carries over from a previous item.
        /// </summary>
        private void ApplyConfigurationFilter(NorrorelEnum taskDefinitionItemType)
        {
            var filter = new NorrorelFilter<ListConfiguration>();
            // Always requires read permission, whatever the item type.
            filter.AddFilterField(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);

            // A public task definition may only reference public configurations; a private one may
            // reference any readable configuration.
            if(TaskDefinitionEntity.IsPublic)
            {
                filter.AddFilterField(x => x.IsPublic, NorrorelFilterOperator.Equal, true);
            }

            // A null item type matches no type pattern in the switch, so the filter then holds
            // only the permission conditions. When the helper finds no composed type, the
            // composed-type condition compares against null.
            switch(taskDefinitionItemType)
            {
                case TaskDefinitionExportType taskDefinitionExportType:
                    filter.AddFilterField(x => x.ConfigurationComposedTypeName, NorrorelFilterOperator.Equal, TaskDefinitionHelper.GetConfigurationComposedTypeByTaskDefinitionItemType(taskDefinitionExportType)?.Name);
                    break;
                case TaskDefinitionImportType taskDefinitionImportType:
                    filter.AddFilterField(x => x.ConfigurationComposedTypeName, NorrorelFilterOperator.Equal, TaskDefinitionHelper.GetConfigurationComposedTypeByTaskDefinitionItemType(taskDefinitionImportType)?.Name);
                    break;
                case TaskDefinitionReportType taskDefinitionReportType:
                    filter.AddFilterField(x => x.ConfigurationComposedTypeName, NorrorelFilterOperator.Equal, TaskDefinitionHelper.GetConfigurationComposedTypeByTaskDefinitionItemType(taskDefinitionReportType)?.Name);
                    break;
            }

            // Assigning the property raises a change notification, and the lookup picks up the new
            // filter through its dynamicFilter lambda.
            ConfigurationFilter = filter;
        }

        #endregion
    }
}
