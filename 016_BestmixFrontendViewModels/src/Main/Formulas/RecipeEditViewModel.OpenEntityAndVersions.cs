/*
 * Opens a recipe from the server, switches the editor between recipe versions, and holds the state
 * for the versions manager dialog and the workflow window. OpenEntity asks the API for an
 * OpenRecipeResult and deserializes it. MapToRecipeInitializationData turns that result into
 * domain objects and constraint rows, and a client helper then builds the main recipe from them.
 * SwitchEntity reloads through OpenEntity inside a RecipeVersionsSwitchState.KeepVersions scope.
 * After the versions dialog closes, OpenEntityVersionsManager reads a refresh request from that
 * same switch state. The workflow properties raise change notification only when their value
 * actually changes.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.ListObjects;
using Autofac;
using Bestmix.Business;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Workflow;
using Newtonsoft.Json;
using Norrorel.Framework.Tracking;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class RecipeEditViewModel : FormulaEditViewModel<Recipe>, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.ICanSaveAs
    {
        /// <summary>
        /// True while the versions manager dialog is open, so a second call to
        /// OpenEntityVersionsManager returns at once instead of opening another dialog.
        /// </summary>
        private bool _isManageRecipeVersionsShown;
        public bool IsManageRecipeVersionsShown
        {
            get => _isManageRecipeVersionsShown;
            set
            {
                if (_isManageRecipeVersionsShown == value)
                    return;
                _isManageRecipeVersionsShown = value;
                OnPropertyChanged(nameof(IsManageRecipeVersionsShown));
            }
        }

        /// <summary>
        /// Returns without doing anything when there is no entity or the dialog is already shown.
        /// Otherwise it sets the flag, shows the dialog and waits for it to close, then refreshes
        /// if the switch state asks for that.
        /// </summary>
        public async Task OpenEntityVersionsManager()
        {
            if (Entity == null)
                return;
            if (IsManageRecipeVersionsShown)
                return;

            // Unsaved edits block the dialog: the user gets a save-first message and nothing else
            // happens.
            if (await HasPendingChanges())
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SaveRecipeBeforeAction, NorrorelTranslateToken.Button_ManageVersions);
                return;
            }

            try
            {
                IsManageRecipeVersionsShown = true;

                // The close callback clears the dialog field and resets the flag. The finally
                // block also nulls the field when ShowDialog throws.
                _manageRecipeVersionsDialogViewModel =
                    new RecipeVersionsManageDialogViewModel(this, Entity, RecipeVersionsSwitchState, () =>
                    {
                        _manageRecipeVersionsDialogViewModel = null;
                        IsManageRecipeVersionsShown = false;
                    }, _applicationSettings);

                await DialogProvider.ShowDialog(_manageRecipeVersionsDialogViewModel, this);
            }
            finally
            {
                _manageRecipeVersionsDialogViewModel = null;
            }

            // The dialog can set this request through the shared RecipeVersionsSwitchState. The
            // data is reloaded with the pending-changes message enabled, and the request is then
            // cleared so a later close does not reload again.
            if (RecipeVersionsSwitchState.RefreshAfterClosingManageVersions)
            {
                await RefreshData(triggeredByNotification: false,showPendingChangesMessage: true);
                RecipeVersionsSwitchState.RefreshAfterClosingManageVersions = false;
            }
        }

        /// <summary>
        /// Returns true when there is nothing to switch, for example when Entity.Id is 10 and
        /// entityId is 10, with no reload. Returns false when the target version is blocked or
        /// unknown, or when pending changes are not resolved. Otherwise it reloads and returns
        /// true.
        /// </summary>
        public async Task<bool> SwitchEntity(int entityId)
        {
            if (Entity == null)
                return true;

            if (entityId == Entity.Id)
                return true;

            // An id that is missing from Versions gives null, and the ?? turns that into true. For
            // example, entityId 7 with no matching version is treated as blocked and returns
            // false.
            if (RecipeVersionsSwitchState.Versions.FirstOrDefault(x => x.Id == entityId)?.BlockedRecipe ?? true) 
                return false;

            // Stops the switch before any data is replaced when HandlePendingChanges reports that
            // the user did not resolve the pending changes.
            if (!await HandlePendingChanges())
                return false;

            using (new BusyIndicator(this))
            {
                // The KeepVersions scope stays open across the reload and the part refresh, and it
                // is disposed before the busy indicator ends.
                using (RecipeVersionsSwitchState.KeepVersions())
                {
                    await OpenEntity(entityId, null);

                    // OpenEntity can leave the view closed. Parts and the tab are updated only
                    // while the view is still open, and the tab is then recorded under the new id.
                    if (IsClosed == false)
                    {
                        await RefreshParts();
                        TabManager.UpdateConcurrentTab(this, entityId);
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Passes the recipe id and Guid straight to the shared switch state and returns its task
        /// unchanged.
        /// </summary>
        protected override Task<DeactivateRecipeVersionResult> DisableActiveVersionForRecipe(int id, System.Guid value)
        {
            return RecipeVersionsSwitchState.DisableActiveVersionForRecipe(id, value);
        }

        /// <summary>
        /// Built from the description of the entity's status; null when no entity is loaded.
        /// </summary>
        public NorrorelTranslateToken WorkflowButtonToken => Entity?.Status.DescriptionOrNoDescription.AsToken();

        private ICommand _workflowButtonCommand;
        public ICommand WorkflowButtonCommand
        {
            get => _workflowButtonCommand;
            private set
            {
                if (Equals(_workflowButtonCommand, value)) return;
                _workflowButtonCommand = value;
                OnPropertyChanged(nameof(WorkflowButtonCommand));
            }
        }

        public WorkflowVisualizationViewModel WorkflowVisualizationViewModel
        {
            get => _workflowVisualizationViewModel;
            private set
            {
                if (Equals(_workflowVisualizationViewModel, value)) return;
                _workflowVisualizationViewModel = value;
                OnPropertyChanged(nameof(WorkflowVisualizationViewModel));
            }
        }

        /// <summary>
        /// A second call only activates the window that is already open. Otherwise the window is
        /// built from the current entity and the three step buttons, tied to this conductor,
        /// refreshed with CanApproveStep, and then shown as a non-modal window.
        /// </summary>
        public async Task OpenWorkflowVisualizationScreen()
        {
            if (WorkflowVisualizationViewModel != null)
            {
               
                ActivateChildWindow(WorkflowVisualizationViewModel);

                return;
            }


            // The close callback clears the property, so the next call creates a fresh window
            // instead of activating a closed one.
            WorkflowVisualizationViewModel = new WorkflowVisualizationViewModel(() =>
            {
                WorkflowVisualizationViewModel = null;
            }, Entity, GetApproveStepButton(), GetRejectStepButton(), GetProceedButton());

            WorkflowVisualizationViewModel.SetParentConductor(this);

            await WorkflowVisualizationViewModel.RefreshVisualizationScreen(CanApproveStep);

            await DialogProvider.ShowWindow(WorkflowVisualizationViewModel, isModal: false, owner: this);
        }

        /// <summary>
        /// False when no entity is loaded.
        /// </summary>
        public override bool HasWorkflowAttached => Entity?.HasWorkflowAttached ?? false;

        private WorkflowViewModelHelper _workflowHelper;
        public WorkflowViewModelHelper WorkflowHelper
        {
            get => _workflowHelper;
            private set
            {
                if (Equals(_workflowHelper, value))
                    return;
                _workflowHelper = value;
                OnPropertyChanged(nameof(WorkflowHelper));
            }
        }

        private List<int> _userWorkflowStepApprovalRoles;
        public List<int> UserWorkflowStepApprovalRoles
        {
            get => _userWorkflowStepApprovalRoles;
            private set
            {
                if (Equals(_userWorkflowStepApprovalRoles, value))
                    return;
                _userWorkflowStepApprovalRoles = value;
                OnPropertyChanged(nameof(UserWorkflowStepApprovalRoles));
            }
        }

        private bool _canApproveStep;
        public bool CanApproveStep
        {
            get => _canApproveStep;
            private set
            {
                if (_canApproveStep == value)
                    return;
                _canApproveStep = value;
                OnPropertyChanged(nameof(CanApproveStep));
            }
        }

        private bool _canRejectStep;
        public bool CanRejectStep
        {
            get => _canRejectStep;
            private set
            {
                if (_canRejectStep == value)
                    return;
                _canRejectStep = value;
                OnPropertyChanged(nameof(CanRejectStep));
            }
        }

        private bool _canProceedStep;
        public bool CanProceedStep
        {
            get => _canProceedStep;
            private set
            {
                if (_canProceedStep == value)
                    return;
                _canProceedStep = value;
                OnPropertyChanged(nameof(CanProceedStep));
            }
        }

        /// <summary>
        /// OpenEntityUsingFetcher receives a fetcher that returns the hydrated main recipe. Before
        /// returning it, the fetcher also sets IngredientIdsAssignedToSite, LinkedActiveProduct
        /// and, when shown, the version ids.
        /// </summary>
        public override async Task OpenEntity(int entityId, [AllowNull] string entityPassword = null)
        {
            await OpenEntityUsingFetcher(entityId, async () =>
            {
                var functionResponse = await ApiClient.ExecuteFunction(ApiFunction.OpenRecipe,
                    NorrorelDomainType.GetByType<Recipe>(), entityId, new OpenRecipeArg(entityId, RecipeTemplate.UseProductFromReferenceRecipe));

                OpenRecipeResult openFormulaResult;

                // Each StartRequest scope wraps one stage (deserialization, mapping, hydration)
                // and is disposed when that stage ends.
                using (var _ = Norrorel.Framework.Tracking.NorrorelTracker.StartRequest("RecipeEditViewModel FromJson"))
                {
                    openFormulaResult = functionResponse.Result.Json.FromJson<OpenRecipeResult>();

                }



                // The backup constraints manager is built from the raw result on a background task
                // only when not in saved-as state and AlwaysSaveConstraints is off. The task is
                // stored in BackupTask without awaiting it, so mapping continues meanwhile.
                if (!IsSavedAsState && !AlwaysSaveConstraints)
                {
                    BackupTask = Task.Run(() =>
                    {
                        return new FormulaBackupConstraintsManager(openFormulaResult);
                    });
                }

                RecipeInitializationData recipeInitializationData;

                using (var _ = Norrorel.Framework.Tracking.NorrorelTracker.StartRequest("RecipeEditViewModel MapToRecipeInitializationData"))
                {
                    recipeInitializationData = MapToRecipeInitializationData(openFormulaResult);
                }


                Recipe mainRecipe; 
                // Builds the main recipe on the client from the mapped data, using the shared
                // business services.
                using (var _ = Norrorel.Framework.Tracking.NorrorelTracker.StartRequest("RecipeEditViewModel InitializeEntity")) 
                    mainRecipe = await new FormulaInitializeOnClientHelper(_bxSharedBusinessServices)
                        .HydrateMainRecipe(recipeInitializationData);

                IngredientIdsAssignedToSite =
                    openFormulaResult.IngredientIdsAssignedToSite;


                LinkedActiveProduct = recipeInitializationData.LinkedActiveProduct;

                // Marks the linked active product's General formula changes dirty right after
                // loading.
                if (LinkedActiveProduct != null)
                    LinkedActiveProduct.ChangeManagement.FormulaChanges.MakeDirty(
                        SingleFormulaChanges.General);

                // Version ids are copied into the switch state only when version control is shown.
                if (ShouldShowRecipeVersionControl)
                    RecipeVersionsSwitchState.RecipeVersionIds = openFormulaResult.RecipeVersionIds;

                return mainRecipe;
            });
        }

        /// <summary>
        /// Converts the result's row models to domain objects and attaches production property
        /// dictionaries to each recipe and product. It then picks the main recipe, sets its cache
        /// and template, resolves the linked product, and builds client rows from either the
        /// dimension or the recipe constraints.
        /// </summary>
        public RecipeInitializationData MapToRecipeInitializationData(OpenRecipeResult openRecipeResult)
        {
            // The hierarchy helper is built from the cached site list and used only to build the
            // formula cache.
            var hierarchyHelper = HierarchyHelper.Create(SharedBusinessServices.ListObjectCache.Get<ListSite>().ToList());

            var wipRecipes = openRecipeResult.RecipeRowModels
                .Select(x => x.ToDomainObject()).ToList();
            var recipeDimensions = openRecipeResult.RecipeDimensionRowModels
                .Select(x => x.ToDomainObject()).ToList();

            var products = openRecipeResult.ProductRowModels
                .Select(x => x.ToDomainObject()).ToList();

            var ingredients = openRecipeResult.IngredientRowModels
                .Select(x => x.ToDomainObject()).ToList();


            // ToDictionary throws if two ingredients share an Id.
            var cache = openRecipeResult.FormulaCacheRowModel.ToFormulaCache(hierarchyHelper, ingredients.ToDictionary(x=>x.Id));



            // Recipe site properties are looked up by SiteId; customer and ingredient properties
            // are looked up by the typed id string. Any missing key falls back to an empty
            // dictionary, so later code never sees null here.
            foreach (var formula in wipRecipes)
            {
                formula.FormulaRelatedData.RecipeProductionPropertiesForFormulaSite =
                    openRecipeResult.RecipeProductionPropertiesPerRecipePerSite.GetValueForKey(
                       formula.SiteId) ?? new Dictionary<int, ProductionProperties>();
        
                formula.FormulaRelatedData.CustomerProductionProperties =
                    openRecipeResult.CustomerProductionPropertiesPerDomainKeyPerRecipe.GetValueForKey(
                        formula.GetTypedId().ToString()) ?? new Dictionary<string, ProductionProperties>();

                formula.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite =
                    openRecipeResult
                        .IngredientProductionPropertiesPerIngIdPerFormula.GetValueForKey(
                            formula.GetTypedId().ToString()) ?? new Dictionary<int, ProductionProperties>();
            }


            // Products receive only the ingredient and customer properties, keyed by their typed
            // id string; they get no recipe site properties.
            foreach (var product in products)
            {
                product.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite =
                    openRecipeResult
                        .IngredientProductionPropertiesPerIngIdPerFormula.GetValueForKey(
                            product.GetTypedId().ToString()) ?? new Dictionary<int, ProductionProperties>();


                product.FormulaRelatedData.CustomerProductionProperties =
                    openRecipeResult.CustomerProductionPropertiesPerDomainKeyPerRecipe.GetValueForKey(
                        product.GetTypedId().ToString()) ?? new Dictionary<string, ProductionProperties>();
            }

            // Single throws when MainRecipeId matches no recipe or more than one.
            var mainRecipe = wipRecipes
                .Single(x => x.Id == openRecipeResult.MainRecipeId);

            mainRecipe.FormulaRelatedData.FormulaCache = cache;
            mainRecipe.FormulaRelatedData.RecipeTemplate = RecipeTemplate;

            // An id of 0 means there is no linked product. Any other id must match exactly one
            // product, or Single throws.
            var linkedActiveProduct = openRecipeResult.LinkedActiveProductId == 0
                ? null
                : products.Single(x => x.Id == openRecipeResult.LinkedActiveProductId);


            // SingleOrDefault gives null when no row matches the main recipe and dimension, and
            // throws when more than one row matches.
            var recipeDimension = recipeDimensions
                .SingleOrDefault(x => x.FormulaId == mainRecipe.Id &&
                                      x.DimensionId == openRecipeResult.Dimension?.Id);
            

            MaterialConstraintCollection materialConstraints;
            MainMaterialConstraintCollection mainMaterialConstraints;

            // Dimension constraints are used only when a matching dimension row exists and the
            // dimension has UseDimensionCompositionConstraints set. Otherwise the main recipe's
            // own constraints are used.
            if (recipeDimension != null && openRecipeResult.Dimension.UseDimensionCompositionConstraints)
            {
                materialConstraints = recipeDimension.MaterialConstraints;
                mainMaterialConstraints = recipeDimension.MainMaterialConstraints;
            }

            else
            {
                materialConstraints = mainRecipe.MaterialConstraints;
                mainMaterialConstraints = mainRecipe.MainMaterialConstraints;
            }
            


            // Since && binds tighter than ||, a row is kept when it has an overlay description, or
            // when its enzyme type is neither Unknown nor None. For example, a row with an empty
            // description and EnzymeType None is dropped. LimitsEmpty is true only when both
            // LowerLimit and UpperLimit are null.
            var materialLines =
                materialConstraints
                    .Where(x => !string.IsNullOrEmpty(x.IngredientOverlayDescription) ||
                                x.EnzymeType != EnzymeType.Unknown && x.EnzymeType != EnzymeType.None).Select(x =>
                        new FormulaDataForClientMaterialRow
                        {
                            DomainKey = x.DomainKey,
                            IngredientOverlayDescription = x.IngredientOverlayDescription,
                            EnzymeTypeName = x.EnzymeTypeName,
                            EnzymeModel= x.EnzymeModel,
                            ConstraintTypeName = x.ConstraintTypeName,

                            Minimum = x.Minimum,
                            Maximum = x.Maximum,
                            RootMinimum = x.RootMinimum,
                            RootMaximum = x.RootMaximum,
                            LimitsEmpty = x.LowerLimit == null && x.UpperLimit == null,
                        }).ToList();

            // Every main material constraint is copied without filtering, including its lower and
            // upper limits.
            var mainMaterials = mainMaterialConstraints.Select(x => new FormulaDataForClientMainMaterialRow
            {
                Id = x.Id,
                MaterialTypeName = x.MaterialTypeName,
                IsConcentrate = x.IsConcentrate,
                FormulaId = x.FormulaId,
                FormulaTypeName = x.FormulaTypeName,
                ConstraintTypeName = x.ConstraintTypeName,
                Minimum = x.Minimum,
                Maximum = x.Maximum,
                LowerLimit = x.LowerLimit,
                UpperLimit= x.UpperLimit,
                RootMinimum = x.RootMinimum,
                RootMaximum = x.RootMaximum,
            }).ToList();

            // Bundles the mapped objects with values passed straight through from the result for
            // OpenEntity's hydration step.
            return new RecipeInitializationData
            {
                MainRecipe = mainRecipe,
                Recipes = wipRecipes,
                LinkedActiveProduct = linkedActiveProduct,
                Dimension = openRecipeResult.Dimension,
                RecipeDimensions = recipeDimensions,
                Products = products,
                Prices = openRecipeResult.Prices,
                CustomerOverlayDescriptions = openRecipeResult.CustomerOverlayDescriptions,
                ActiveProductTypedIdByProductMasterId = openRecipeResult.ActiveProductTypedIdByProductMasterId,
                MaterialsData = materialLines,
                MainMaterialsData = mainMaterials,
            };
        }
    }
}
