/*
 * Edits a serving, either on its own or opened from a recipe serving view, through a header form
 * whose dilutor fields appear and become required according to the chosen dilutor type. Choosing a
 * portion, dilutor, unit or nutrient reference table sends the property name and selected id to a
 * shared function. The unit filter starts with weight units and adds volume units for ingredient
 * dilutors or liquid recipe dilutors; it is rebuilt after opening, on a dilutor type change and on
 * recipe selection. When opened from a recipe, saving also adds the serving to that recipe and
 * refreshes its rows before closing.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using DomainObjects = Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class ServingEditViewModel : EditViewModelBase<DomainObjects.Serving>
    {
        private RecipeBase? _parentEntity;
        private NorrorelFilter<ListUnit>? _unitFilter;
        private NorrorelFilter<ListPortion>? _portionFilter;

        /// <summary>
        /// Raises a change for IsFromRecipe as well, because that value is derived from
        /// ParentEntity.
        /// </summary>
        protected RecipeBase ParentEntity { get => _parentEntity; set { if (Equals(_parentEntity, value)) return; _parentEntity = value; OnPropertyChanged(nameof(IsFromRecipe)); OnPropertyChanged(nameof(ParentEntity)); } }

        public bool IsFromRecipe => ParentEntity != null;

        /// <summary>
        /// Any non-null dilutor type makes the dilutor, weight and unit fields required, and makes
        /// the weight and unit fields visible.
        /// </summary>
        public bool IsDilutorTypeSet => Entity.DilutorTypeName != null;

        public bool IsRecipeDilutorType => Entity.DilutorTypeName != null && Entity.DilutorTypeName == BestmixDomainType.Recipe.Name;

        public bool IsIngredientDilutorType => Entity.DilutorTypeName != null && Entity.DilutorTypeName == BestmixDomainType.Ingredient.Name;

        public override NorrorelImage Image => BestmixImage.Serving;

        public override NorrorelTranslateToken DisplayToken => Entity is null ? NorrorelTranslateToken.BusyLoading : Entity.DisplayToken;

        public NorrorelFilter<ListUnit> UnitFilter { get => _unitFilter; set { if (Equals(_unitFilter, value)) return; _unitFilter = value; OnPropertyChanged(nameof(UnitFilter)); } }

        public NorrorelFilter<ListPortion> PortionFilter { get => _portionFilter; set { if (Equals(_portionFilter, value)) return; _portionFilter = value; OnPropertyChanged(nameof(PortionFilter)); } }

        protected override string DetailLine => $"<b>{Entity.Code}</b>";

        public int NumberOfDecimals
        {
            get
            {
                var numberOfDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
                // The setting is stored as JSON; when it is absent, four decimals are used.
                return numberOfDecimals is null ? 4 : numberOfDecimals.FromJson<int>();
            }
        }

        public RecipeServingViewModel ParentViewModel { get; }

        public ServingEditViewModel(RecipeServingViewModel parentViewModel)
        {
            // IsFromRecipe is true whenever the parent view model's Entity is non-null at
            // construction.
            ParentViewModel = parentViewModel;
            ParentEntity = ParentViewModel.Entity;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            Validator = new ServingValidator(this);
        }

        public override Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            // From a recipe, all default buttons are replaced by just Save and Close and Close in
            // group 10; otherwise the defaults stay.
            if (IsFromRecipe)
            {
                buttonGroupsCollection.Clear();
                buttonGroupsCollection.AddToSpecificGroup(10, ButtonBuilder.CreateSaveCloseButton(this, () => HasAccessUpdate));
                buttonGroupsCollection.AddToSpecificGroup(10, ButtonBuilder.CreateCloseButton(this, () => HasAccessRead, 50));
            }
            return base.CustomizeGroupedButtonBar(buttonGroupsCollection);
        }

        public override async Task OnAfterEntityOpened()
        {
            // The base step creates the validator that Save (OnBeforeEntitySave) validates with.
            await base.OnAfterEntityOpened();
            // A recipe-opened editor may have no header form yet, so it is built here only when
            // missing.
            if (IsFromRecipe && HeaderFormContext is null)
                HeaderFormContext = await CreateHeaderFormContext();
            // Builds the first unit filter from the loaded entity's dilutor type and dilutor.
            SetUnitFilter();
        }

        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<DomainObjects.Serving> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);

            // Remove the description and extended description fields.
            formContext.FormFields.Remove(formContext.GetField(entity => entity.Description));
            formContext.FormFields.Remove(formContext.GetField(entity => entity.ExtendedDescription));

            var listPortion = await ApiClient.GetListObjects<ListPortion>();
            // The portion is always required; this lookup gets PortionFilter's value at this
            // moment rather than a delegate.
            formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Portion, entity => entity.Portion, listPortion, PortionFilter,
                    additionalOnSelectItemChanged: o => SetServingsBlobForeignKey(o!, nameof(Entity.PortionId))).WithDynamicIsRequired(() => true);

            formContext.AddFieldEnumLookup(BestmixToken.Field_DilutorType, entity => entity.DilutorTypeName, BestmixDilutorType.GetAll(),
                OnDilutorTypeChanged, DisplayWidth.Auto).WithHideClear();

            // Recipe dilutors are limited to CustomerId equal to -1. This field and the ingredient
            // one share the Field_Dilutor token, but at most one is visible, depending on the
            // dilutor type.
            var isGeneralRecipeFilter = new NorrorelFilter<ListRecipe>(field => field.CustomerId, NorrorelFilterOperator.Equal, -1);
            var listRecipe = await ApiClient.GetListObjects<ListRecipe>();
            formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Dilutor, entity => entity.Recipe, listRecipe, isGeneralRecipeFilter,
                additionalOnSelectItemChanged: recipe => OnRecipeSelected(recipe)).WithDynamicIsRequired(() => IsDilutorTypeSet).WithDynamicIsVisible(() => IsRecipeDilutorType);

            var isGeneralIngredientFilter = new NorrorelFilter<ListIngredient>(field => field.CustomerId, NorrorelFilterOperator.Equal, -1);
            var listIngredient = await ApiClient.GetListObjects<ListIngredient>();
            // Unlike the recipe lookup, which goes through OnRecipeSelected, an ingredient choice
            // only writes DilutorId through the shared function and leaves the unit filter
            // unchanged.
            formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Dilutor, entity => entity.Ingredient, listIngredient, isGeneralIngredientFilter,
                additionalOnSelectItemChanged: _ => SetServingsBlobForeignKey(_!, nameof(Entity.DilutorId))).WithDynamicIsRequired(() => IsDilutorTypeSet).WithDynamicIsVisible(() => IsIngredientDilutorType);

            formContext.AddFieldNumeric(BestmixToken.Field_WeightDilutor, entity => entity.WeightDilutor, DisplayWidth.Auto).WithDynamicIsRequired(() => IsDilutorTypeSet)
                .WithDynamicIsVisible(() => IsDilutorTypeSet).WithNumberOfDecimals(NumberOfDecimals);

            var allUnits = await ApiClient.GetListObjects<ListUnit>();
            // Items and filter are passed as delegates, so each call reads the current UnitFilter,
            // including one rebuilt by SetUnitFilter.
            formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_UnitDilutor, entity => entity.Unit, () => allUnits, () => UnitFilter,
                additionalOnSelectItemChanged: async o => await SetServingsBlobForeignKey(o!, nameof(Entity.UnitId))).WithDynamicIsRequired(() => IsDilutorTypeSet)
                .WithDynamicIsVisible(() => IsDilutorTypeSet);

            var nutrientReference = await ApiClient.GetListObjects<ListNutrientReferenceTable>();

            GridContextBuilder.CreateLookupEditContext(() => nutrientReference);
            // No filter is given, so every nutrient reference table loaded above is offered.
            formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_NutrientReferenceTable, entity => entity.NutrientReferenceTable, nutrientReference,
                null, additionalOnSelectItemChanged: _ => SetServingsBlobForeignKey(_!, nameof(Entity.NutrientReferenceTableId)));

            formContext.AddFieldNumericInt(BestmixToken.Field_ServingsDay, entity => entity.ServingsPerDay);
        }

        private async Task OnRecipeSelected(ListRecipe? recipe)
        {
            // DilutorId is set on the entity before SetUnitFilter runs, so the filter sees the new
            // recipe; a cleared selection gives null here and a null id below.
            Entity.DilutorId = recipe?.Id;
            await SetServingsBlobForeignKey(recipe!, nameof(Entity.DilutorId));
            SetUnitFilter();

            // Clear the unit if the recipe is not a liquid and the current unit is a volume unit.
            if (recipe is not null && !recipe.LiquidRecipe && Entity.UnitId is not null && Entity.Unit.UnitType.Name == BestmixUnitType.VolumeUnit.Name)
                await SetServingsBlobForeignKey(null, nameof(Entity.UnitId));
        }

        private async Task SetServingsBlobForeignKey(ListObject? listObject, string propertyName)
        {
            // A null list object sends a null id, which clears the named foreign key.
            await ExecuteSharedFunction(SharedFunction.SetServingsBlobForeignKey, Entity, new FunctionArgument().WithString(propertyName).WithInt(listObject?.Id));
        }

        private Task OnDilutorTypeChanged(string dilutorType)
        {
            // Switching type drops DilutorId, since an id chosen for the other type no longer
            // applies.
            Entity.DilutorTypeName = dilutorType;
            Entity.DilutorId = null;
            NotifyOfPropertyChange(nameof(IsRecipeDilutorType));
            NotifyOfPropertyChange(nameof(IsIngredientDilutorType));
            NotifyOfPropertyChange(nameof(IsDilutorTypeSet));
            // An empty or null type also clears the weight and unit, whose fields are then hidden.
            if (string.IsNullOrEmpty(dilutorType))
            {
                Entity.WeightDilutor = null;
                Entity.UnitId = null;
            }
            SetUnitFilter();
            return Task.FromResult(dilutorType);
        }

        public override async Task SaveAndClose()
        {
            // The closing scope stays open until this method returns, covering both the recipe
            // path and the base path.
            using var closingScope = ClosingTracker.BeginClosing();
            // The recipe path runs only when opened from a recipe and Save reports success; in
            // every other case the base SaveAndClose runs.
            if (IsFromRecipe && await Save())
            {
                // Runs only after a successful Save and passes this serving's Id as a one-element
                // list to the parent recipe.
                await ExecuteSharedFunction(SharedFunction.AddServings, ParentEntity!, new FunctionArgument().WithIntList([Entity.Id]));
                ParentViewModel.RefreshServingsRows();
                // Closes the wrapping parent when there is one, otherwise this view model itself.
                if (WrapperParent is not null)
                    await WrapperParent.TryCloseAsync(true);
                else
                    await TryCloseAsync(true);
                return;
            }
            await base.SaveAndClose();
        }

        private void SetUnitFilter()
        {
            var unitFilter = new NorrorelFilter<ListUnit>(field => field.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixUnitType.WeightUnit.Name);
            // Example: type Recipe, DilutorId set, liquid recipe gives weight OR volume units; the
            // same recipe not liquid, or no type set, gives weight units only; type Ingredient
            // always adds volume.
            if (Entity.DilutorTypeName == BestmixDomainType.Ingredient.Name || (Entity.DilutorTypeName == BestmixDomainType.Recipe.Name && Entity.DilutorId.HasValue && Entity.Recipe!.LiquidRecipe))
                unitFilter.AddFilterField(NorrorelBooleanOperator.Or, field => field.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixUnitType.VolumeUnit.Name);
            // The setter raises UnitFilter's change only when the new filter is not Equal to the
            // current one.
            UnitFilter = unitFilter;
        }
    }
}
