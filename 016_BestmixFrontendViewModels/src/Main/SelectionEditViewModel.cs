/*
 * Runs the edit screen for a Selection entity: a header form with a read-only type field and a
 * Public checkbox, and a grid of the entities the selection holds. After the entity is opened, the
 * plus-button flyout and the grid context are built, a validator is installed, and the editability
 * of the Public flag is worked out; after a save that flag is worked out again. Adding members,
 * removing members and toggling Public all go through API function calls on the entity rather than
 * local edits to the collection. The starting tab depends on whether the entity is new and on a
 * function permission.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main
{
    public class SelectionEditViewModel : EditViewModelBase<Selection>, IHasTabIndexValidation
    {
        /// <summary>
        /// These indexes must match the order of the tabs in the view, since OnInitialized and
        /// GetFieldsOnTab rely on them.
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexSelections = 1;

        private int _selectedTabIndex;
        private bool _isPublicReadonly;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value)
                    return;

                _selectedTabIndex = value;

                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public bool IsSelectionTabVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.Selection_TabSelections);
        public bool CanCreatePublicSelection => Permissions.HasFunctionPermission(BestmixFunctionPermission.SelectionFunction_CreatePublicItem);

        public bool IsPublicReadonly
        {
            get => _isPublicReadonly;
            private set
            {
                if (_isPublicReadonly == value)
                    return;

                _isPublicReadonly = value;

                OnPropertyChanged(nameof(IsPublicReadonly));
            }
        }

        /// <summary>
        /// Creating is allowed only if the base allows it and either the entity is private or the
        /// user may create public selections; a public entity without that permission gives false.
        /// </summary>
        public override bool HasAccessCreate => base.HasAccessCreate && (Entity?.IsPrivate == true || CanCreatePublicSelection);

        public override HashSet<string> ValidationFieldNamesToExclude => [nameof(Selection.User), nameof(Selection.UserId)];

        /// <summary>
        /// False for a null Entity or an empty domain type name, so the grid stays hidden until the
        /// selection has a member type.
        /// </summary>
        public bool SelectionsVisible => Entity?.DomainTypeName.IsNotNullOrEmpty() == true;

        private NorrorelMenuItemCollection _lookupButtons;

        public NorrorelMenuItemCollection LookupButtons
        {
            get => _lookupButtons;
            set
            {
                if (Equals(_lookupButtons, value))
                    return;

                _lookupButtons = value;

                OnPropertyChanged(nameof(LookupButtons));
            }
        }

        private INorrorelGridContext _selectionContext;

        public INorrorelGridContext SelectionsContext
        {
            get => _selectionContext;
            private set
            {
                if (Equals(_selectionContext, value))
                    return;

                _selectionContext = value;

                OnPropertyChanged(nameof(SelectionsContext));
            }
        }


        /// <summary>
        /// Yields null if the entity, its collection or its domain type is null.
        /// </summary>
        public NorrorelTranslateToken SelectionHeader => Entity?.Selections?.DomainType?.TranslateTokenPlural;

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Existing selections open on the Selections tab when the user may see it; new
            // selections, or users without that permission, start on General.
            SelectedTabIndex = !IsNewlyCreatedEntity && IsSelectionTabVisible ? TabIndexSelections : TabIndexGeneral;
        }

        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            // Runs after the base has opened the entity, because the button and the grid read the
            // entity's domain type and collection.
            BuildSelectionContext();

            Validator = new SelectionValidator(this);

            // The flag is locked once the selection is public, so it cannot be set back to private
            // here, and it is also locked for users without permission to create public
            // selections.
            IsPublicReadonly = Entity?.IsPublic == true || !CanCreatePublicSelection;
        }

        public override async Task OnAfterEntitySaved()
        {
            await base.OnAfterEntitySaved();

            // Worked out again after saving, because the save may have changed IsPublic.
            IsPublicReadonly = Entity?.IsPublic == true || !CanCreatePublicSelection;
        }

        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Selection> formContext)
        {
            formContext.AddFieldText(NorrorelTranslateToken.Field_Type, s => s.DomainSubType.DisplayValue, DisplayWidth.Medium).WithIsReadOnly().WithIsOneWayBinding();
            // With one-way binding the checkbox never writes IsPublic itself; IsPublicChanged
            // sends the change to the API, and IsPublicReadonly is read each time to decide
            // whether the box is editable.
            formContext.AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.IsPublic, IsPublicChanged).WithIsOneWayBinding().WithDynamicIsReadOnly(() => IsPublicReadonly);

            // Nothing here is awaited, so this only completes the async signature.
            await Task.FromResult(true);
        }

        private Task IsPublicChanged(bool isPublic)
        {
            // The API function sets privacy, so the value is inverted: checking Public sends
            // false.
            return ExecuteFunction(ApiFunction.SetPrivate, Entity, new FunctionArgument().WithBool(!isPublic));
        }

        private void BuildSelectionContext()
        {
            LookupButtons =
            [
                CreatePlusButton()
            ];

            SelectionsContext = CreateGridContext();
        }

        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            var domainType = Entity?.DomainType;

            // The label inserts the domain type's translated name in UI-language casing; a null
            // domain type passes null as the parameter.
            var buttonText = BestmixToken.UILabel_Add.WithParams(domainType?.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

            ISelectModelsFromSearchableFlyoutViewModel selectFlyout;

            // Recipes and rations get their lists through GetList, so they appear sorted; any
            // other type builds its flyout from the domain type alone.
            if (Entity?.DomainTypeName == BestmixDomainType.Recipe.Name)
            {
                selectFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder
                    .Create<ListRecipe>(async () => await GetList<ListRecipe>());
            }
            else if (Entity?.DomainTypeName == BestmixDomainType.Ration.Name)
            {
                selectFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder
                    .Create<ListRation>(async () => await GetList<ListRation>());
            }
            else
            {
                selectFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create(domainType);
            }

            // Ingredients also get site filters and react to async notifications.
            if (Entity?.DomainTypeName == BestmixDomainType.Ingredient.Name)
            {
                selectFlyout.ActOnAsyncNotification = true;
                selectFlyout.Filter = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
            }

            // The chosen entities' ids go as an int list to AddIdsToSelections on the current
            // entity.
            selectFlyout.EntitiesSelected += async (sender, args) => await ExecuteFunction(ApiFunction.AddIdsToSelections, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));

            var button = NorrorelPlusButtonBuilder.Create(buttonText, [selectFlyout]);

            return button;
        }

        /// <summary>
        /// Sorts entries with a CustomerId other than -1 first, since descending order on a bool
        /// puts true before false, then sorts by customer description, site description and code.
        /// </summary>
        private async Task<List<TList>> GetList<TList>() where TList : class, IListFormula =>
            (await ApiClient.GetListObjects<TList>())
            .OrderByDescending(x => x.CustomerId != -1)
            .ThenBy(x => x.Customer.DescriptionOrNoDescription)
            .ThenBy(x => x.Site.DescriptionOrNoDescription)
            .ThenBy(x => x.Code)
            .ToList();

        private INorrorelGridContext CreateGridContext()
        {
            var collection = Entity?.Selections;

            // Without a domain type there is no list object type for the columns, so an empty
            // generic grid context is returned.
            if (collection?.DomainType == null)
            {
                return new NorrorelGridContext<IListObject>();
            }

            // The delegate reads Entity.Selections again on each call, so the grid follows the
            // entity's current list objects rather than a snapshot.
            var ctx = CommonGridContexts.CreateGridContextForEntityIdBlobCollection(
                () => Entity.Selections.ListObjects,
                collection?.DomainType?.ListObjectType);

            var genericTokenValue = collection.DomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization();
            var removeButtonText = BestmixToken.Button_RemoveEntities.WithParams(genericTokenValue);
            // Removes the selected grid rows through the API, and is also bound to the Delete key.
            var removeButtonCommand = CommandBuilder.CreateAsync((_) => EntityIdBlobCollectionHelper.RemoveFromCollection(
                    this,
                    collection.DomainType,
                    ApiFunction.RemoveIdsFromSelections,
                    ctx.SelectedItems),
                key: System.Windows.Input.Key.Delete,
                modifier: System.Windows.Input.ModifierKeys.None);

            // The remove item is enabled only while HasAccessUpdate is true.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(removeButtonText, NorrorelImage.Delete, removeButtonCommand, () => HasAccessUpdate));
            ctx.HideEntitiesBlockedBySecurity = true;

            // The empty-state messages depend on update permission for the member domain type, not
            // for the selection itself.
            var userHasWritePermissions = Permissions.HasPermissionForGivenDomainType(collection?.DomainType, EntityPermission.Update);
            ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(userHasWritePermissions));

            return ctx;
        }

        /// <summary>
        /// Gets the field names of the form contexts of the given tab.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            // Only the General tab reports its header form fields; any other index returns an
            // empty list, so no fields are mapped to the Selections tab.
            return tabIndex switch
            {
                TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext),
                _ => [],
            };
        }

        /// <summary>
        /// Holds one error flag per tab index, with a fixed length of ten.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10]; 
    }
}
