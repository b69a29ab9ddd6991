/*
 * Runs the declaration tab of the ingredient editor. It shows a grid of the entity's declaration
 * values, narrowed by declaration set, declaration method and ingredient type, plus forms for the
 * hydration factors and the fixed declaration text. OnInitialized fetches every declaration set
 * with its methods, builds the navigation, grid and form contexts, and selects the first set.
 * Choosing a set rebuilds the method list, and choosing a method narrows the grid and recalculates
 * the percentage total. Edits, additions and removals set a pending flag on the parent
 * IngredientEditViewModel, and SaveDeclaration checks that flag before saving.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    public class IngredientDeclarationViewModel : EditViewModelPartBase<Ingredient>, IIngredientDeclarationViewModel
    {
        #region Fields

        /// <summary>
        /// Method item last clicked in the method list. Only LoadDeclarationIngredientsRows sets
        /// it, and both CalculatePercentageSum and DeclarationIngredientsSelected dereference it,
        /// so a method must be chosen before either runs. A null EntityId on it stands for the
        /// default method.
        /// </summary>
        private NorrorelNavigationItem _selectedDeclarationMethodItem;
        /// <summary>
        /// Supplies the two audit-trail switches that decide whether SaveDeclaration asks for a
        /// reason for change.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;        
        #endregion

        #region Properties

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Declaration;

        public NorrorelTranslateToken DeclarationIngredientsTranslateToken => BestmixDomainType.DeclarationIngredient.TranslateTokenPlural;

        /// <summary>
        /// Null when the parent is of another type, yet most methods below use it without a check,
        /// so this part has to be hosted by an IngredientEditViewModel.
        /// </summary>
        public IngredientEditViewModel IngredientEditViewModel => ParentViewModel as IngredientEditViewModel;

        private IngredientDeclarationViewModelHelper _viewModelHelper;
        public IngredientDeclarationViewModelHelper ViewModelHelper
        {
            get => _viewModelHelper;
            private set
            {
                // Equality guard skips the notification when the same instance is assigned again;
                // the other backing properties below follow the same pattern.
                if (Equals(_viewModelHelper, value))
                {
                    return;
                }

                _viewModelHelper = value;
                OnPropertyChanged(nameof(ViewModelHelper));
            }
        }

        private IUserSetting _gridLayoutUserSettings;
        public IUserSetting GridLayoutUserSettings
        {
            get => _gridLayoutUserSettings;
            private set
            {
                if (Equals(_gridLayoutUserSettings, value))
                {
                    return;
                }

                _gridLayoutUserSettings = value;
                OnPropertyChanged(nameof(GridLayoutUserSettings));
            }
        }

        private IUserSetting _navigationLayoutUserSettings;
        public IUserSetting NavigationLayoutUserSettings
        {
            get => _navigationLayoutUserSettings;
            private set
            {
                if (Equals(_navigationLayoutUserSettings, value))
                {
                    return;
                }

                _navigationLayoutUserSettings = value;
                OnPropertyChanged(nameof(NavigationLayoutUserSettings));
            }
        }

        private NorrorelMenuItemCollection _declarationButtons;
        public NorrorelMenuItemCollection DeclarationButtons
        {
            get => _declarationButtons;
            set
            {
                if (Equals(_declarationButtons, value))
                {
                    return;
                }

                _declarationButtons = value;
                OnPropertyChanged(nameof(DeclarationButtons));
            }
        }
        private NorrorelFormContext<Ingredient> _hydrationFormContext;
        public NorrorelFormContext<Ingredient> HydrationFormContext
        {
            get => _hydrationFormContext;
            private set
            {
                if (Equals(_hydrationFormContext, value))
                {
                    return;
                }

                _hydrationFormContext = value;
                OnPropertyChanged(nameof(HydrationFormContext));
            }
        }

        private NorrorelGridContext<IngredientDeclarationValue> _declarationContext;
        public NorrorelGridContext<IngredientDeclarationValue> DeclarationContext
        {
            get => _declarationContext;
            private set
            {
                if (Equals(_declarationContext, value))
                {
                    return;
                }

                _declarationContext = value;
                OnPropertyChanged(nameof(DeclarationContext));
            }
        }

        private NorrorelGridContext<ListDeclarationSet> _navigationContext;
        public NorrorelGridContext<ListDeclarationSet> NavigationContext
        {
            get => _navigationContext;
            private set
            {
                if (Equals(_navigationContext, value))
                {
                    return;
                }

                _navigationContext = value;
                OnPropertyChanged(nameof(NavigationContext));
            }
        }

        private NorrorelNavigationItemCollection _declarationMethodItems;
        public NorrorelNavigationItemCollection DeclarationMethodItems
        {
            get => _declarationMethodItems;
            set
            {
                if (Equals(_declarationMethodItems, value))
                {
                    return;
                }

                _declarationMethodItems = value;
                OnPropertyChanged(nameof(DeclarationMethodItems));
            }
        }

        private double _percentageSum;
        public double PercentageSum
        {
            get => _percentageSum;
            private set
            {
                if (_percentageSum == value)
                {
                    return;
                }

                // Dependents are notified along with the sum: TotalToken embeds it, and
                // IsPercentageSum100 is raised by name for views bound to it.
                _percentageSum = value;
                OnPropertyChanged(nameof(TotalToken));
                OnPropertyChanged("IsPercentageSum100");
                OnPropertyChanged(nameof(PercentageSum));
            }
        }

        /// <summary>
        /// Label built from the current sum, for example Total with 99.5 when the selected method's
        /// rows add up to 99.5.
        /// </summary>
        public NorrorelTranslateToken TotalToken => BestmixToken.UiLabel_Total.WithParams(PercentageSum);

        private IEnumerable<ListDeclarationCategory> _categories;
        public IEnumerable<ListDeclarationCategory> Categories
        {
            get => _categories;
            private set
            {
                if (Equals(_categories, value))
                {
                    return;
                }

                _categories = value;
                OnPropertyChanged(nameof(Categories));
            }
        }

        private INorrorelFormContext _fixedDeclarationFormContext;
        public INorrorelFormContext FixedDeclarationFormContext
        {
            get => _fixedDeclarationFormContext;
            private set
            {
                if (Equals(_fixedDeclarationFormContext, value))
                {
                    return;
                }

                _fixedDeclarationFormContext = value;
                OnPropertyChanged(nameof(FixedDeclarationFormContext));
            }
        }
        /// <summary>
        /// The fixed-declaration text tab is visible only with the ShowHidden feature.
        /// </summary>
        public bool ShowFixedDeclarationTextTab => Permissions.HasFeature(BestmixFeature.ShowHidden);

        private bool _showDeclarationMethods;
        public bool ShowDeclarationMethods
        {
            get => _showDeclarationMethods;
            private set
            {
                if (_showDeclarationMethods == value)
                {
                    return;
                }

                _showDeclarationMethods = value;
                OnPropertyChanged(nameof(ShowDeclarationMethods));
            }
        }

        /// <summary>
        /// Removal is offered to users who may update the ingredient or who hold the
        /// save-declaration permission.
        /// </summary>
        public bool CanRemoveDeclaration => HasAccessUpdate || ShowSaveDeclarationButton;

        private ICommand _saveDeclarationCommand;
        public ICommand SaveDeclarationCommand
        {
            get => _saveDeclarationCommand;
            set
            {
                if (Equals(_saveDeclarationCommand, value))
                {
                    return;
                }

                _saveDeclarationCommand = value;
                OnPropertyChanged(nameof(SaveDeclarationCommand));
            }
        }

        public bool ShowSaveDeclarationButton => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_SaveDeclaration);

        public NorrorelTranslateToken SaveDeclarationToken => BestmixToken.UiLabel_SaveDeclaration;
        /// <summary>
        /// Declaration sets sorted by description; the navigation grid reads this list through
        /// DynamicItems.
        /// </summary>
        private IList<ListDeclarationSet> _declarationSets;
        public IList<ListDeclarationSet> DeclarationSets
        {
            get => _declarationSets;
            private set
            {
                if (Equals(_declarationSets, value))
                {
                    return;
                }

                _declarationSets = value;
                OnPropertyChanged(nameof(DeclarationSets));
            }
        }
        /// <summary>
        /// Methods of the selected set, with the default entry first; it becomes an empty list when
        /// the API returns no sets.
        /// </summary>
        private IList<IngredientDeclarationMethodDto> _declarationMethods;
        public IList<IngredientDeclarationMethodDto> DeclarationMethods
        {
            get => _declarationMethods;
            private set
            {
                if (Equals(_declarationMethods, value))
                {
                    return;
                }

                _declarationMethods = value;
                OnPropertyChanged(nameof(DeclarationMethods));
            }
        }

        /// <summary>
        /// Raw API result keyed by declaration set Id, kept so LoadDeclarationMethods can look up
        /// each set's methods.
        /// </summary>
        private Dictionary<int, IngredientDeclarationSetDto> _declarationSetsWithDeclarationMethods;
        public Dictionary<int, IngredientDeclarationSetDto> DeclarationSetsWithDeclarationMethods
        {
            get => _declarationSetsWithDeclarationMethods;
            private set
            {
                if (Equals(_declarationSetsWithDeclarationMethods, value))
                {
                    return;
                }

                _declarationSetsWithDeclarationMethods = value;
                OnPropertyChanged(nameof(DeclarationSetsWithDeclarationMethods));
            }
        }

        /// <summary>
        /// A new AND filter is composed from the three parts on every read, so the grid's
        /// DynamicFixedFilter sees the latest parts; each part's setter raises DeclarationFilter so
        /// bindings re-read it.
        /// </summary>
        public NorrorelFilter<IngredientDeclarationValue> DeclarationFilter => new NorrorelFilter<IngredientDeclarationValue>(
            NorrorelBooleanOperator.And,
            TypeFilter,
            DeclarationSetFilter,
            DeclarationMethodFilter);

        private NorrorelFilter<IngredientDeclarationValue> _typeFilter;
        public NorrorelFilter<IngredientDeclarationValue> TypeFilter
        {
            get => _typeFilter;
            private set
            {
                if (Equals(_typeFilter, value))
                {
                    return;
                }

                _typeFilter = value;
                OnPropertyChanged(nameof(DeclarationFilter));
                OnPropertyChanged(nameof(TypeFilter));
            }
        }

        private NorrorelFilter<IngredientDeclarationValue> _declarationSetFilter;
        public NorrorelFilter<IngredientDeclarationValue> DeclarationSetFilter
        {
            get => _declarationSetFilter;
            private set
            {
                if (Equals(_declarationSetFilter, value))
                {
                    return;
                }

                _declarationSetFilter = value;
                OnPropertyChanged(nameof(DeclarationFilter));
                OnPropertyChanged(nameof(DeclarationSetFilter));
            }
        }

        private NorrorelFilter<IngredientDeclarationValue> _declarationMethodFilter;
        public NorrorelFilter<IngredientDeclarationValue> DeclarationMethodFilter
        {
            get => _declarationMethodFilter;
            private set
            {
                if (Equals(_declarationMethodFilter, value))
                {
                    return;
                }

                _declarationMethodFilter = value;
                OnPropertyChanged(nameof(DeclarationFilter));
                OnPropertyChanged(nameof(DeclarationMethodFilter));
            }
        }
        #endregion

        #region Constructor

        public IngredientDeclarationViewModel()
        {
            // Settings are read through the client context at construction, before OnInitialized
            // runs.
            _applicationSettings = new ApplicationSettings(ClientContext);
        }

        #endregion

        #region IViewModelPart

        /// <summary>
        /// Order matters here. The helper must exist before CreateDeclarationContext uses it, and
        /// NavigationContext must exist before both CreateDeclarationContext and
        /// InitializeDeclarationCollections dereference it.
        /// </summary>
        public override async Task OnInitialized()
        {
            using (WaitCursor.CreateWaitCursor())
            {
                await base.OnInitialized();
                // The helper receives SetPendingDeclarationGridChanges, so it can flag pending
                // grid changes on the parent through the same method as this class.
                ViewModelHelper = new IngredientDeclarationViewModelHelper(this, SetPendingDeclarationGridChanges);
                NavigationContext = CreateNavigationContext();
                DeclarationContext = CreateDeclarationContext();
                await InitializeDeclarationCollections();
                // Grid and navigation layouts are stored under user template keys obtained from
                // the parent, one per setting key.
                GridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(IngredientEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Declaration_Layout));
                NavigationLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(IngredientEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Declaration_Layout_Navigation));
                BuildDeclarationButtons();
                CreateHydrationFormContext();
                PercentageSum = CalculatePercentageSum();
                // The fixed declaration starts in the working data language; SelectLanguage
                // changes it later.
                Entity.FixedDeclaration.CurrentLanguage = new WorkingDataSet(ClientContext).DataLanguage;
                FixedDeclarationFormContext = await CreateFixedDeclarationFormContextAsync();
                // Keeps only declaration ingredients whose TypeName equals the Regular or the
                // Additive name. The two fields are ORed, and DeclarationFilter then ANDs the
                // result with the set and method filters.
                var declarationFilter = new NorrorelFilter<IngredientDeclarationValue>();
                declarationFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.DeclarationIngredient.TypeName, NorrorelFilterOperator.Equal, DeclarationIngredientType.Regular.Name);
                declarationFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.DeclarationIngredient.TypeName, NorrorelFilterOperator.Equal, DeclarationIngredientType.Additive.Name);
                TypeFilter = declarationFilter;
                // The lambda binds to the parameterless private overload, which C# prefers over
                // the optional-parameter one, so the command saves with beforeClose false and
                // reloads afterwards.
                SaveDeclarationCommand = CommandBuilder.CreateAsync(() => SaveDeclaration());
            }
        }

        public override Task OnActivated()
        {
            // Re-reads the categories from the row still selected when the tab is shown again; a
            // missing context or selection leaves Categories unchanged.
            OnSelectedIngredientChanged(DeclarationContext?.SelectedItem);
            return base.OnActivated();
        }

        private async Task InitializeDeclarationCollections()
        {
            // Passes an empty Ingredient as the entity argument. The JSON result is keyed by
            // declaration set Id, which is how LoadDeclarationMethods looks it up with arg.Id.
            var functionResponse = await ExecuteFunction(ApiFunction.GetDeclarationSetsWithDeclarationMethods, new Ingredient());
            // keep the DeclarationSetsWithDeclarationMethods bevause I need the declarationMethod
            DeclarationSetsWithDeclarationMethods = functionResponse.Result.Json.FromJson<Dictionary<int, IngredientDeclarationSetDto>>();
            // Sorting by description makes the set selected below the alphabetically first one.
            DeclarationSets = DeclarationSetsWithDeclarationMethods.Values.Select(x => x.DeclarationSet).OrderBy(x => x.DescriptionOrNoDescription).ToList();
            var firstDeclarationSet = DeclarationSets.FirstOrDefault();
            if (firstDeclarationSet != null)
            {
                // Selects the first set; SelectedDeclarationSetChanged is this context's
                // SelectedItemChanged handler and builds the method list for a set.
                NavigationContext.SelectedItem = firstDeclarationSet;
            }
            else
            {
                // just prevent nullrefference es
                DeclarationMethods = new List<IngredientDeclarationMethodDto>();
            }
        }
        private void CreateHydrationFormContext()
        {
            var hydrationContext = new NorrorelFormContext<Ingredient>();
            var numberOfDecimalsStringString = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
            // Without a stored setting the field uses 4 decimals; otherwise the stored JSON is
            // parsed as an int, for example "2" gives two decimals.
            var numberOfDecimals = !(numberOfDecimalsStringString is null) ? numberOfDecimalsStringString.FromJson<int>() : 4;
            // Editing either rehydration field only sets HasPendingRehydrationFactorsChanges. That
            // flag is separate from the declaration-grid flag checked by SaveDeclaration.
            hydrationContext.AddFieldNumeric(BestmixToken.Field_RehydrationFactor, x => x.VisualRehydrationFactor, DisplayWidth.QuiteMedium, _ => SetPendingRehydrationFactorChanges())
                .WithNumberOfDecimals(numberOfDecimals)
                .WithPostfixToken(BestmixToken.Field_Percentage)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixDomainType.Ingredient.Image,
                    BestmixToken.MsgBox_RehydrationFactorInformationTitle, BestmixToken.MsgBox_MoistureContentAsIfFreshMaterial, this));
            hydrationContext.AddFieldNumeric(BestmixToken.Field_RehydrationFactorQuidRule, x => x.RehydrationFactorNA, DisplayWidth.QuiteMedium, _ => SetPendingRehydrationFactorChanges())
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixDomainType.Ingredient.Image, BestmixToken.MsgBox_RehydrationFactorQuidInformationTitle,
                    BestmixToken.MsgBox_RehydrationFactorForQuidRuleMessage, this));
            // The form binds to the Entity held at build time; OnAfterEntityRefresh calls this
            // method again to rebind it.
            hydrationContext.Entity = Entity;
            HydrationFormContext = hydrationContext;
        }

        private async Task<INorrorelFormContext> CreateFixedDeclarationFormContextAsync()
        {
            var ctx = new NorrorelFormContext<IngredientFixedDeclarationCollection>();
            var grid = await CommonGridContexts.CreateGridContextForLookupEdit<ListDataLanguage>(null, null);
            // Clearing and null input are disabled, so the user cannot blank out the language; a
            // pick goes through SelectLanguage onto Entity.FixedDeclaration.
            ctx.AddFieldLookupedit<ListDataLanguage>(NorrorelTranslateToken.Field_Language, 
                x => x.CurrentLanguage, grid, DisplayWidth.Medium, x => SelectLanguage(x)).WithHideClear(true).WithAllowNullInput(false);
            // The form's entity is the fixed-declaration collection, not the ingredient, so the
            // field selectors refer to that collection's members.
            ctx.Entity = Entity.FixedDeclaration;
            // Rich-text box 100 pixels high for the fixed text, with an information dialog about
            // fixed declarations.
            ctx.AddFieldText(BestmixToken.Field_FixedText, x => x.Text, DisplayWidth.DoubleMaxWidth)
                .WithDisplayHeightInPixels(100).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Ingredient, 
                    BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_FixedText), BestmixToken.UiLabel_FixedDeclarationInformation, this)).WithAllowRichTextFormat(true);
            return ctx;
        }

        protected override async Task OnAfterEntityRefresh()
        {
            // NavigationContext is set in OnInitialized. A refresh that arrives before that skips
            // the rebuild and only calls the base.
            if (NavigationContext != null)
            {
                // The language, the fixed-declaration form, the percentage total and the hydration
                // form are rebuilt against the refreshed entity.
                Entity.FixedDeclaration.CurrentLanguage = new WorkingDataSet(ClientContext).DataLanguage;
                FixedDeclarationFormContext = await CreateFixedDeclarationFormContextAsync();
                PercentageSum = CalculatePercentageSum();
                CreateHydrationFormContext();
            }

            await base.OnAfterEntityRefresh();
        }

        #endregion

        #region Language Fixed Declaration

        private Task SelectLanguage(ListDataLanguage arg)
        {
            // Only the current language of the fixed-declaration collection changes; nothing is
            // saved or marked pending.
            Entity.FixedDeclaration.CurrentLanguage = arg;
            return Task.CompletedTask;
        }

        #endregion

        #region Save Declaration
        /// <summary>
        /// Target of SaveDeclarationCommand; it always passes false.
        /// </summary>
        private async Task SaveDeclaration()
        {
            await SaveDeclaration(false);
        }
        /// <summary>
        /// With beforeClose true, only the API save runs. Otherwise the working copy is closed,
        /// reloaded and then overwritten from a clone taken before the close.
        /// </summary>
        public async Task SaveDeclaration(bool beforeClose = false)
        {
            // Nothing happens unless the parent reports pending grid changes and both helper
            // validations pass. Because && short-circuits, the category check runs only when
            // unicity holds. Pending rehydration changes alone do not start a save here.
            if (IngredientEditViewModel.HasPendingDeclarationGridChanges
                && ViewModelHelper.ValidateDeclarationUnicity(Entity.Declaration)
                && ViewModelHelper.ValidateCategoryForAdditiveDeclarationIngredient(Entity.Declaration))
            {
                // Audit the ReasonForChange if needed
                // Choose the reason for change if possible
                if (_applicationSettings.IngredientAuditTrailAskReasonForChange
                    && _applicationSettings.IngredientAuditTrailDeclarationValues)
                {
                    // Cancelling returns before any API call, and the pending flag stays set.
                    var result = await IngredientEditViewModel.AskReasonForChange();
                    if (result)
                    {
                        Entity.ReasonForChange = IngredientEditViewModel.ReasonForChange.ReasonForChange;
                    }
                    else
                    {
                        // stop the saving and do nothing
                        return;
                    }
                }

                // Sends the whole Entity, including any ReasonForChange chosen above.
                await ApiClient.ExecuteFunction(ApiFunction.SaveIngredientDeclarations, Entity);
                // when called Version 2 of SaveIngredientDeclarations is called, and not apply the Fixed Declaration directly to the working copy
                // so we need to checkin and reload the entity
                if (!beforeClose)
                {
                    // Cleared first so the clone taken next does not carry the reason into the
                    // reloaded entity.
                    Entity.ReasonForChange = null;
                    // The clone preserves the client-side state while Close and RefreshData run on
                    // Entity.
                    var ingr = NorrorelCloner.Clone(Entity);
                    await ApiClient.Close(Entity);
                    IngredientEditViewModel.ShowDeclarationTabOnOpen = true;
                    IngredientEditViewModel.OnlyDeclarationSaved = true;
                    await IngredientEditViewModel.RefreshData(false, false);
                    // The refreshed Entity supplies WorkingCopyId, ModifiedOn, ModifiedBy and Ts
                    // to the clone, and the clone is then copied back. Entity ends up with the
                    // clone's data plus the fresh bookkeeping values, and UpdateWorkingCopy sends
                    // that combination.
                    ingr.WorkingCopyId = Entity.WorkingCopyId;
                    ingr.ModifiedOn = Entity.ModifiedOn;
                    ingr.ModifiedBy = Entity.ModifiedBy;
                    ingr.Ts = Entity.Ts;
                    Entity.OverwriteFrom(ingr);
                    // Otherwise we resave the ingredient everytime we CheckIn, this results in an error because the SavedOn is not yet available client side

                    await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
                }
            }
        }
        #endregion

        #region Change Percentage sum Visibility
        /// <summary>
        /// Requires a selected declaration set and a chosen method item, since both are
        /// dereferenced. It sums that pair's percentages, rounds to 2 decimals away from zero and
        /// updates the item's state image. For example, 40 + 35.5 + 24.4999 = 99.9999 rounds to 100
        /// and shows Checked.
        /// </summary>
        private double CalculatePercentageSum()
        {
            var declarationValuesPerDeclarationMethod =
                Entity.Declaration.Where(x => x.DeclarationSetId == NavigationContext.SelectedItem.Id &&
                                          x.DeclarationMethodId == _selectedDeclarationMethodItem.EntityId).ToList();
            var result = declarationValuesPerDeclarationMethod.Select(x => x.Percentage).Sum().Round(2, MidpointRounding.AwayFromZero).GetValueOrDefault();
            // We need to change the StateImage so that we give direct visual feedback, when the declaration foldout is no longer correct
            SetDeclarationMethodStateImage(_selectedDeclarationMethodItem, declarationValuesPerDeclarationMethod, result);
            return result;
        }

        /// <summary>
        /// Values present and summing to exactly 100 give Checked, and values present with any
        /// other sum give WarningColor. With no values, the default method (null EntityId) gets
        /// WarningColor and any named method stays Unchecked.
        /// </summary>
        private static void SetDeclarationMethodStateImage(NorrorelNavigationItem declarationMethodItem, IEnumerable<IngredientDeclarationValue> declarationValuesPerDeclarationMethod, double percentage)
        {
            var declarationMethodStateImage = NorrorelImage.Unchecked;
            if (declarationValuesPerDeclarationMethod.Any()) // when there are some declaration values
            {
                declarationMethodStateImage = percentage == 100d ? NorrorelImage.Checked : NorrorelImage.WarningColor;
            }
            else if (!declarationMethodItem.EntityId.HasValue) // but no default declaration
            {
                declarationMethodStateImage = NorrorelImage.WarningColor;
            }

            declarationMethodItem.PostfixImage = declarationMethodStateImage;
        }

        #endregion

        #region Navigation

        /// <summary>
        /// The set list comes from the shared helper, and DynamicItems reads DeclarationSets
        /// lazily, so it shows whichever list InitializeDeclarationCollections stored.
        /// </summary>
        private NorrorelGridContext<ListDeclarationSet> CreateNavigationContext()
        {
            var navigation = DeclarationViewModelHelper.CreateDeclarationSetContext();
            navigation.SelectedItemChanged = SelectedDeclarationSetChanged;
            navigation.DynamicItems = () => DeclarationSets;
            return navigation;
        }
        /// <summary>
        /// Builds a fresh grid context for the new set, then the set's method list.
        /// </summary>
        private Task SelectedDeclarationSetChanged(ListDeclarationSet declarationSet)
        {
            ViewModelHelper.UpdateSelectedDeclarationSet(declarationSet);
            DeclarationContext = CreateDeclarationContext();
            LoadDeclarationMethods(declarationSet);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the method list for a set: the API methods sorted by description, with an empty
        /// dto inserted at index 0 for the default method. A set with two methods yields three
        /// entries and shows the list; a set with none yields one entry and hides it.
        /// </summary>
        private Task LoadDeclarationMethods(ListDeclarationSet arg)
        {
            ViewModelHelper.UpdateSelectedDeclarationSet(arg);
            DeclarationSetFilter = new NorrorelFilter<IngredientDeclarationValue>(x => x.DeclarationSetId, NorrorelFilterOperator.Equal, NavigationContext.SelectedItem.Id);
            // arg.Id has to be a key of the cached dictionary; a missing key makes the indexer
            // throw KeyNotFoundException.
            var declarationMethodsFromApi = DeclarationSetsWithDeclarationMethods[arg.Id].DeclarationMethods;
            var DefaultValueInjector = declarationMethodsFromApi.OrderBy(x => x.DescriptionOrNoDescription).ToList();
            DefaultValueInjector.Insert(0, new IngredientDeclarationMethodDto());
            DeclarationMethods = DefaultValueInjector;
            ShowDeclarationMethods = DeclarationMethods.Count > 1;
            CreateDeclarationMethodItems();
            return Task.CompletedTask;
        }

        private void CreateDeclarationMethodItems()
        {
            // A single navigation list with its header hidden holds one item per method, in
            // DeclarationMethods order, so the default entry comes first.
            var declarationSetNavList = new NorrorelNavigationItemList(NorrorelTranslateToken.NullToken, NorrorelImage.None)
            {
                HeaderVisible = false
            };
            // Values are narrowed to the selected set once, then split per method below. For the
            // default entry, whose id is unset, the comparison picks the values without a method
            // id.
            var declarationValuesPerDeclarationSet = Entity.Declaration.Where(x => x.DeclarationSetId == NavigationContext.SelectedItem.Id).ToList();
            var declarationMethodDtos = DeclarationMethods;
            foreach (var declarationMethod in declarationMethodDtos)
            {
                var declarationValuesPerDeclarationMethod = declarationValuesPerDeclarationSet.Where(x => x.DeclarationMethodId == declarationMethod.DeclarationMethodId).ToList();
                // Clicking the item calls LoadDeclarationIngredientsRows, and the method id
                // becomes the item's EntityId.
                var declarationMethodItem = new NorrorelNavigationItem(declarationMethod.DescriptionOrNoDescription.AsToken(),
                                                                NorrorelImage.None, LoadDeclarationIngredientsRows, entityId: declarationMethod.DeclarationMethodId);
                // Uses the same rounding and state rule as CalculatePercentageSum, so every method
                // shows its status when the list is built, not just the selected one.
                var percentage = declarationValuesPerDeclarationMethod.Select(x => x.Percentage).Sum().Round(2, MidpointRounding.AwayFromZero).GetValueOrDefault();
                SetDeclarationMethodStateImage(declarationMethodItem, declarationValuesPerDeclarationMethod, percentage);
                declarationSetNavList.NavItems.Add(declarationMethodItem);
            }
            DeclarationMethodItems = new NorrorelNavigationItemCollection
            {
                declarationSetNavList
            };
        }

        private Task LoadDeclarationIngredientsRows(NorrorelNavigationItemBase arg)
        {
            // The cast relies on CreateDeclarationMethodItems, which only creates
            // NorrorelNavigationItem instances.
            _selectedDeclarationMethodItem = (NorrorelNavigationItem)arg;
            DeclarationMethodFilter = _selectedDeclarationMethodItem.EntityId.HasValue
                ? new NorrorelFilter<IngredientDeclarationValue>(x => x.DeclarationMethodId, NorrorelFilterOperator.Equal, _selectedDeclarationMethodItem.EntityId)
                // use null any filter for default declaration-method, because the db.value is null
                : new NorrorelFilter<IngredientDeclarationValue>(x => x.DeclarationMethodId, NorrorelFilterOperator.IsNull);
            // Rebuilds the buttons and recomputes the total for the newly chosen method; the
            // recalculation also refreshes that item's state image.
            BuildDeclarationButtons();
            PercentageSum = CalculatePercentageSum();
            return Task.CompletedTask;
        }

        #endregion

        #region Declarations

        private NorrorelGridContext<IngredientDeclarationValue> CreateDeclarationContext()
        {
            // The helper is told the current set before it builds the grid.
            ViewModelHelper.UpdateSelectedDeclarationSet(NavigationContext.SelectedItem);
            // Categories are passed as a getter, so the grid uses the categories
            // OnSelectedIngredientChanged last stored.
            var dec = ViewModelHelper.CreateIngredientDeclarationContext(() => Categories, true);
            dec.GetField(x => x.Percentage).OnGridCellUserEdited = OnPercentageEdited;
            // The grid gets the entity's full declaration list and relies on DeclarationFilter to
            // narrow it to the selected type, set and method.
            dec.DynamicItems = () => Entity.Declaration;
            dec.DynamicFixedFilter = () => DeclarationFilter;
            // The Delete key removes the selected rows. The command is enabled while a row is
            // selected, and the button shows when CanRemoveDeclaration holds.
            dec.ContextMenuItems = new NorrorelMenuItemCollection
                {
                    new NorrorelMenuButton(BestmixToken.MsgBox_RemoveSelectedDeclarationIngredientsTitle, NorrorelImage.Delete,
                                        CommandBuilder.CreateAsync(RemoveDeclarationIngredients, () => DeclarationContext.SelectedItem != null, Key.Delete), () => CanRemoveDeclaration)
                };
            dec.ShowAutoFilterRow = true;
            dec.ImmediateUpdateRowPosition = true;
            dec.ShowSelectedOnFooter = false;
            dec.ShowTotalOnFooter = true;
            dec.SelectedItemChanged = OnSelectedIngredientChanged;
            dec.ShowEditorButtonsAlways = true;
            var layout = IngredientEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Declaration_IngredientsGrid);
            dec.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(layout);
            return dec;
        }

        private Task OnSelectedIngredientChanged(IngredientDeclarationValue arg)
        {
            if (arg != null)
            {
                // A null selection keeps the previous categories instead of clearing them.
                Categories = arg.DeclarationIngredient.Categories.ListObjects.Cast<ListDeclarationCategory>();
            }

            return Task.CompletedTask;
        }

        private Task OnPercentageEdited(RowCellValue arg)
        {
            // Recalculates before flagging, so the total and the state image follow the edited
            // cell.
            PercentageSum = CalculatePercentageSum();
            return SetPendingDeclarationGridChanges();
        }

        private async Task RemoveDeclarationIngredients()
        {
            // An empty selection returns without asking.
            if (DeclarationContext.SelectedItems?.Any() == false)
            {
                return;
            }

            var message = BestmixToken.MsgBox_RemoveSelectedDeclarationIngredientsInIngredient;
            var title = BestmixToken.MsgBox_RemoveSelectedDeclarationIngredientsTitle;
            if (DialogProvider.ShowMessageBox(this, message, title, MsgBoxButton.YesNo, MsgBoxImage.Question) == true)
            {
                // Rows are removed through the API by their Key values; locally the selection is
                // cleared, the total recomputed and the grid flagged as changed.
                await ApiClient.ExecuteFunction(ApiFunction.RemoveDeclarationIngredientsInIngredient, Entity,
                    new FunctionArgument().WithIntList(DeclarationContext.SelectedItems.Select(x => x.Key)));
                DeclarationContext.SelectedItems.Clear();
                PercentageSum = CalculatePercentageSum();
                await SetPendingDeclarationGridChanges();
            }
        }
        #endregion

        #region Buttons
        /// <summary>
        /// One plus button, whose selection callback adds the chosen declaration ingredients.
        /// </summary>
        private void BuildDeclarationButtons()
        {
            var buttons =
                new NorrorelMenuItemCollection
                {
                    ViewModelHelper.CreateIngredientDeclarationPlusButton(DeclarationIngredientsSelected),
                };
            DeclarationButtons = buttons;
        }

        /// <summary>
        /// The event-handler signature makes this async void, so callers cannot await it.
        /// Ingredients are added to the selected set and method; a null method id targets the
        /// default method.
        /// </summary>
        private async void DeclarationIngredientsSelected(object sender, EntitiesSelectedEventArgs args)
        {
            var arg = new AddSelectedDeclarationsToIngredientArg(
                args.Entities.Cast<ListDeclarationIngredient>(),
                NavigationContext.SelectedItem.Id,
                _selectedDeclarationMethodItem.EntityId);
            await ExecuteFunction(ApiFunction.AddSelectedDeclarationsToIngredient, Entity, arg);
            PercentageSum = CalculatePercentageSum();
            await SetPendingDeclarationGridChanges();
        }
        /// <summary>
        /// Called after grid edits, additions and removals and passed to the helper;
        /// SaveDeclaration proceeds only while this flag is set.
        /// </summary>
        private Task SetPendingDeclarationGridChanges()
        {
            IngredientEditViewModel.HasPendingDeclarationGridChanges = true;
            return Task.CompletedTask;
        }
        #endregion

        #region Hydration Factors
        /// <summary>
        /// Separate flag for the two hydration fields; SaveDeclaration does not read it.
        /// </summary>
        private Task SetPendingRehydrationFactorChanges()
        {
            IngredientEditViewModel.HasPendingRehydrationFactorsChanges = true;
            return Task.CompletedTask;
        }
        #endregion
    }
}
