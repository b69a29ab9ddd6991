/*
 * Backs the edit screen of a configuration with bindable state and its open, save and close steps.
 * A lazily built static table maps each composed configuration type name to the selection grid
 * indices it may keep, and the form-selection area is shown only for types found there. Most
 * properties store a grid, form, menu or child view model and raise PropertyChanged only when the
 * value really changes; the rest read straight from the entity. Opening builds every tab context
 * and then the validator, saving rebuilds the contexts, and picking another composed type rebuilds
 * contexts, validator and view in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

namespace Bestmix.Frontend.ViewModels.Main
{
    public sealed partial class ConfigurationEditViewModel : EditViewModelBase<Configuration>, IHasTabIndexValidation
    {
        #region TypeToAllowedIndices

        /// <summary>
        /// The selections a configuration may store with it, per composed type name: one index per
        /// selection grid of its configuration type (main, types 2 to 5, custom), as GetSelections
        /// builds the checkboxes. Only batch processing jobs and the ration material evaluation save
        /// their wizard selections; the copy-to-sites jobs keep their items under Custom, and the
        /// material evaluation keeps its ingredients there too.
        /// </summary>
        public static IReadOnlyDictionary<string, List<ConfigurationObjectIndex>> TypeToAllowedIndices => s_typeToAllowedIndices.Value;

        /// <summary>
        /// Built on the first read of TypeToAllowedIndices; Lazy&lt;T&gt; made from a factory uses
        /// its thread-safe default mode, so the table is created once and shared by every instance.
        /// </summary>
        private static readonly Lazy<Dictionary<string, List<ConfigurationObjectIndex>>> s_typeToAllowedIndices = new(CreateTypeToAllowedIndices);

        /// <summary>
        /// Walks every known configuration type and emits an ordered index list per composed type
        /// name, with Main first and the other indices in grid order. For example, a batch
        /// processing type with Type2Name and Type3Name set and no Type4Name, Type5Name or
        /// CustomTypeName yields [Main, Index2, Index3].
        /// </summary>
        private static Dictionary<string, List<ConfigurationObjectIndex>> CreateTypeToAllowedIndices()
        {
            var result = new Dictionary<string, List<ConfigurationObjectIndex>>();
            foreach (var type in BestmixConfigurationComposedType.GetConfigurationTypes())
            {
                // Types of any other configuration type get no entry here, so they miss the table
                // unless added after the loop.
                if (type.ConfigurationTypeName != BestmixConfigurationType.BatchProcessing.Name)
                {
                    continue;
                }

                // Main is always present, even for a batch processing type with no further type
                // names.
                var indices = new List<ConfigurationObjectIndex> { ConfigurationObjectIndex.Main };
                if (type.Type2Name != null) indices.Add(ConfigurationObjectIndex.Index2);
                if (type.Type3Name != null) indices.Add(ConfigurationObjectIndex.Index3);
                if (type.Type4Name != null) indices.Add(ConfigurationObjectIndex.Index4);
                if (type.Type5Name != null) indices.Add(ConfigurationObjectIndex.Index5);
                // Custom is added when a custom type name exists, and also for the two
                // copy-to-sites composed types whether or not they have one.
                if (type.CustomTypeName != null ||
                    type.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesCopyToSites.Name ||
                    type.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRationsCopyToSites.Name)
                {
                    indices.Add(ConfigurationObjectIndex.Custom);
                }

                // Dictionary.Add throws ArgumentException on a repeated key, so two batch
                // processing types sharing a composed type name would stop the table from being
                // built.
                result.Add(type.ConfigurationComposedTypeName, indices);
            }

            // Added after the loop with Custom as its only index; Add would throw if this name had
            // already come in as a batch processing type.
            result.Add(BestmixConfigurationComposedType.MaterialEvaluationRations.Name, new List<ConfigurationObjectIndex> { ConfigurationObjectIndex.Custom });
            return result;
        }

        #endregion
        #region SelectionButtons3

        public NorrorelMenuItemCollection SelectionButtons3
        {
            get => _selectionButtons3;
            set
            {
                // Equals(object, object) copes with null on either side, and returning early keeps
                // bindings from refreshing when the same value is assigned again; each setter
                // below follows this pattern.
                if (Equals(_selectionButtons3, value)) return;
                _selectionButtons3 = value;
                OnPropertyChanged(nameof(SelectionButtons3));
            }
        }

        #endregion
        #region Item3SelectionFormContext

        public INorrorelFormContext Item3SelectionFormContext
        {
            get => _item3SelectionFormContext;
            // The setter is private, so only this class replaces the form context; bindings see
            // each swap through PropertyChanged.
            private set
            {
                if (Equals(_item3SelectionFormContext, value)) return;
                _item3SelectionFormContext = value;
                OnPropertyChanged(nameof(Item3SelectionFormContext));
            }
        }

        #endregion
        #region GridContext3

        public INorrorelGridContext GridContext3
        {
            get => _gridContext3;
            private set
            {
                if (Equals(_gridContext3, value)) return;
                _gridContext3 = value;
                OnPropertyChanged(nameof(GridContext3));
            }
        }

        #endregion
        #region DomainType4TranslateToken

        /// <summary>
        /// An explicitly set overwrite wins; otherwise the plural token of the entity's fourth
        /// domain type is used, and the result is null when there is no entity or no DomainType4.
        /// </summary>
        public NorrorelTranslateToken DomainType4TranslateToken => DomainType4TranslateTokenOverwrite ?? Entity?.DomainType4?.TranslateTokenPlural;

        #endregion
        #region DomainType4TranslateTokenOverwrite

        public NorrorelTranslateToken DomainType4TranslateTokenOverwrite
        {
            get => _domainType4TranslateTokenOverwrite;
            set
            {
                if (Equals(_domainType4TranslateTokenOverwrite, value)) return;
                _domainType4TranslateTokenOverwrite = value;
                // The computed DomainType4TranslateToken reads this field, so its change is raised
                // as well; without it, labels bound to the computed token would keep the old text.
                OnPropertyChanged(nameof(DomainType4TranslateToken));
                OnPropertyChanged(nameof(DomainType4TranslateTokenOverwrite));
            }
        }

        #endregion
        #region SelectionButtons4

        public NorrorelMenuItemCollection SelectionButtons4
        {
            get => _selectionButtons4;
            set
            {
                if (Equals(_selectionButtons4, value)) return;
                _selectionButtons4 = value;
                OnPropertyChanged(nameof(SelectionButtons4));
            }
        }

        #endregion
        #region Item4SelectionFormContext

        public INorrorelFormContext Item4SelectionFormContext
        {
            get => _item4SelectionFormContext;
            private set
            {
                if (Equals(_item4SelectionFormContext, value)) return;
                _item4SelectionFormContext = value;
                OnPropertyChanged(nameof(Item4SelectionFormContext));
            }
        }

        #endregion
        #region GridContext4

        public INorrorelGridContext GridContext4
        {
            get => _gridContext4;
            private set
            {
                if (Equals(_gridContext4, value)) return;
                _gridContext4 = value;
                OnPropertyChanged(nameof(GridContext4));
            }
        }

        #endregion
        #region DomainType5TranslateToken

        /// <summary>
        /// Same rule as for type 4: the overwrite first, else the plural token of DomainType5, else
        /// null.
        /// </summary>
        public NorrorelTranslateToken DomainType5TranslateToken => DomainType5TranslateTokenOverwrite ?? Entity?.DomainType5?.TranslateTokenPlural;

        #endregion
        #region DomainType5TranslateTokenOverwrite

        public NorrorelTranslateToken DomainType5TranslateTokenOverwrite
        {
            get => _domainType5TranslateTokenOverwrite;
            set
            {
                if (Equals(_domainType5TranslateTokenOverwrite, value)) return;
                _domainType5TranslateTokenOverwrite = value;
                // Raised for the computed token because it depends on this overwrite.
                OnPropertyChanged(nameof(DomainType5TranslateToken));
                OnPropertyChanged(nameof(DomainType5TranslateTokenOverwrite));
            }
        }

        #endregion
        #region SelectionButtons5

        public NorrorelMenuItemCollection SelectionButtons5
        {
            get => _selectionButtons5;
            set
            {
                if (Equals(_selectionButtons5, value)) return;
                _selectionButtons5 = value;
                OnPropertyChanged(nameof(SelectionButtons5));
            }
        }

        #endregion
        #region Item5SelectionFormContext

        public INorrorelFormContext Item5SelectionFormContext
        {
            get => _item5SelectionFormContext;
            private set
            {
                if (Equals(_item5SelectionFormContext, value)) return;
                _item5SelectionFormContext = value;
                OnPropertyChanged(nameof(Item5SelectionFormContext));
            }
        }

        #endregion
        #region GridContext5

        public INorrorelGridContext GridContext5
        {
            get => _gridContext5;
            private set
            {
                if (Equals(_gridContext5, value)) return;
                _gridContext5 = value;
                OnPropertyChanged(nameof(GridContext5));
            }
        }

        #endregion
        #region CustomTypeTranslateToken

        public NorrorelTranslateToken CustomTypeTranslateToken
        {
            get
            {
                // The lookup uses the entity's custom type name, or null when no entity is open;
                // the null-conditional below returns null when the lookup yields no type.
                BestmixConfigurationCustomType type = BestmixConfigurationCustomType.GetByName(Entity?.CustomTypeName);
                NorrorelTranslateToken translateToken = type?.TranslateToken;
                return translateToken;
            }
        }

        #endregion
        #region CustomGridContext

        public INorrorelGridContext CustomGridContext
        {
            get => _customGridContext;
            private set
            {
                if (Equals(_customGridContext, value)) return;
                _customGridContext = value;
                OnPropertyChanged(nameof(CustomGridContext));
            }
        }

        #endregion
        #region FeedingLivestockTranslateToken1

        /// <summary>
        /// Plural token of the domain type behind the nutrient collection of the entity's
        /// selections; null when no entity is open.
        /// </summary>
        public NorrorelTranslateToken FeedingLivestockTranslateToken1 => Entity?.Selections.FeedingLivestockNutrientsCollection.DomainType.TranslateTokenPlural;
        #endregion

        #region FeedingLivestockSelectionButtons1

        private NorrorelMenuItemCollection _feedingLivestockSelectionButtons1;
        public NorrorelMenuItemCollection FeedingLivestockSelectionButtons1
        {
            get => _feedingLivestockSelectionButtons1;
            set
            {
                if (Equals(_feedingLivestockSelectionButtons1, value)) return;
                _feedingLivestockSelectionButtons1 = value;
                OnPropertyChanged(nameof(FeedingLivestockSelectionButtons1));
            }
        }

        #endregion
        #region FeedingLivestockGridContext1

        /// <summary>
        /// Backing field of the first feeding livestock grid; the setter is private, so only this
        /// class assigns it.
        /// </summary>
        private INorrorelGridContext _feedingLivestockGridContext1;
        public INorrorelGridContext FeedingLivestockGridContext1
        {
            get => _feedingLivestockGridContext1;
            private set
            {
                if (Equals(_feedingLivestockGridContext1, value)) return;
                _feedingLivestockGridContext1 = value;
                OnPropertyChanged(nameof(FeedingLivestockGridContext1));
            }
        }

        #endregion
        #region FeedingLivestockNutrients

        /// <summary>
        /// Returns the collection held in the entity's selections, or null when there is no entity
        /// or no selections.
        /// </summary>
        public IList<FeedingLivestockNutrient> FeedingLivestockNutrients => Entity?.Selections?.FeedingLivestockNutrientsCollection;

        #endregion

        #region FeedingLivestockTranslateToken2

        /// <summary>
        /// Plural token of the domain type behind the parameter collection of the entity's
        /// selections; null when no entity is open.
        /// </summary>
        public NorrorelTranslateToken FeedingLivestockTranslateToken2 => Entity?.Selections.FeedingLivestockParametersCollection.DomainType.TranslateTokenPlural;

        #endregion

        #region FeedingLivestockSelectionButtons2

        private NorrorelMenuItemCollection _feedingLivestockSelectionButtons2;
        public NorrorelMenuItemCollection FeedingLivestockSelectionButtons2
        {
            get => _feedingLivestockSelectionButtons2;
            set
            {
                if (Equals(_feedingLivestockSelectionButtons2, value)) return;
                _feedingLivestockSelectionButtons2 = value;
                OnPropertyChanged(nameof(FeedingLivestockSelectionButtons2));
            }
        }
        #endregion
        #region FeedingLivestockGridContext2

        private INorrorelGridContext _feedingLivestockGridContext2;
        public INorrorelGridContext FeedingLivestockGridContext2
        {
            get => _feedingLivestockGridContext2;
            private set
            {
                if (Equals(_feedingLivestockGridContext2, value)) return;
                _feedingLivestockGridContext2 = value;
                OnPropertyChanged(nameof(FeedingLivestockGridContext2));
            }
        }
        #endregion

        #region CopyToSitesTypeFormContext

        /// <summary>
        /// Form for the copy-to-sites options; the setter is private, so only this class assigns
        /// it.
        /// </summary>
        private INorrorelFormContext _copyToSitesTypeFormContext;
        public INorrorelFormContext CopyToSitesTypeFormContext
        {
            get => _copyToSitesTypeFormContext;
            private set
            {
                if (Equals(_copyToSitesTypeFormContext, value)) return;
                _copyToSitesTypeFormContext = value;
                OnPropertyChanged(nameof(CopyToSitesTypeFormContext));
            }
        }
        #endregion

        #region ItemSelectionGrid

        private INorrorelGridContext _itemSelectionGrid;
        public INorrorelGridContext ItemSelectionGrid
        {
            get => _itemSelectionGrid;
            private set
            {
                if (Equals(_itemSelectionGrid, value)) return;
                _itemSelectionGrid = value;
                OnPropertyChanged(nameof(ItemSelectionGrid));
            }
        }
        #endregion

        #region FeedingLivestockParameters

        /// <summary>
        /// Returns the parameter collection from the entity's selections, or null when there is no
        /// entity or no selections.
        /// </summary>
        public IList<FeedingLivestockParameter> FeedingLivestockParameters => Entity?.Selections?.FeedingLivestockParametersCollection;

        #endregion
        #region FunctionalPermissions

        /// <summary>
        /// Functional permissions of the configuration; replaced only from inside this class.
        /// </summary>
        private IList<FunctionPermission> _functionalPermissions;
        public IList<FunctionPermission> FunctionalPermissions
        {
            get => _functionalPermissions;
            private set
            {
                if (Equals(_functionalPermissions, value)) return;
                _functionalPermissions = value;
                OnPropertyChanged(nameof(FunctionalPermissions));
            }
        }

        #endregion

        #region ConfigurationSettingsViewModel

        /// <summary>
        /// Child view model of the settings tab; HasPendingChanges asks it for grid changes before
        /// the base check.
        /// </summary>
        private ConfigurationSettingsViewModel _configurationSettingsViewModel;
        public ConfigurationSettingsViewModel ConfigurationSettingsViewModel
        {
            get => _configurationSettingsViewModel;
            private set
            {
                if (Equals(_configurationSettingsViewModel, value)) return;
                _configurationSettingsViewModel = value;
                OnPropertyChanged(nameof(ConfigurationSettingsViewModel));
            }
        }

        #endregion
        #region ConfigurationCrossReferenceTableViewModel

        private ConfigurationCrossReferenceTableViewModel _configurationCrossReferenceTableViewModel;
        public ConfigurationCrossReferenceTableViewModel ConfigurationCrossReferenceTableViewModel
        {
            get => _configurationCrossReferenceTableViewModel;
            private set
            {
                if (Equals(_configurationCrossReferenceTableViewModel, value)) return;
                _configurationCrossReferenceTableViewModel = value;
                OnPropertyChanged(nameof(ConfigurationCrossReferenceTableViewModel));
            }
        }

        #endregion
        #region ConfigurationTranslationItemViewModel

        public ConfigurationTranslationItemViewModel ConfigurationTranslationItemViewModel
        {
            get => _configurationTranslationItemViewModel;
            private set
            {
                if (Equals(_configurationTranslationItemViewModel, value)) return;
                _configurationTranslationItemViewModel = value;
                OnPropertyChanged(nameof(ConfigurationTranslationItemViewModel));
            }
        }

        #endregion

        #region TranslatedMaterialEvaluationConstraintTypes

        /// <summary>
        /// Public setter, so the list can be assigned from outside; a new list instance raises
        /// PropertyChanged even if its items match the old one, because Equals on lists compares
        /// references.
        /// </summary>
        private List<BestmixFormulaMaterialConstraintType> _translatedMaterialEvaluationConstraintTypes;
        public List<BestmixFormulaMaterialConstraintType> TranslatedMaterialEvaluationConstraintTypes
        {
            get => _translatedMaterialEvaluationConstraintTypes;
            set
            {
                if (Equals(_translatedMaterialEvaluationConstraintTypes, value)) return;
                _translatedMaterialEvaluationConstraintTypes = value;
                OnPropertyChanged(nameof(TranslatedMaterialEvaluationConstraintTypes));
            }
        }

        #endregion
        #region IsUpdateExistingSubRecipesEnabled

        private bool _isUpdateExistingSubRecipesEnabled;
        public bool IsUpdateExistingSubRecipesEnabled
        {
            get => _isUpdateExistingSubRecipesEnabled;
            set
            {
                // A plain value compare is enough for a bool; the notification fires only on a
                // real flip.
                if (_isUpdateExistingSubRecipesEnabled == value) return;
                _isUpdateExistingSubRecipesEnabled = value;
                OnPropertyChanged(nameof(IsUpdateExistingSubRecipesEnabled));
            }
        }
        #endregion

        #region Reports

        private NorrorelCompositeReport _reports;
        public NorrorelCompositeReport Reports
        {
            get => _reports;
            set
            {
                if (Equals(_reports, value)) return;
                _reports = value;
                OnPropertyChanged(nameof(Reports));
            }
        }
        #endregion
        #region ReportEntity

        private IDomainObject _reportEntity;
        public IDomainObject ReportEntity
        {
            get => _reportEntity;
            set
            {
                if (Equals(_reportEntity, value)) return;
                _reportEntity = value;
                OnPropertyChanged(nameof(ReportEntity));
            }
        }
        #endregion
        #region ReportWorkingCopyId

        /// <summary>
        /// Nullable id; Equals treats two nulls as equal, so setting null twice raises nothing.
        /// </summary>
        private int? _reportWorkingCopyId;
        public int? ReportWorkingCopyId
        {
            get => _reportWorkingCopyId;
            set
            {
                if (Equals(_reportWorkingCopyId, value)) return;
                _reportWorkingCopyId = value;
                OnPropertyChanged(nameof(ReportWorkingCopyId));
            }
        }
        #endregion
        #region Selections

        /// <summary>
        /// Maps a translate token to the selection grid index it stands for; replaced only from
        /// inside this class.
        /// </summary>
        private Dictionary<NorrorelTranslateToken, ConfigurationObjectIndex> _selections;
        public Dictionary<NorrorelTranslateToken, ConfigurationObjectIndex> Selections
        {
            get => _selections;
            private set
            {
                if (Equals(_selections, value)) return;
                _selections = value;
                OnPropertyChanged(nameof(Selections));
            }
        }
        #endregion

        #region MainDomainObjectCollection

        /// <summary>
        /// The main grid reads the first object collection of the entity's selections; null without
        /// entity or selections.
        /// </summary>
        public EntityIdBlobCollection MainDomainObjectCollection => Entity?.Selections?.ObjectCollection1;
        #endregion

        #region DomainObjectCollection2

        /// <summary>
        /// Collections 2 to 5 map one to one onto ObjectCollection2 to ObjectCollection5 in the
        /// same order.
        /// </summary>
        public EntityIdBlobCollection DomainObjectCollection2 => Entity?.Selections?.ObjectCollection2;
        #endregion
        #region DomainObjectCollection3

        public EntityIdBlobCollection DomainObjectCollection3 => Entity?.Selections?.ObjectCollection3;
        #endregion
        #region DomainObjectCollection4

        public EntityIdBlobCollection DomainObjectCollection4 => Entity?.Selections?.ObjectCollection4;
        #endregion
        #region DomainObjectCollection5

        public EntityIdBlobCollection DomainObjectCollection5 => Entity?.Selections?.ObjectCollection5;
        #endregion

        #region IsCreatedForBatchProcessing

        private bool _isCreatedForBatchProcessing;
        public bool IsCreatedForBatchProcessing
        {
            get => _isCreatedForBatchProcessing;
            set
            {
                if (_isCreatedForBatchProcessing == value) return;
                _isCreatedForBatchProcessing = value;

                // IsCreatedForUse is computed from this flag, so its change is raised too, keeping
                // bindings on either name in step.
                OnPropertyChanged(nameof(IsCreatedForUse));
                OnPropertyChanged(nameof(IsCreatedForBatchProcessing));
            }
        }

        /// <summary>
        /// Only an alias of IsCreatedForBatchProcessing; header customization and the general form
        /// combine it with IsNewlyCreatedEntity.
        /// </summary>
        public bool IsCreatedForUse => IsCreatedForBatchProcessing;

        #endregion

        #region ShouldShow...

        /// <summary>
        /// True only when the entity's composed type name matches one of the listed types; with no
        /// entity each left side is null.
        /// </summary>
        public bool ShouldShowBlockedEntitiesForMainGridCtx
        {
            get => Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientBasePrices.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientCustomerPrices.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientSitePrices.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCoefficientSets.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCompendiumRules.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationProjects.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipeProjects.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportEquations.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportReportDefinitions.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportIngredients.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportProductionOrders.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportRationProjects.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportRations.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportRecipeProjects.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportRecipes.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.OverviewReportIngredients.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.OverviewReportRations.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.OverviewReportRecipes.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.FlashReportRecipes.Name;
        }

        /// <summary>
        /// Same test for the second grid against its own list; a type may appear in several of
        /// these lists, as the project item reports do here and in the main list.
        /// </summary>
        public bool ShouldShowBlockedEntitiesForSecondGridCtx
        {
            get => Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportProductPrices.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsProductionParameters.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesProductionParameters.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportRationProjects.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportRecipeProjects.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipePrices.Name;
        }

        /// <summary>
        /// Named the other way round: true means blocked entities are hidden in the third grid for
        /// the listed types.
        /// </summary>
        public bool ShouldHideBlockedEntitiesForThirdGridCtx
        {
            get => Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientCustomerPrices.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsCustomerAnalysis.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationProjects.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipeProjects.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportIngredientPrices.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipePriceCalculation.Name;
        }

        /// <summary>
        /// Only the two export project types show blocked entities in the fourth grid.
        /// </summary>
        public bool ShouldShowBlockedEntitiesForFourthGridCtx
        {
            get => Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationProjects.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipeProjects.Name;
        }

        #endregion

        /// <summary>
        /// The base call runs first so Entity is in place; contexts are then built before the
        /// validator, which receives this view model, and the opened entity is finally registered
        /// with ApiClient under its working copy id.
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            // The selection area is shown only for an entity whose composed type name is a key of
            // TypeToAllowedIndices; a null entity or a null name hides it.
            IsFormSelectionsVisible = Entity != null && Entity.ConfigurationComposedTypeName != null && TypeToAllowedIndices.ContainsKey(Entity.ConfigurationComposedTypeName);

            await CreateContexts();
            await CreateValidator();

            // Public stays read-only once the entity is public or when public configurations may
            // not be created; e.g. IsPublic false with CanCreatePublicConfiguration true leaves it
            // editable.
            IsPublicReadonly = Entity?.IsPublic == true || !CanCreatePublicConfiguration;

            ApiClient.RegisterOrUpdateLocalWorkingCopy(Entity.WorkingCopyId, Entity);
        }

        /// <summary>
        /// Changes in the settings grid count as pending on their own and skip the base check.
        /// </summary>
        public override async Task<bool> HasPendingChanges()
        {
            if (ConfigurationSettingsViewModel.HasGridChanges())
            {
                return true;
            }

            return await base.HasPendingChanges();
        }

        public override Task OnBeforeEntityClosed()
        {
            // Hides the selection area before the base close logic runs.
            IsFormSelectionsVisible = false;

            return base.OnBeforeEntityClosed();
        }

        /// <summary>
        /// Contexts are rebuilt after the base save handling so the tabs reflect the saved entity;
        /// the validator is kept as it is.
        /// </summary>
        public override async Task OnAfterEntitySaved()
        {
            await base.OnAfterEntitySaved();

            await CreateContexts();

            // Recomputed because the save may have changed IsPublic.
            IsPublicReadonly = Entity?.IsPublic == true || !CanCreatePublicConfiguration;
        }

        /// <summary>
        /// Builds the general form first, then the configuration view and the settings tab, then
        /// refreshes the selection form, then the references and item tabs, each awaited in turn.
        /// </summary>
        private async Task CreateContexts()
        {
            GeneralFormContext = CreateGeneralFormContext();

            await SetConfigurationView();
            await InitializeSettingsTab();

            // Passes false here, whereas a composed type change passes true.
            RefreshFormSelectionsFormContext(false);

            await InitializeReferencesTab();
            await InitializeItemTab();
        }

        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Configuration> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);

            // Extra header setup runs only for a new configuration created for use; it loads the
            // folder list filtered to the Configuration domain type and hands it to the helper.
            if (IsNewlyCreatedEntity && IsCreatedForUse)
            {
                IList<ListFolder> listFolders = await ApiClient.GetListObjects<ListFolder>(
                    ApiFilter.ForDomainType(BestmixDomainType.Configuration.Name));

                ConfigurationHelper.CustomizeHeaderFormContext(this, this, formContext, listFolders);
            }
        }

        private NorrorelFormContext<Configuration> CreateGeneralFormContext()
        {
            // The context is built with a null argument and then filled by ConfigurationHelper.
            NorrorelFormContext<Configuration> formContext = new NorrorelFormContext<Configuration>(null);

            // True for any existing entity, and for a new one only when created for use; a new
            // entity not created for use gives false.
            bool isExistingOrForUse = !IsNewlyCreatedEntity || IsCreatedForUse;

            // The helper gets ConfigurationComposedTypeChanged as the callback for type changes,
            // plus a lambda so it reads IsPublicReadonly at call time rather than the value it has
            // now.
            ConfigurationHelper.CreateGeneralFormContext(this, formContext, isExistingOrForUse, ConfigurationComposedTypeChanged,
                () => IsPublicReadonly, IsPublicChanged, true);

            return formContext;
        }

        /// <summary>
        /// Runs when a different composed type is chosen; it repeats CreateContexts except for
        /// rebuilding the general form, then renews the validator and refreshes the view.
        /// </summary>
        private async Task ConfigurationComposedTypeChanged(BestmixConfigurationComposedType composedType)
        {
            // Recomputed from the entity's current composed type, which may have moved into or out
            // of TypeToAllowedIndices.
            IsFormSelectionsVisible = Entity != null && Entity.ConfigurationComposedTypeName != null && TypeToAllowedIndices.ContainsKey(Entity.ConfigurationComposedTypeName);

            await SetConfigurationView();
            await InitializeSettingsTab();

            // Passes true, unlike the false used when contexts are built on open or save.
            RefreshFormSelectionsFormContext(true);

            await InitializeReferencesTab();
            await InitializeItemTab();
            // The validator is rebuilt because the allowed selections and settings depend on the
            // new type.
            await CreateValidator();

            // Refresh runs last, after every tab and the validator match the new type.
            Refresh();
        }

        private async Task CreateValidator()
        {
            // Fetches all list parameters on each call and hands them, with a false flag, to a new
            // ConfigurationValidator that replaces the previous one.
            IList<ListParameter> listParametersCollection = await ApiClient.GetListObjects<ListParameter>();

            Validator = new ConfigurationValidator(this, listParametersCollection, false);
        }
    }
}
