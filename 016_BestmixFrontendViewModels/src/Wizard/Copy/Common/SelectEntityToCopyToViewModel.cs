/*
 * Drives a copy-wizard page where the user picks an existing entity of list type TList to receive
 * a copy of CopyContext.SourceEntity. The constructor builds a lookup filter. OnInitialized then
 * builds a form with one required lookup field, whose items come from one of three loaders chosen
 * by CopyContext.CustomCopyType. Picking an item blocks navigation until the wizard has taken the
 * pending changes. EvaluatePage refuses to continue when nothing is chosen, the chosen entity is
 * open in an edit tab, or the target formula has lock conflicts. OnLeave asks the server to copy
 * into the chosen entity, stores the result as CopyContext.TargetEntity and loads its working
 * copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;

using Bestmix.Domain;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common
{
    /// <summary>
    /// View model for selecting the entity to copy to.
    /// </summary>
    /// <typeparam name="TDomain">Domain type.</typeparam>
    /// <typeparam name="TList">List type.</typeparam>
    public class SelectEntityToCopyToViewModel<TDomain, TList> : WizardPageViewModelBase, IHasFieldErrors
                                                                where TDomain : class, IDomainObject
                                                                where TList : class, IListObject
    {
        #region fields

        /// <summary>
        /// Set once OnInitialized has built the form context; until then
        /// AddErrorIfTargetEntityIsNotChosen reports nothing.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Cleared by OnEntitySelected while it awaits the wizard, so EvaluatePage returns false
        /// during that time.
        /// </summary>
        private bool _canContinue = true;

        /// <summary>
        /// Domain type of the entities to copy to.
        /// </summary>
        public readonly NorrorelDomainType DomainType;

        /// <summary>
        /// Shared across every EvaluatePage call to check lock conflicts on the target formula.
        /// </summary>
        private readonly EntityLockHelper _entityLockHelper;

        /// <summary>
        /// Application settings.
        /// </summary>
        private ApplicationSettings _applicationSettings;

        /// <summary>
        /// Form context for the select entity step.
        /// </summary>
        private INorrorelFormContext _formContext;

        /// <summary>
        /// Grid context for entities to copy to.
        /// </summary>
        private INorrorelGridContext _gridContext;

        /// <summary>
        /// Whether the tree view is visible.
        /// </summary>
        private bool _isTreeViewVisible;

        /// <summary>
        /// Selected entity to copy to.
        /// </summary>
        private TList _selectedEntity;

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the application settings.
        /// </summary>
        protected ApplicationSettings ApplicationSettings
        {
            get { return _applicationSettings; }
            set
            {
                if (Equals(_applicationSettings, value))
                {
                    return;
                }
                _applicationSettings = value;
                OnPropertyChanged(nameof(ApplicationSettings));
            }
        }

        /// <summary>
        /// Field errors for the dynamic entity (e.g. required SelectedEntity).
        /// </summary>
        public NorrorelFieldErrors FieldErrors { get; } = new NorrorelFieldErrors();

        /// <summary>
        /// Gets the entity filter.
        /// </summary>
        protected NorrorelFilter<TList> EntityFilter { get; }

        /// <summary>
        /// Gets the form context for this step.
        /// </summary>
        public INorrorelFormContext FormContext
        {
            get { return _formContext; }
            private set
            {
                if (Equals(_formContext, value))
                {
                    return;
                }
                _formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }

        /// <summary>
        /// Gets or sets the grid context.
        /// </summary>
        public INorrorelGridContext GridContext
        {
            get { return _gridContext; }
            set
            {
                if (Equals(_gridContext, value))
                {
                    return;
                }
                _gridContext = value;
                OnPropertyChanged(nameof(GridContext));
            }
        }

        /// <summary>
        /// Gets or sets whether the tree view is visible.
        /// </summary>
        public bool IsTreeViewVisible
        {
            get { return _isTreeViewVisible; }
            set
            {
                if (_isTreeViewVisible == value)
                {
                    return;
                }
                _isTreeViewVisible = value;
                OnPropertyChanged(nameof(IsTreeViewVisible));
            }
        }

        /// <summary>
        /// Gets or sets the selected entity to copy to.
        /// </summary>
        public TList SelectedEntity
        {
            get { return _selectedEntity; }
            set
            {
                // Returning early on an equal value keeps PropertyChanged from firing when nothing
                // changed; the other setters follow the same pattern.
                if (Equals(_selectedEntity, value))
                {
                    return;
                }
                _selectedEntity = value;
                OnPropertyChanged(nameof(SelectedEntity));
            }
        }

        /// <summary>
        /// Gets the copy context.
        /// </summary>
        public CopyContext<TDomain> CopyContext { get; }

        /// <summary>
        /// Gets the display token for this step.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken
        {
            get { return BestmixToken.UiLabel_SelectSelection; }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectEntityToCopyToViewModel{TDomain,TList}"/> class.
        /// </summary>
        public SelectEntityToCopyToViewModel(CopyContext<TDomain> copyContext, ITabManager tabManager, NorrorelFilter<TList> entityFilter = null)
        {
            // Taken from TList, not TDomain, so the header, labels, width choice and reflection
            // calls below all follow the list type.
            DomainType = NorrorelDomainType.GetByType<TList>();
            TabManager = tabManager;
            // Uses the parameter rather than the CopyContext property, because CopyContext is only
            // assigned at the end of the constructor.
            EntityFilter = CreateEntityFilter(copyContext.SourceEntity.Id, entityFilter);
            Header = BestmixToken.Select_DomainType(DomainType);
            ApplicationSettings = new ApplicationSettings(ClientContext);
            _entityLockHelper = new EntityLockHelper();
            CopyContext = copyContext;
        }

        #endregion

        #region overrides of ViewModelBase

        /// <summary>
        /// Hook for displaying the view model.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        public override async Task OnInitialized()
        {
            // The form is built only after the base initialization has run, because
            // CreateFormContext reads ApiClient and Wizard-related state set up there.
            await base.OnInitialized();
            FormContext = await CreateFormContext();
            _isInitialized = true;
        }

        #endregion

        #region methods

        /// <summary>
        /// Creates the form context for this step.
        /// </summary>
        public virtual async Task<INorrorelFormContext> CreateFormContext()
        {
            // The form is typed on this view model so that the lookup can bind to SelectedEntity
            // through an expression.
            NorrorelFormContext<SelectEntityToCopyToViewModel<TDomain, TList>> formContext = new NorrorelFormContext<SelectEntityToCopyToViewModel<TDomain, TList>>();

            // Listed domain types get the wider CopyEntities width; every other type keeps
            // Default.
            Norrorel.Framework.Enums.DisplayWidth displayWidthEntityToCopyTo = Norrorel.Framework.Enums.DisplayWidth.Default;
            List<NorrorelDomainType> wideDomainTypes = new List<NorrorelDomainType>
            {
                BestmixDomainType.Sample,
                BestmixDomainType.Recipe,
                BestmixDomainType.Ration,
                BestmixDomainType.Ingredient,
                BestmixDomainType.ProductMaster,
                BestmixDomainType.IngredientPricelist,
                BestmixDomainType.ForecastList,
                BestmixDomainType.Stocklist
            };
            if (wideDomainTypes.Contains(DomainType))
            {
                displayWidthEntityToCopyTo = Norrorel.Framework.Enums.DisplayWidth.CopyEntities;
            }

            // Only two custom copy types have their own loader; every other value, including none,
            // uses GetFilteredEntities.
            IEnumerable<TList> entitiesToCopyTo;
            switch (CopyContext.CustomCopyType)
            {
                case CustomCopyType.CopyRecipeToRation:
                    entitiesToCopyTo = await GetFilteredEntitiesForCopyToRation();
                    break;

                case CustomCopyType.CopyFromEntity:
                    entitiesToCopyTo = await GetFilteredEntitiesForCopyFromEntity();
                    break;

                default:
                    entitiesToCopyTo = await GetFilteredEntities();
                    break;
            }

            // The lookup shows the preloaded items and also applies EntityFilter (source excluded,
            // update permission, site and customer). OnEntitySelected runs in addition to the
            // normal binding when the choice changes.
            formContext.AddFieldForeignKeyLookup(viewmodel: null, owner: this,
                                                label: BestmixToken.UiLabel_EntityToCopyTo.WithParams(DomainType.TranslateToken.TokenTranslatedValue),
                                                foreignKeyObjectProperty: x => x.SelectedEntity,
                                                lookupItemList: entitiesToCopyTo,
                                                filter: EntityFilter,
                                                additionalOnSelectItemChanged: OnEntitySelected)
                       .WithIsRequired(true)
                       .WithDisplayWidth(displayWidthEntityToCopyTo);

            // Points the form at this instance so that field values and FieldErrors resolve
            // against this view model.
            formContext.DynamicEntity = () => this;

            return formContext;
        }

        /// <summary>
        /// Invoked when the selected entity to copy to changes.
        /// </summary>
        /// <param name="arg">The selected entity.</param>
        /// <returns>A <see cref="Task"/>.</returns>
        protected async Task OnEntitySelected(TList arg)
        {
            // With TList constrained to class, == compares references, so reselecting the same
            // object does nothing.
            if (SelectedEntity == arg)
            {
                return;
            }

            // Next, Finish and _canContinue are switched off before anything is awaited, so the
            // user cannot move on while the pending changes are being taken.
            Wizard.IsNextEnabled = false;
            Wizard.IsFinishEnabled = false;
            _canContinue = false;

            SelectedEntity = arg;
            // Only entity types that carry a customer update IsCustomerSpecific; for other types
            // the flag keeps its earlier value.
            if (SelectedEntity is IHasCustomer)
            {
                // A CustomerId of -1 marks the copy as not customer-specific; any other value
                // marks it customer-specific.
                CopyContext.IsCustomerSpecific = ((IHasCustomer)SelectedEntity).CustomerId != -1;
            }

            // If this await throws, the three flags set above stay false.
            await Wizard.TriggerPendingChanges();
            // Errors from an earlier failed evaluation are cleared so that the new choice starts
            // from a clean state.
            Errors.Clear();
            FieldErrors.Clear();
            Wizard.IsNextEnabled = true;
            Wizard.IsFinishEnabled = true;
            _canContinue = true;
        }

        /// <summary>
        /// Called when the page is left.
        /// </summary>
        /// <param name="direction">Direction of navigation.</param>
        /// <returns>A task resolving to true.</returns>
        public override async Task<bool> OnLeave(WizardPageDirection direction)
        {
            // Returns true whether or not an entity was chosen; the real gate for moving on is
            // EvaluatePage.
            await base.OnLeave(direction);
            if (SelectedEntity != null)
            {
                // Must finish first, because the next line reads
                // CopyContext.TargetEntity.WorkingCopyId from the entity it sets.
                await CreateAndSetTargetEntity();

                // GetWorkingCopy is generic, and the type is only known at run time through
                // DomainType, so the method is closed by reflection. The returned Task is awaited
                // and its result discarded.
                await (Task)typeof(INorrorelApiClient).GetMethod("GetWorkingCopy").MakeGenericMethod(DomainType.DomainObjectType).Invoke(ApiClient, new object[] { CopyContext.TargetEntity.WorkingCopyId, CopyContext.EntityPassword, true });
            }

            return true;
        }

        /// <summary>
        /// Asynchronously creates and sets the target entity.
        /// </summary>
        public virtual async Task CreateAndSetTargetEntity()
        {
            // Carries the source id, the chosen target id, the domain type name and the
            // selective-copy flag, plus a fixed true.
            CreateCopyFromExistingEntityArgument argument = new CreateCopyFromExistingEntityArgument(CopyContext.SourceEntity.Id, SelectedEntity.Id, DomainType.Name, CopyContext.IsSelectiveCopy, true);
            // A fresh empty instance of the domain object type is created through its
            // parameterless constructor only so that ExecuteFunction knows which type to act on.
            FunctionResponse fr = await ExecuteFunction(NorrorelApiFunction.CreateCopyFromExistingEntity, Activator.CreateInstance(DomainType.DomainObjectType) as IDomainObject, argument);
            // The server's JSON result is deserialized into TDomain and becomes the target used by
            // OnLeave and the lock check.
            CopyContext.TargetEntity = fr.Result.Json.FromJson<TDomain>();
        }

        /// <summary>
        /// Gets the filtered entities.
        /// </summary>
        protected async Task<IEnumerable<TList>> GetFilteredEntities()
        {
            // The source entity's runtime type chooses the filtering branch; the checks run in
            // order and the first match wins.
            object sourceEntity = CopyContext.SourceEntity;
            if (sourceEntity is IHasDomainSubType hasDomainSubType)
            {
                // Keeps items other than the source that have the source's DomainSubTypeName.
                // Unlike the later branches, items with Id -1 are not removed here. The cast to
                // IHasDomainSubType throws for any item that does not implement it.
                List<TList> entities = (await ApiClient.GetListObjects<TList>())
                                                .Where(x => x.Id != CopyContext.SourceEntity.Id)
                                                .ToList()
                                                .ConvertAll(x => (IHasDomainSubType)x)
                                                .Where(x => x.DomainSubTypeName == hasDomainSubType.DomainSubTypeName)
                                                .ToList()
                                                .ConvertAll(x => (TList)x);

                // Now further filter on approval role subtype
                if (sourceEntity is ListApprovalRole approvalRoleSourceEntity)
                {
                    // Approval roles must also match on SubTypeName; for example, a role of
                    // another SubTypeName is dropped even when its DomainSubTypeName matches.
                    return entities.OfType<ListApprovalRole>().Where(x => x.SubTypeName == approvalRoleSourceEntity.SubTypeName).Cast<TList>();
                }

                return entities;
            }

            if (sourceEntity is ListPortion portionSourceEntity)
            {
                // Removes items with Id -1 and the source itself, then keeps only portion items.
                IEnumerable<ListPortion> entities = (await ApiClient.GetListObjects<TList>())
                                                .Where(x => x.Id != -1 && x.Id != CopyContext.SourceEntity.Id)
                                                .OfType<ListPortion>();

                // Only portions with the same UnitTypeName as the source are offered.
                return entities.Where(x => x.UnitTypeName == portionSourceEntity.UnitTypeName).Cast<TList>();
            }

            if (sourceEntity is ListMeasure measureSourceEntity)
            {
                // Same rule as for portions: Id -1 and the source are removed, and the result is
                // later narrowed to the source's UnitTypeName.
                IEnumerable<ListMeasure> entities = (await ApiClient.GetListObjects<TList>())
                                                .Where(x => x.Id != -1 && x.Id != CopyContext.SourceEntity.Id)
                                                .OfType<ListMeasure>();

                return entities.Where(x => x.UnitTypeName == measureSourceEntity.UnitTypeName).Cast<TList>();
            }

            // Fallback for all other source types: everything except Id -1 and the source.
            return (await ApiClient.GetListObjects<TList>()).Where(x => x.Id != -1 && x.Id != CopyContext.SourceEntity.Id);
        }

        /// <summary>
        /// Creates lookup filter for selecting from existing entities to copy to.
        /// </summary>
        /// <param name="sourceEntityId"> Id of the entity that is being copied.</param>
        /// <param name="entityFilter">Existing filter if any.</param>
        /// <returns>A filter that excludes the source entity, requires the write permission, and filters by working site and customer (where the concept exists).</returns>
        protected NorrorelFilter<TList> CreateEntityFilter(int sourceEntityId, NorrorelFilter<TList> entityFilter)
        {
            // The casts inside the expressions assume TList implements IHasId and ISecurityItem
            // when the filter is evaluated.
            NorrorelFilter<TList> filterBySourceEntity = new NorrorelFilter<TList>(x => ((IHasId)x).Id, NorrorelFilterOperator.NotEqual, sourceEntityId);
            // Only entities the user may update are offered, because the copy writes into the
            // chosen entity.
            NorrorelFilter<TList> filterByWritePermission = new NorrorelFilter<TList>(x => ((ISecurityItem)x).HasUpdatePermission, true);

            // The caller's filter is included as given and combined with the two built-in filters.
            List<INorrorelFilter> filterList = new List<INorrorelFilter> { entityFilter, filterBySourceEntity, filterByWritePermission };
            // Site and customer filters from the working data set are added only for list types
            // that support those concepts.
            if (typeof(TList).Is<IHasSite>())
            {
                FilterHelper.AddWorkingDataSetSiteFilter(new WorkingDataSet(ClientContext), filterList);
            }

            if (typeof(TList).Is<IHasCustomer>())
            {
                FilterHelper.AddWorkingDataSetCustomerFilter(new WorkingDataSet(ClientContext), filterList);
            }

            // All collected filters are joined with And, so an item must pass every one to appear.
            return new NorrorelFilter<TList>(NorrorelBooleanOperator.And, filterList);
        }

        /// <summary>
        /// Gets the filtered entities.
        /// </summary>
        protected async Task<IEnumerable<TList>> GetFilteredEntitiesForCopyToRation()
        {
            // Filtering happens on the server: only items with FormulateAsConcentrate true are
            // returned, and the source is not excluded here.
            ApiFilter filter = new ApiFilter { { "FormulateAsConcentrate", "true" } };

            IEnumerable<TList> entities = await ApiClient.GetListObjects<TList>(filter);
            return entities;
        }

        /// <summary>
        /// Gets the filtered entities.
        /// </summary>
        protected async Task<IEnumerable<TList>> GetFilteredEntitiesForCopyFromEntity()
        {
            // Loads all items, then filters by customer on the client; the Cast throws if TList
            // items do not implement IHasCustomer.
            IEnumerable<TList> entities = await ApiClient.GetListObjects<TList>();
            // With OverrideCustomerId 7, items with CustomerId 7 or -1 are kept and CustomerId 3
            // is dropped. Without an override, only CustomerId -1 items are kept.
            entities = CopyContext.OverrideCustomerId != null ?
                        entities.Cast<IHasCustomer>().Where(x => x.CustomerId == CopyContext.OverrideCustomerId.GetValueOrDefault() || x.CustomerId == -1).Cast<TList>() :
                        entities.Cast<IHasCustomer>().Where(x => x.CustomerId == -1).Cast<TList>();

            return entities;
        }

        /// <summary>
        /// Evaluates the page and determines if we can allow navigation to next page.
        /// </summary>
        /// <returns>A task resolving to true if page was valid, otherwise false.</returns>
        public override async Task<bool> EvaluatePage()
        {
            // This returns before the first page is initialized.
            if (!_canContinue || !IsInitialized)
            {
                // Also blocks navigation while OnEntitySelected is still awaiting the wizard.
                return false;
            }

            // Both error lists are rebuilt on each call, so only the results of this evaluation
            // count.
            Errors.Clear();
            FieldErrors.Clear();
            // The checks run in a fixed order and add to the same list; all of them run even when
            // an earlier one has already failed.
            AddErrorIfTargetEntityIsNotChosen();
            AddErrorIfTargetEntityIsOpened();
            // Awaited last, because it may call the lock service.
            await AddErrorIfTargetEntityIsLocked();

            // The page is valid only when no check added an error.
            return !Errors.Any();
        }

        /// <summary>
        /// Adds a page-level message and a RequiredValue field error on SelectedEntity, so the
        /// lookup itself is marked as well.
        /// </summary>
        private void AddErrorIfTargetEntityIsNotChosen()
        {
            // Skipped before initialization so that an unbuilt form shows no required error.
            if (_isInitialized && SelectedEntity == null)
            {
                Errors.Add(BestmixToken.YouNeedToSelect_DomainTyp_ToCopyTo(DomainType));
                FieldErrors.AddError(this, nameof(SelectedEntity), NorrorelTranslateToken.RequiredValue);
            }
        }

        private void AddErrorIfTargetEntityIsOpened()
        {
            // Uses the currently selected entity, which the copy writes into; nothing is checked
            // while no entity is selected. Only an open edit tab blocks the copy.
            if (SelectedEntity != null && TabManager?.GetEditTab(DomainType.DomainObjectType, SelectedEntity.Id) != null)
            {
                Errors.Add(BestmixToken.NotPossibleToCopy_EntityIsOpened.WithParamsToLower(DomainType.TranslateToken));
            }
        }

        /// <summary>
        /// Looks only at CopyContext.TargetEntity as currently stored; a target that is not a
        /// Formula, or null, is not checked.
        /// </summary>
        private async Task AddErrorIfTargetEntityIsLocked()
        {
            TDomain targetEntity = CopyContext.TargetEntity;
            if (targetEntity is Formula targetFormula)
            {
                // Collects the formula plus the sub-recipe ids to lock, dropping ids of 0 or less;
                // for example, ids 12, 0 and 5 leave 12 and 5.
                List<NorrorelTypedId> entityIdsToCheck = new[]{targetFormula.GetTypedId()}
                                                      .Concat(targetFormula.GetSubRecipeIdsToLock())
                                                      .Where(x => x.Id > 0)
                                                      .ToList();

                // Receives the same list before the conflict check, so the check works on the list
                // as it stands after this call.
                _entityLockHelper.HydrateRecipeDimensionsToLock(targetFormula, entityIdsToCheck);
                bool hasLockConflicts = await _entityLockHelper.CheckForLockConflicts(EntityLockActionType.CopyingItems, entityIdsToCheck, this);
                // The check runs for the CopyingItems action, with this view model passed as
                // context.
                if (hasLockConflicts)
                {
                    // A Recipe target gets the recipe message; any other Formula gets the ration
                    // message.
                    Errors.Add(targetFormula is Recipe ? BestmixToken.UILabel_RecipeIsLocked : BestmixToken.UILabel_RationIsLocked);
                }
            }
        }

        #endregion
    }
}
