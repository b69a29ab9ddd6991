/*
 * Lets the user pick an existing ingredient as the target of an ingredient copy. For a selective
 * copy, it also lets the user choose in a tree view which parts of the source are copied.
 * Initialization builds the selectable-item hierarchy, applies saved user settings, stores it on
 * the copy context and creates the tree view; closing the page saves the selections back. For
 * selective copies, EvaluatePage requires at least one selected item, and CreateAndSetTargetEntity
 * calls a server function that returns both the copy argument and the target entity. Non-selective
 * copies use the base behaviour. Four info-message flags feed one combined panel-visibility flag.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common
{
    [UseViewFrom(typeof(SelectEntityToCopyToViewModel<Ingredient, ListIngredient>))]
    public class SelectIngredientToCopyToViewModel : SelectEntityToCopyToViewModel<Ingredient, ListIngredient>, IHasInfoMessage
    {
        /// <summary>
        /// Created in the constructor with this page as its argument. It builds the selection
        /// hierarchy and tree view context, and applies and saves user settings.
        /// </summary>
        private readonly SelectiveIngredientViewModelHelper _selectiveHelper;

        /// <summary>
        /// Holds the same context passed to the base constructor, typed as an ingredient copy
        /// context so the selective-copy flag and item selections can be reached.
        /// </summary>
        private IngredientCopyContext<Ingredient> _copyContext;
        public IngredientCopyContext<Ingredient> CopyContext
        {
            get => _copyContext;
            set
            {
                if (Equals(_copyContext, value))
                {
                    return;
                }
                _copyContext = value;
                NotifyOfPropertyChange(() => CopyContext);
            }
        }

        /// <summary>
        /// Each of the four info-message setters also notifies MessagePanelIsVisible, because that
        /// property is computed from them and raises nothing itself.
        /// </summary>
        private bool _infoMessageCompositionConstraintsIsVisible;
        public bool InfoMessageCompositionConstraintsIsVisible
        {
            get => _infoMessageCompositionConstraintsIsVisible;
            set
            {
                if (_infoMessageCompositionConstraintsIsVisible == value)
                {
                    return;
                }
                _infoMessageCompositionConstraintsIsVisible = value;
                NotifyOfPropertyChange(() => MessagePanelIsVisible);
                NotifyOfPropertyChange(() => InfoMessageCompositionConstraintsIsVisible);
            }
        }

        private bool _infoMessageNutrientConstraintsIsVisible;
        public bool InfoMessageNutrientConstraintsIsVisible
        {
            get => _infoMessageNutrientConstraintsIsVisible;
            set
            {
                if (_infoMessageNutrientConstraintsIsVisible == value)
                {
                    return;
                }
                _infoMessageNutrientConstraintsIsVisible = value;
                NotifyOfPropertyChange(() => MessagePanelIsVisible);
                NotifyOfPropertyChange(() => InfoMessageNutrientConstraintsIsVisible);
            }
        }

        private bool _infoMessageDeclarationSettingsIsVisible;
        public bool InfoMessageDeclarationSettingsIsVisible
        {
            get => _infoMessageDeclarationSettingsIsVisible;
            set
            {
                if (_infoMessageDeclarationSettingsIsVisible == value)
                {
                    return;
                }
                _infoMessageDeclarationSettingsIsVisible = value;
                NotifyOfPropertyChange(() => MessagePanelIsVisible);
                NotifyOfPropertyChange(() => InfoMessageDeclarationSettingsIsVisible);
            }
        }

        private bool _infoMessageListOfIngredientSettingsIsVisible;
        public bool InfoMessageListOfIngredientSettingsIsVisible
        {
            get => _infoMessageListOfIngredientSettingsIsVisible;
            set
            {
                if (_infoMessageListOfIngredientSettingsIsVisible == value)
                {
                    return;
                }
                _infoMessageListOfIngredientSettingsIsVisible = value;
                NotifyOfPropertyChange(() => MessagePanelIsVisible);
                NotifyOfPropertyChange(() => InfoMessageListOfIngredientSettingsIsVisible);
            }
        }

        /// <summary>
        /// True when any one flag is set. For example, with only the nutrient-constraints flag
        /// true, the panel is still visible.
        /// </summary>
        public bool MessagePanelIsVisible => InfoMessageCompositionConstraintsIsVisible || InfoMessageNutrientConstraintsIsVisible || InfoMessageDeclarationSettingsIsVisible || InfoMessageListOfIngredientSettingsIsVisible;

        public SelectIngredientToCopyToViewModel(IngredientCopyContext<Ingredient> copyContext, Norrorel.Framework.Frontend.Interfaces.Other.ITabManager tabManager, NorrorelFilter<ListIngredient> entityFilter = null) : base(copyContext, tabManager, entityFilter)
        {
            CopyContext = copyContext;
            _selectiveHelper = new SelectiveIngredientViewModelHelper(this);
        }
        public override async Task<INorrorelFormContext> CreateFormContext()
        {
            // The form is typed on the base selection view model so the lookup can bind to
            // SelectedEntity.
            NorrorelFormContext<SelectEntityToCopyToViewModel<Ingredient, ListIngredient>> formContext = new NorrorelFormContext<SelectEntityToCopyToViewModel<Ingredient, ListIngredient>>();

            // Only ingredients the user has update permission for are offered as copy targets.
            var availableEntities = (await GetFilteredEntities()).Where(x => x.HasUpdatePermission);

            // Required lookup for the target ingredient, 600 wide. It is labelled with the
            // translated domain type name and calls OnEntitySelected when the user makes a choice.
            formContext.AddFieldForeignKeyLookup(
                null,
                this,
                BestmixToken.UiLabel_EntityToCopyTo.WithParams(DomainType.TranslateToken.TokenTranslatedValue),
                x => x.SelectedEntity,
                availableEntities,
                EntityFilter,
                null,
                OnEntitySelected,
                false,
                false,
                null,
                false,
                false,
                null,
                false
            ).WithIsRequired(true)
            .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W600);

            // The form is bound to this view model rather than to an entity, because
            // SelectedEntity lives here.
            formContext.DynamicEntity = () => this;

            return formContext;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            if (CopyContext.IsSelectiveCopy)
            {
                IsTreeViewVisible = true;
                var selectableItems = _selectiveHelper.CreateHierarchy(CopyContext.IsCustomerSpecific);
                // User settings are applied before the items are stored on the context and before
                // the tree view context is built from it, so both see the adjusted selections.
                _selectiveHelper.ApplyUserSettings(selectableItems);
                CopyContext.IngredientSelectionItems = selectableItems;
                GridContext = _selectiveHelper.CreateTreeViewContext(CopyContext);
            }
        }

        public override async Task OnDeactivated(bool close)
        {
            await base.OnDeactivated(close);

            // Selections are saved only when the page closes and only for selective copies; a
            // deactivation without close stores nothing.
            if (close && CopyContext.IsSelectiveCopy)
            {
                _selectiveHelper.SetUserSettings(CopyContext.IngredientSelectionItems);
            }
        }


        public override async Task<bool> EvaluatePage()
        {
            // If the base check fails, evaluation stops before Errors is touched.
            if (!await base.EvaluatePage())
            {
                return false;
            }

            // The selection items are only filled in OnInitialized, so an uninitialized page
            // counts as valid without looking at them.
            if (!IsInitialized)
            {
                return true;
            }

            // Errors are cleared on every run so messages from an earlier evaluation do not keep
            // the page invalid.
            Errors.Clear();

            if (CopyContext.IsSelectiveCopy)
            {
                // An item counts only when IsSelected is exactly true. With three items and none
                // true, the error is added and the page fails.
                if (CopyContext.IngredientSelectionItems.All(x => x.IsSelected != true))
                {
                    Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
                    return false;
                }
            }

            // Reached when there is no selective-copy error; the page is valid only if Errors is
            // still empty.
            return !Errors.Any();
        }


        public override async Task CreateAndSetTargetEntity()
        {
            if (CopyContext.IsSelectiveCopy)
            {
                var selectedItems = CopyContext.IngredientSelectionItems;
                // The server function gets the source id, the chosen target's id and the selection
                // items, with a new Ingredient passed as its entity. Its JSON result is parsed
                // into both the copy argument and the resulting target entity.
                var res = (await ExecuteFunction(Domain.ApiFunctions.ApiFunction.IngredientCopySelectiveToExisting, new Ingredient(), new IngredientSelectiveCopyArg(CopyContext.SourceEntity.Id, SelectedEntity.Id, selectedItems))).Result.Json.FromJson<IngredientSelectiveCopyResult>();
                CopyContext.CopyArgument = res.CopyIngredientArgument;
                CopyContext.TargetEntity = res.TargetEntity;
                // Pending wizard changes are triggered only after both the copy argument and the
                // target entity are stored on the context.
                await Wizard.TriggerPendingChanges();
            }
            else
            {
                // Non-selective copies keep the base target-creation behaviour unchanged.
                await base.CreateAndSetTargetEntity();
            }
        }
    }
}
