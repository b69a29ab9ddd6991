/*
 * Loads a recipe's composition from the server and shows it as a hierarchical grid.
 * RefreshDetailPanel first checks the blocked state. It then calls the GetRecipeComposition
 * function for the recipe, customer and dimension. BuildRowMap turns each returned DTO into a row
 * keyed by its hierarchical key, and HasParentWithoutReadPermission drops rows below a recipe or
 * product the user cannot read. The survivors refill the shared Composition collection, which the
 * grid reads through DynamicItems. The grid context is built once by BuildCompositionGridContext
 * and rebuilt by ChangeGridCaptions, so the captions pick up the current display type, unit and
 * decimals.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Business.Calculation;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class RecipeOverviewDetailCompositionViewModel : ViewModelBase
    {
        /// <summary>
        /// Created from ClientContext in the constructor. It supplies the composition display type
        /// and unit system for the captions, and it is passed to the display-factor helper for each
        /// row.
        /// </summary>
        private readonly WorkingDataSet _wds;
        /// <summary>
        /// Starts non-null and is refilled in place by RefreshDetailPanel, so the grid's
        /// DynamicItems lambda always finds a collection.
        /// </summary>
        private NorrorelObservableCollection<RecipeOverviewCompositionRow> _composition = new();
        private NorrorelGridContext<RecipeOverviewCompositionRow> _compositionGridContext;
        private bool _isBlocked;

        public NorrorelObservableCollection<RecipeOverviewCompositionRow> Composition
        {
            get => _composition;
            private set
            {
                if (Equals(_composition, value)) { return; }
                _composition = value;
                OnPropertyChanged(nameof(Composition));
            }
        }

        public NorrorelGridContext<RecipeOverviewCompositionRow> CompositionGridContext
        {
            get => _compositionGridContext;
            set
            {
                if (Equals(_compositionGridContext, value)) { return; }
                _compositionGridContext = value;
                OnPropertyChanged(nameof(CompositionGridContext));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;

        public NorrorelTranslateToken BlockedToken => BestmixToken.UILabel_CompositionNotAvailableBlockedRecipe;

        public bool IsBlocked
        {
            get => _isBlocked;
            private set
            {
                if (_isBlocked == value) { return; }
                _isBlocked = value;
                OnPropertyChanged(nameof(IsBlocked));
            }
        }

        /// <summary>
        /// Read from the user setting stored as JSON each time a grid context is built. A missing
        /// setting gives 4 decimals, and a stored value such as "2" gives 2.
        /// </summary>
        public int CompositionDecimals
        {
            get
            {
                var json = UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
                if (json == null) { return 4; }
                return json.FromJson<int>();
            }
        }

        public RecipeOverviewDetailCompositionViewModel()
        {
            _wds = new WorkingDataSet(ClientContext);
        }

        /// <summary>
        /// Builds the grid context only on the first call, so repeated calls keep the existing
        /// context. Later rebuilds go through ChangeGridCaptions. The lambda reads Composition each
        /// time it is evaluated, not once here.
        /// </summary>
        public void BuildCompositionGridContext()
        {
            if (CompositionGridContext == null)
            {
                CompositionGridContext = CreateGridContext();
                CompositionGridContext.DynamicItems = () => Composition;
            }
        }

        private NorrorelGridContext<RecipeOverviewCompositionRow> CreateGridContext()
        {
            var context = new NorrorelGridContext<RecipeOverviewCompositionRow>();
            var appSettings = new ApplicationSettings(ClientContext);

            context.AddFieldImageLabel(BestmixToken.Field_Code, x => x.Code, x => x.Image);
            context.AddFieldLabel(BestmixToken.Field_Description, x => x.MaterialDescription);
            context.AddFieldLabel(BestmixToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);
            context.AddFieldNumericInt(BestmixToken.Field_Version, x => x.Version);
            // The hidden status column is added only when general or recipe statuses are switched
            // on.
            if (appSettings.UseStatuses || appSettings.UseRecipeStatuses)
            {
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
            }

            // Both branches bind the same Percentage value; only the caption changes between
            // percent and batch display.
            if (_wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name)
            {
                context.AddFieldNumeric(BestmixToken.Field_Percentage, x => x.Percentage, false, CompositionDecimals);
            }
            else
            {
                context.AddFieldNumeric(BestmixToken.Field_Batch, x => x.Percentage, false, CompositionDecimals);
            }

            // The unit description is filled into the ingoing-weight caption. It becomes an empty
            // string when the unit system or its composition unit is missing.
            var compositionUnit = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
            context.AddFieldNumeric(BestmixToken.Field_IngoingWeight_Unit.WithParams(compositionUnit), x => x.IngoingWeight, false, CompositionDecimals);
            
            context.DragDropMode = NorrorelGridDragDropMode.None;
            // Column layout is stored per user under a key in the recipe settings category, so
            // each grid context that is created reuses the same saved setting.
            var userSettingKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Recipe, Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_OverviewDetailCompositionGrid.Name);
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);
            context.IsHierarchical = true;
            // Expand and collapse are executable only once the view model is initialized, and
            // their visibility predicate always returns true.
            context.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_Expand, BestmixImage.ExpandAll, CommandBuilder.Create(ExpandAll, () => IsInitialized), () => true));
            context.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_Collapse, BestmixImage.CollapseAll, CommandBuilder.Create(CollapseAll, () => IsInitialized), () => true));
            return context;
        }

        public async Task RefreshDetailPanel(ListRecipe selectedRecipe, int? dimensionId)
        {
            // The recipe counts as blocked only when it is flagged blocked and the user lacks the
            // ignore-blocked permission. In that case the method returns before any request, and
            // IsBlocked is exposed for binding with BlockedToken.
            IsBlocked = selectedRecipe.BlockedRecipe && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);
            if (IsBlocked) { return; }
            var request = new GetRecipeCompositionArg(selectedRecipe.Id, selectedRecipe.CustomerId, dimensionId);
            // The request is sent as a JSON argument together with a new empty Recipe domain
            // object.
            var response = await ExecuteFunction(ApiFunction.GetRecipeComposition, new Recipe(), new Norrorel.Framework.Core.FunctionArgument().WithJsonObject(request));

            // When the response is null, the current rows stay as they are, but the grid is still
            // expanded below.
            if (response != null)
            {
                var compositionDtos = response.Result.Json.FromJson<List<RecipeOverviewCompositionDto>>();

                // The rows are cleared before BuildRowMap is awaited, so the grid is empty while
                // the rows are being built.
                Composition.Clear();
                var composition = new List<RecipeOverviewCompositionRow>();
                var map = await BuildRowMap(compositionDtos, selectedRecipe);
                foreach (var row in map.Values)
                {
                    // Only the ancestors are checked, not the row itself. For example, take recipe
                    // row K1 without read permission, child K2 whose parent is K1, and grandchild
                    // K3 whose parent is K2. K1 is kept, while K2 and K3 are dropped.
                    if (!HasParentWithoutReadPermission(row.ParentHierarchicalKey, map))
                    {
                        composition.Add(row);
                    }
                }
                // The filtered rows are added in one call after the loop rather than row by row.
                Composition.AddRange(composition);
            }
            // Expansion is queued on the UI thread, so it runs against the newly added rows.
            UiThreadInvoker.Invoke(ExpandAll);
        }

        /// <summary>
        /// Replaces the grid context instead of editing it, so the captions reflect the current
        /// display type, unit and decimal settings. The caller in the parent view model reloads the
        /// data afterwards.
        /// </summary>
        public void ChangeGridCaptions()
        {
            CompositionGridContext = CreateGridContext();
            CompositionGridContext.DynamicItems = () => Composition;
        }

        private void ExpandAll() => CompositionGridContext.ExpandAllNodes();
        private void CollapseAll() => CompositionGridContext.CollapseAllNodes();

        /// <summary>
        /// Converts DTOs into display rows keyed by HierarchicalKey. The unit converter is built
        /// once per call and shared by all rows.
        /// </summary>
        private async Task<Dictionary<string, RecipeOverviewCompositionRow>> BuildRowMap(IEnumerable<RecipeOverviewCompositionDto> recipeResponse, ListRecipe selectedRecipe)
        {
            var appSettings = new ApplicationSettings(ClientContext);
            var converter = await UnitConverterFactory.BuildUnitCompositionConverter(new Bestmix.Business.SharedFunctionExecutors.BestmixSharedBusinessServices(SharedBusinessServices));
            var map = new Dictionary<string, RecipeOverviewCompositionRow>();

            // A null DTO list is treated as empty, which yields an empty map.
            foreach (var dto in recipeResponse ?? new List<RecipeOverviewCompositionDto>())
            {
                var row = new RecipeOverviewCompositionRow
                {
                    MaterialId = dto.MaterialId,
                    MaterialType = dto.MaterialType,
                    IngredientId = dto.IngredientId,
                    SubRecipeId = dto.SubFormulaId,
                    RecipeId = dto.RecipeId,
                    Percentage = Bestmix.Business.Helpers.FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(selectedRecipe, converter, _wds) * dto.Percentage,
                    IngoingWeight = converter.ConvertValueFromBaseToUnitSystem(dto.IngoingWeight),
                    HierarchicalKey = dto.HierarchicalKey,
                    ParentHierarchicalKey = dto.ParentHierarchicalKey,
                    IsHistoricalProduct = dto.IsHistoricalProduct,
                };
                // An ingredient overlay description takes precedence over the material's own
                // description.
                row.MaterialDescription = dto.IngredientOverlayDescription ?? row.Material.DescriptionText;
                // The customer description comes from the recipe, the product or the ingredient,
                // checked in that order.
                row.CustomerDescription = row.IsRecipe ? row.Recipe.CustomerDescription : row.IsProduct ? row.Product.CustomerDescription : row.Ingredient.CustomerDescription;
                // Rows that are neither recipes nor products get a null site description.
                row.SiteDescription = row.IsRecipe ? row.Recipe?.SiteDescription : row.Product?.SiteDescription;
                // Products always show their version, while recipes show it only when recipe
                // versions are enabled. All other rows have no version.
                row.Version = row.IsProduct ? row.Product?.Version : row.IsRecipe && appSettings.UseRecipeVersions ? row.Recipe?.Version : null;
                row.RefreshImage();
                
                // Rows without a key are dropped. With a duplicate key, the later DTO replaces the
                // earlier row.
                if (row.HierarchicalKey != null) { map[row.HierarchicalKey] = row; }
            }
            
            // Queued on the UI thread before RefreshDetailPanel fills the collection;
            // RefreshDetailPanel queues another expansion after filling.
            UiThreadInvoker.Invoke(ExpandAll);
            return map;
        }

        /// <summary>
        /// Walks up the parent chain through the map. It returns true at the first recipe or
        /// product ancestor the user cannot read.
        /// </summary>
        private bool HasParentWithoutReadPermission(string hierarchicalKey, Dictionary<string, RecipeOverviewCompositionRow> rowMap)
        {
            var current = hierarchicalKey;
            while (!string.IsNullOrEmpty(current))
            {
                // An ancestor key that is not in the map ends the walk and counts as unrestricted.
                if (!rowMap.TryGetValue(current, out RecipeOverviewCompositionRow parentRow)) { break; }
                if (parentRow.IsRecipe && !parentRow.Recipe.HasReadPermission) { return true; }
                if (parentRow.IsProduct && !parentRow.Product.HasReadPermission) { return true; }
                current = parentRow.ParentHierarchicalKey;
            }
            return false;
        }
    }
}
