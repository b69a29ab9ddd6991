/*
 * Drives the wizard page where the user picks the recipe to update. On initialization it builds a
 * form with one required lookup, which lists recipes through a filter and writes the chosen id
 * into the settings object shared by the wizard. EvaluatePage rejects a missing id, or a recipe
 * whose lock could not be taken when entity locking applies. OnLeave then loads the full recipe
 * into the shared settings. CreateFormContext must run before SelectRecipeFromList, because the
 * dialog reuses the filter it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Domain.ListObjects.Formulas;

using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ManageSubRecipes
{
    public class FormulaManageSubRecipesSelectRecipeViewModel : WizardPageViewModelBase
    {
        private readonly FormulaEditController _controller;
        private FormulaManageSubRecipesSettings _sharedStateValue;
        private INorrorelFormContext _formContext;
        private NorrorelFilter<ListRecipe> _recipeFilter;

        /// <summary>
        /// Settings shared with the other wizard pages; the setter raises a change only when a
        /// different object is assigned.
        /// </summary>
        public FormulaManageSubRecipesSettings _sharedState
        {
            get => _sharedStateValue;
            set
            {
                if (Equals(_sharedStateValue, value)) return;
                _sharedStateValue = value;
                OnPropertyChanged();
            }
        }

        public override NorrorelTranslateToken DisplayToken
        {
            get => BestmixDomainType.Recipe.TranslateToken;
        }

        /// <summary>
        /// A null settings object throws at once, because the filter, the form binding and every
        /// later step read from it; the controller is stored unchecked.
        /// </summary>
        public FormulaManageSubRecipesSelectRecipeViewModel(FormulaEditController controller, FormulaManageSubRecipesSettings sharedState)
        {
            _controller = controller;
            _sharedState = sharedState ?? throw new ArgumentNullException();

            Header = BestmixToken.UILabel_SelectRecipe;
        }

        public INorrorelFormContext FormContext
        {
            get => _formContext;
            private set
            {
                if (Equals(_formContext, value)) return;
                _formContext = value;
                OnPropertyChanged();
            }
        }


        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The form is built only after base initialization has finished, so FormContext stays
            // null until then; assigning it raises the property change.
            FormContext = await CreateFormContext();
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var ctx = new NorrorelFormContext<FormulaManageSubRecipesSettings>();

            // Every clause is joined with And, so a recipe is listed only if it passes all of
            // them: update permission, not the parent formula, not blocked (unless the permission
            // below allows it), not an included sub formula, and the customer condition.
            _recipeFilter = new NorrorelFilter<ListRecipe>();
            _recipeFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasUpdatePermission, NorrorelFilterOperator.Equal, true);
            // We cannot change to a recipe we're already using
            _recipeFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEqual, _sharedState.ParentFormula.Id);

            if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                _recipeFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.BlockedRecipe, NorrorelFilterOperator.Equal, false);
            }

            // One NotEqual clause is added per included sub formula; with three included sub
            // formulas, three clauses exclude their three ids.
            _sharedState.ParentFormula.IncludedSubFormulas.ForEach(x =>
            {
                _recipeFilter.AddFilterField(NorrorelBooleanOperator.And, y => y.Id, NorrorelFilterOperator.NotEqual, x.Id);
            });

            var customerNotSpecific = _controller.MainFormula.CustomerId;

            // A null cccId counts as 0, which differs from -1, so it also selects this branch. For
            // cccIds {-1, null} the lookup keeps only recipes whose CustomerId equals the main
            // formula's customer.
            if (_sharedState.SelectedMaterials.Any(x => x.cccId.GetValueOrDefault() != -1))
            {
                _recipeFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.CustomerId, NorrorelFilterOperator.Equal, customerNotSpecific);
            }
            else
            {
                // Open and Close bracket these two clauses, giving And (CustomerId = -1 Or
                // CustomerId = main formula's customer), so the Or applies only between them.
                _recipeFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.CustomerId,
                    NorrorelFilterOperator.Equal, -1, NorrorelFilterFieldParenthesisMode.Open);

                _recipeFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.CustomerId,
                    NorrorelFilterOperator.Equal, customerNotSpecific, NorrorelFilterFieldParenthesisMode.Close);
                
            }

            // The same filter object drives both the lookup grid and the list dialog opened by its
            // select-from-list command.
            var recipeGridContext = await CommonGridContexts.CreateGridContextForLookupEdit<ListRecipe>(null, _recipeFilter);
            recipeGridContext.SelectFromListCommand = CommandBuilder.CreateAsync(SelectRecipeFromList);

            ctx.AddFieldLookupedit(BestmixToken.UILabel_RecipeToUpdate, x => x.RecipeToUpdate, recipeGridContext, DisplayWidth.WDT_600, RecipeChanged)
                .WithIsRequired();

            // Binds the form to the shared settings, so the lookup reads RecipeToUpdate from the
            // object the other pages see.
            ctx.DynamicEntity = () => _sharedState;

            return ctx;
        }

        /// <summary>
        /// Called when the lookup value changes. A chosen recipe clears both the page errors and
        /// the field errors left by EvaluatePage, while a cleared lookup keeps them and sets the id
        /// to null.
        /// </summary>
        private Task RecipeChanged(ListRecipe recipe)
        {
            if (recipe != null)
            {
                Errors.Clear();
                _sharedState.FieldErrors.Clear();
            }
            _sharedState.RecipeToUpdateId = recipe?.Id;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens a single-choice list with the page's filter; a null result sets RecipeToUpdateId
        /// to null.
        /// </summary>
        private async Task SelectRecipeFromList()
        {
            var result = await CommonDialogs.SelectFromListSingle(this, _recipeFilter);
            _sharedState.RecipeToUpdateId = result?.Id;
        }

        /// <summary>
        /// Page errors are rebuilt on each call, and the result is true only when none were added.
        /// </summary>
        public override async Task<bool> EvaluatePage()
        {
            Errors.Clear();
            // Both null and 0 count as no recipe. The field error on RecipeToUpdate is added only
            // while this page is active, but the page error is added either way.
            if (_sharedState.RecipeToUpdateId.GetValueOrDefault() == 0)
            {
                if (IsActive)
                {
                    _sharedState.FieldErrors.AddError(_sharedState, nameof(FormulaManageSubRecipesSettings.RecipeToUpdate), NorrorelTranslateToken.RequiredValue);
                }
                Errors.Add(BestmixToken.UILabel_RecipeIsRequired);
            }
            else if (EntityLockHelper.ShouldLockEntities(_controller.MainFormula, Permissions, _controller.IsViewMode))
            {
                // Locks are requested only for a selected recipe, and only when EntityLockHelper
                // says the main formula needs them. The list holds just this one recipe id and is
                // passed to HydrateRecipeDimensionsToLockForBatch before the lock request.
                var typedIdsToCheckForLocks = new List<NorrorelTypedId>
                {
                    NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, _sharedState.RecipeToUpdateId)
                };
                await new EntityLockHelper().HydrateRecipeDimensionsToLockForBatch(typedIdsToCheckForLocks);

                var lockResult = await _controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(EntityLockActionType.ManagingSubRecipe(_controller.MainFormula), typedIdsToCheckForLocks, this);
                // Only CancelCurrentAction fails the page; any other lock result lets it pass.
                if (lockResult == Common.MultiUserDataControl.LockResult.CancelCurrentAction)
                {
                    Errors.Add(BestmixToken.UILabel_RecipeIsLocked);
                }
            }
            return !Errors.Any();
        }

        public override async Task<bool> OnLeave(WizardPageDirection direction)
        {
            await base.OnLeave(direction);
            // Runs whenever the page is left, in either direction. It loads the full recipe by id,
            // or sets SubRecipe to null when no id is set, and returns true, so leaving is not
            // blocked here.
            _sharedState.SubRecipe = _sharedState.RecipeToUpdateId.HasValue
            ? await ApiClient.Get<Recipe>(_sharedState.RecipeToUpdateId.Value)
            : null;
            return true;
        }
    }
}
