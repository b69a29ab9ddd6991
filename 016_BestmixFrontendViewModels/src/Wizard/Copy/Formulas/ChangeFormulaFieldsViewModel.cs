/*
 * Drives one wizard page that edits the fields of a recipe or ration copy and then runs the copy
 * on finish. The caller supplies a FormulaCopyContext; the page keeps it and reads it everywhere.
 * On activation the page builds a FormulaIntermediateViewModel for the target entity. It can also
 * show a "copy without saving" checkbox, and a grid that maps the source's sub-recipes onto the
 * target's top-level sub-recipes. OnFinish validates the edits and checks product masters,
 * permissions and sub-recipe mappings in a fixed order, stopping at the first failure. ExecuteCopy
 * then runs any needed equations and picks one server function from the copy method and custom
 * copy type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Business.Equations;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Equations;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Microsoft.VisualStudio.Services.Common;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas
{
    /// <summary>
    /// Wizard page and finisher for copying a formula of type TFormula, which must derive from
    /// Formula and have a parameterless constructor. Most of its decisions branch on
    /// CopyContext.CopyMethod and CopyContext.CustomCopyType.
    /// </summary>
    public class ChangeFormulaFieldsViewModel<TFormula> : WizardPageViewModelBase, IWizardFinisher
        where TFormula : Formula, new()
    {
        /// <summary>
        /// Holds the source, target, backup entity, copy method and copy argument that every step
        /// of this page reads and mutates.
        /// </summary>
        private FormulaCopyContext<TFormula> _copyContext;
        public FormulaCopyContext<TFormula> CopyContext
        {
            get => _copyContext;
            set
            {
                if (Equals(_copyContext, value))
                {
                    return;
                }

                _copyContext = value;
                // The key and the finish button text both depend on the context, so bindings are
                // refreshed together with the context itself.
                this.OnPropertyChanged(x => x.CopyWithoutSavingUserSettingKey);
                this.OnPropertyChanged(x => x.FinishButtonText);
                this.OnPropertyChanged(x => x.CopyContext);
            }
        }
        
        /// <summary>
        /// Built once in the constructor from the copy method. It is null unless the copy is
        /// CopyToNewCustomerSpecific, and it is passed to the intermediate view model.
        /// </summary>
        private readonly NorrorelFilter<ListCustomer> _customerFilter;
        public sealed override NorrorelTranslateToken DisplayToken { get; }

        /// <summary>
        /// Nullable and tri-state. Only an explicit false makes the customer read-only for
        /// SaveAsCustomerSpecific; null or true does not.
        /// </summary>
        public Nullable<bool> ContainsOnlyCustomerBaseMaterials { get; }

        /// <summary>
        /// Recreated by InitializeIntermediateViewModel; it owns the form and parameter grid whose
        /// edits are validated and committed in OnFinish.
        /// </summary>
        private FormulaIntermediateViewModel<TFormula> _formulaIntermediate;
        public FormulaIntermediateViewModel<TFormula> FormulaIntermediate
        {
            get => _formulaIntermediate;
            set
            {
                if (Equals(_formulaIntermediate, value))
                {
                    return;
                }

                _formulaIntermediate = value;
                this.OnPropertyChanged(x => x.FormulaIntermediate);
            }
        }

        /// <summary>
        /// Mirrors the parameter grid's visibility after each initialization or template refresh.
        /// OnFinish commits pending grid edits only when this is true.
        /// </summary>
        private bool _isParametersVisible;
        public bool IsParametersVisible
        {
            get => _isParametersVisible;
            private set
            {
                if (_isParametersVisible == value)
                {
                    return;
                }

                _isParametersVisible = value;
                this.OnPropertyChanged(x => x.IsParametersVisible);
            }
        }

        public string CopyWithoutSavingUserSettingKey
        {
            // Non-null only when the source entity's mapped domain type is named "Recipe". A null
            // key means the constructor never loads the saved preference.
            get
            {
                return CopyContext?.SourceEntity.GetMappedDomainType().Name == "Recipe"
                    ? UserSettingKey.UserSettingsRecipe_CopyWithoutSaving.Name
                    : null;
            }
        }

        private bool _showOpenFormulaWithoutSavingContext;
        /// <summary>
        /// True only for a plain copy-to-existing of a recipe list object; see
        /// ShowOpenFormulaWithoutSaving. It also gates whether the preference is saved in
        /// OnDeactivated.
        /// </summary>
        public bool ShowOpenFormulaWithoutSavingContext
        {
            get => _showOpenFormulaWithoutSavingContext;
            private set
            {
                if (_showOpenFormulaWithoutSavingContext == value)
                {
                    return;
                }

                _showOpenFormulaWithoutSavingContext = value;
                this.OnPropertyChanged(x => x.ShowOpenFormulaWithoutSavingContext);
            }
        }

        private bool _copyWithoutSaving;
        /// <summary>
        /// Bound to the checkbox in OpenFormulaWithoutSavingContext. Changing it switches
        /// FinishButtonText to the "copy without saving" label.
        /// </summary>
        public bool CopyWithoutSaving
        {
            get => _copyWithoutSaving;
            set
            {
                if (_copyWithoutSaving == value)
                {
                    return;
                }

                _copyWithoutSaving = value;
                this.OnPropertyChanged(x => x.FinishButtonText);
                this.OnPropertyChanged(x => x.CopyWithoutSaving);
            }
        }

        /// <summary>
        /// Form context whose entity is this view model itself, so the checkbox reads and writes
        /// CopyWithoutSaving directly.
        /// </summary>
        private NorrorelFormContext<ChangeFormulaFieldsViewModel<TFormula>> _openFormulaWithoutSavingContext;
        public NorrorelFormContext<ChangeFormulaFieldsViewModel<TFormula>> OpenFormulaWithoutSavingContext
        {
            get => _openFormulaWithoutSavingContext;
            private set
            {
                if (Equals(_openFormulaWithoutSavingContext, value))
                {
                    return;
                }

                _openFormulaWithoutSavingContext = value;
                this.OnPropertyChanged(x =>
                    x.OpenFormulaWithoutSavingContext);
            }
        }

        private bool _isSubRecipesGridVisible;
        /// <summary>
        /// Set in OnActivated: true only for CopyToExisting combined with
        /// RecipeCopyToExistingWithUpdatingSubRecipes. The grid and the row checks in OnFinish
        /// depend on that same case.
        /// </summary>
        public bool IsSubRecipesGridVisible
        {
            get => _isSubRecipesGridVisible;
            private set
            {
                if (_isSubRecipesGridVisible == value)
                {
                    return;
                }

                _isSubRecipesGridVisible = value;
                this.OnPropertyChanged(x => x.IsSubRecipesGridVisible);
            }
        }

        private NorrorelGridContext<SubRecipeToExistingRow> _subRecipesGridContext;
        public NorrorelGridContext<SubRecipeToExistingRow> SubRecipesGridContext
        {
            get => _subRecipesGridContext;
            private set
            {
                if (Equals(_subRecipesGridContext, value))
                {
                    return;
                }

                _subRecipesGridContext = value;
                this.OnPropertyChanged(x => x.SubRecipesGridContext);
            }
        }

        private NorrorelObservableCollection<SubRecipeToExistingRow> _subRecipeToExistingRows;
        /// <summary>
        /// One row per sub-recipe of the target entity's material constraints. Each row records the
        /// chosen existing target and the validation flags that OnFinish checks.
        /// </summary>
        public NorrorelObservableCollection<SubRecipeToExistingRow> SubRecipeToExistingRows
        {
            get => _subRecipeToExistingRows;
            set
            {
                if (Equals(_subRecipeToExistingRows, value))
                {
                    return;
                }

                _subRecipeToExistingRows = value;
                this.OnPropertyChanged(x => x.SubRecipeToExistingRows);
            }
        }

        private List<ListRecipe> _topLevelTargetSubRecipes;
        /// <summary>
        /// Candidate existing sub-recipes. These are the target's top-level sub-recipes whose
        /// AllowUpdateAsSubDuringCopy is true, and they also feed the lookup filter in the grid.
        /// </summary>
        public List<ListRecipe> TopLevelTargetSubRecipes
        {
            get => _topLevelTargetSubRecipes;
            set
            {
                if (Equals(_topLevelTargetSubRecipes, value))
                {
                    return;
                }

                _topLevelTargetSubRecipes = value;
                this.OnPropertyChanged(x => x.TopLevelTargetSubRecipes);
            }
        }

        /// <summary>
        /// Cached from CopyContext.IsCustomerSpecific before IsCustomerReadOnly runs, which reads
        /// this field.
        /// </summary>
        private bool _isCustomerSpecific;
        private readonly ApplicationSettings _applicationSettings;

        /// <summary>
        /// Filled by the reason-for-change dialog in OnFinish and copied onto the recipe before
        /// saving.
        /// </summary>
        public AuditTrailReasonForChange ReasonForChange;
        
        public ChangeFormulaFieldsViewModel(FormulaCopyContext<TFormula> copyContext, NorrorelTranslateToken headerToken = null
        , Nullable<bool> containsOnlyCustomerBaseMaterials = default)
        {
            // The context must be assigned first, because GetCustomerFilter,
            // ShowOpenFormulaWithoutSaving and CopyWithoutSavingUserSettingKey all read it.
            CopyContext = copyContext;
            ContainsOnlyCustomerBaseMaterials = containsOnlyCustomerBaseMaterials;
            _customerFilter = GetCustomerFilter();
            DisplayToken = NorrorelDomainType.GetByType<TFormula>().TranslateToken;
            // An explicit header token wins. Otherwise CopyToNew gets the "new entity" label and
            // CopyToExisting the "existing entity" label, each filled with the lower-cased domain
            // type token. Any other copy method leaves Header null.
            Header = headerToken
                     ?? (copyContext.CopyMethod == CopyMethod.CopyToNew
                         ? BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken)
                         : copyContext.CopyMethod == CopyMethod.CopyToExisting
                             ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken)
                             : null);

            ReasonForChange = new AuditTrailReasonForChange();
            _applicationSettings = new ApplicationSettings(ClientContext);
            ShowOpenFormulaWithoutSavingContext = ShowOpenFormulaWithoutSaving();
            // The saved preference is read only for recipe sources. For any other source the
            // setting stays null, which SetCopyWithoutSaving treats as false.
            if (CopyWithoutSavingUserSettingKey != null)
            {
                _copyWithoutSavingUserSetting = UserSettingsService.Data.GetValueForKey(CopyWithoutSavingUserSettingKey).FromJson<bool?>();
            }
            SetCopyWithoutSaving();
        }

        /// <summary>
        /// Applies the remembered checkbox choice, but only when the checkbox is shown at all.
        /// </summary>
        private void SetCopyWithoutSaving()
        {
            if (ShowOpenFormulaWithoutSavingContext)
            {
                if (_copyWithoutSavingUserSetting??false)
                {
                    // A chained assignment sets three flags to true: the page property, the
                    // context's OpenWithoutSaving, and the argument's
                    // IsSaveAfterOpenWithoutSaving. The cast requires CopyArgument to be a
                    // CopyFormulaArgument.
                    CopyWithoutSaving = CopyContext.OpenWithoutSaving = ((CopyFormulaArgument)CopyContext.CopyArgument).IsSaveAfterOpenWithoutSaving= true;
                }
                else
                {
                    // Only the page property is cleared here; the context and argument flags keep
                    // their current values.
                    CopyWithoutSaving = false;
                }
                this.NotifyOfPropertyChange("FinishButtonText");
            }
        }

        private bool ShowOpenFormulaWithoutSaving()
        {
            // All three must hold. For example, a CopyToExisting with CustomCopyType.None from a
            // ListRecipe shows the checkbox, while the same copy from a ration list object or with
            // a custom type does not.
            return CopyContext.CopyMethod == CopyMethod.CopyToExisting
                   && CopyContext.CustomCopyType == CustomCopyType.None
                   && CopyContext.SourceEntity is ListRecipe;
        }

        private NorrorelFilter<ListCustomer> GetCustomerFilter()
        {
            // For customer-specific copies the customer lookup excludes the entry with Id -1.
            // Every other copy method uses no filter.
            if (CopyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
            {
                return new NorrorelFilter<ListCustomer>(x => x.Id, NorrorelFilterOperator.NotEquals, -1);
            }

            return null;
        }

        private void CreateOpenFormulaWithoutSavingContext()
        {
            // The form context is created without an entity and then pointed at this page, so the
            // checkbox binding reads CopyWithoutSaving from here.
            var context = new NorrorelFormContext<ChangeFormulaFieldsViewModel<TFormula>>(null);

            context.AddFieldCheckBox(BestmixToken.UiLabel_CopyRecipeWithoutSaving, entity => entity.CopyWithoutSaving, OnChangeCopyWithoutSaving);
            context.Entity = this;
            OpenFormulaWithoutSavingContext = context;
        }

        /// <summary>
        /// Keeps four things in step with the checkbox: the context's OpenWithoutSaving, the
        /// argument's IsSaveAfterOpenWithoutSaving, the page property, and the remembered setting
        /// that OnDeactivated writes back.
        /// </summary>
        private Task OnChangeCopyWithoutSaving(bool arg)
        {
            CopyContext.OpenWithoutSaving = ((CopyFormulaArgument)CopyContext.CopyArgument).IsSaveAfterOpenWithoutSaving = arg;
            CopyWithoutSaving = arg;
            _copyWithoutSavingUserSetting = arg;
            // The wizard caches the finish text, so it is asked to refresh the text in addition to
            // the property notification.
            Wizard.RefreshFinishButtonText(this);
            this.NotifyOfPropertyChange("FinishButtonText");
            return Task.CompletedTask;
        }

        private async Task InitializeIntermediateViewModel()
        {
            // Must be cached before IsCustomerReadOnly is called, because that method branches on
            // this field.
            _isCustomerSpecific = CopyContext.IsCustomerSpecific;
            bool isCustomerReadOnly = IsCustomerReadOnly();
            FormulaIntermediate = new FormulaIntermediateViewModel<TFormula>(CopyContext.TargetEntity, this, _customerFilter, false, isCustomerReadOnly, _isCustomerSpecific);
            // The fourth flag tells the intermediate whether this is a copy to an existing entity.
            // The copy argument is passed only when it is a CopyRecipeArgument; otherwise null is
            // passed.
            await FormulaIntermediate.Initialize(false, true, false, CopyContext.CopyMethod == CopyMethod.CopyToExisting, CopyContext.CopyArgument as CopyRecipeArgument);
            IsParametersVisible = FormulaIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible;

            if (FormulaIntermediate.Entity is ISupportsAutogeneratedCode supportsAutogeneratedCode)
            {
                supportsAutogeneratedCode.InitialCode = CopyContext.BackupEntity.Code;
            }
        }

        /// <summary>
        /// Returns true as soon as one rule matches, checked in this order: the context forces it,
        /// CopyToNew, cluster-to-existing, recipe-to-ration with a real customer, or a
        /// customer-specific working data set, or a save-as-customer-specific copy with
        /// non-customer materials.
        /// </summary>
        private bool IsCustomerReadOnly()
        {
            if (CopyContext.CustomerIsReadOnly)
            {
                return true;
            }

            if (CopyContext.CopyMethod == CopyMethod.CopyToNew)
            {
                return true;
            }

            if (CopyContext.CustomCopyType == CustomCopyType.CopyClusterToExisting)
            {
                return true;
            }

            // A recipe-to-ration copy locks the customer only when the target already has one. For
            // example, CustomerId 7 returns true, while 0 or -1 falls through to the later rules.
            if (CopyContext.CustomCopyType == CustomCopyType.CopyRecipeToRation
                && CopyContext.TargetEntity.CustomerId != -1 && CopyContext.TargetEntity.CustomerId != 0)
            {
                return true;
            }

            // For customer-specific copies, a working data set with CustomerId above -1 locks the
            // customer for both CopyToNewCustomerSpecific and SaveAsCustomerSpecific.
            if (_isCustomerSpecific)
            {
                var workingDataset = new WorkingDataSet(ClientContext);
                if (workingDataset.CustomerId > -1)
                {
                    if (CopyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific || CopyContext.CopyMethod == CopyMethod.SaveAsCustomerSpecific)
                    {
                        return true;
                    }
                }
            }

            // Only an explicit false counts. A null ContainsOnlyCustomerBaseMaterials leaves the
            // customer editable for SaveAsCustomerSpecific.
            if (CopyContext.CopyMethod == CopyMethod.SaveAsCustomerSpecific && ContainsOnlyCustomerBaseMaterials == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on each activation. It rebuilds the intermediate, re-applies the checkbox state,
        /// and may re-apply the template when earlier pages changed something. It also fetches the
        /// sub-recipe targets when that grid is needed.
        /// </summary>
        public override async Task OnActivated()
        {
            IsParametersVisible = false;
            await base.OnInitialized();
            await InitializeIntermediateViewModel();

            // Recomputed here because the context may have changed on earlier wizard pages since
            // the constructor ran.
            ShowOpenFormulaWithoutSavingContext = ShowOpenFormulaWithoutSaving();
            SetCopyWithoutSaving();

            if (ShowOpenFormulaWithoutSavingContext)
            {
                CreateOpenFormulaWithoutSavingContext();
            }

            // The target must already carry a formula template by this point; otherwise activation
            // stops with an InvalidOperationException.
            if (CopyContext.TargetEntity.FormulaTemplate == null)
            {
                throw new InvalidOperationException("FormulaTemplate should be set before FormulaIntermediate can be shown");
            }

            // Builds the intermediate a second time when its entity id no longer matches the
            // target's id, and always for selective copies.
            if (FormulaIntermediate?.Entity?.Id != CopyContext.TargetEntity.Id || CopyContext.IsSelectiveCopy)
            {
                await InitializeIntermediateViewModel();
            }

            // Pending changes from earlier pages make the page re-apply the target's template
            // through the shared function and then refresh the intermediate. This is skipped for
            // CopyToExisting, and clearing the flag keeps it from repeating on the next
            // activation.
            if (HasPendingChanges
                && FormulaIntermediate != null
                && CopyContext.CopyMethod != CopyMethod.CopyToExisting)
            {
                await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetTemplate, CopyContext.TargetEntity,
                    new FormulaSetTemplateArg(CopyContext.TargetEntity.TemplateId, true));
                await FormulaIntermediate.RefreshTemplate();
                IsParametersVisible = FormulaIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible;
                if (CopyContext.TargetEntity is Recipe recipe)
                {
                    // A recipe's copy-to-new-version flag is pushed into the intermediate after
                    // the refresh.
                    FormulaIntermediate.IsCopyToNewVersion = recipe.IsCopyToNewVersion;
                }

                HasPendingChanges = false;
            }

            IsSubRecipesGridVisible = CopyContext.CopyMethod == CopyMethod.CopyToExisting
                                      && CopyContext.CustomCopyType == CustomCopyType.RecipeCopyToExistingWithUpdatingSubRecipes;
            if (IsSubRecipesGridVisible)
            {
                // The server returns the ids of the target recipe's top-level sub-recipes. These
                // ids are then matched against the full recipe list to get list objects.
                var topLevelTargetSubRecipeIds = await ApiClient.ExecuteTypedFunction<int, List<int>>(ApiFunction.RecipeGetTopLevelSubRecipes, new Recipe(), CopyContext.TargetEntity.Id);
                List<int> topLevelTargetSubRecipes = topLevelTargetSubRecipeIds.ToList();
                var targetRecipes = await ApiClient.GetListObjects<ListRecipe>();
                // A null AllowUpdateAsSubDuringCopy counts as not allowed, so those recipes are
                // never offered as targets.
                this.TopLevelTargetSubRecipes = targetRecipes.Where(x => topLevelTargetSubRecipes.Contains(x.Id) && (x.AllowUpdateAsSubDuringCopy ?? false)).ToList();
                // Security is filled on the candidate targets before the rows are prepared and
                // validated against Create permission.
                Permissions.FillSecurity(TopLevelTargetSubRecipes);

                PrepareSubRecipeDataRows();
                CreateSubRecipesGrid();
            }
        }

        /// <summary>
        /// Builds one row per recipe constraint of the target entity, with every row selected, and
        /// then validates each row against its current target.
        /// </summary>
        private void PrepareSubRecipeDataRows()
        {
            var sourceSubRecipeIds= (CopyContext.TargetEntity as Recipe).MaterialConstraints.Where(x=>x.IsRecipe).Select(x=>x.Material).Cast<ListRecipe>().ToList();// because the a lookup grid does not support interfaces.
            // A target is preselected only in the one-to-one case. For example, one source and one
            // candidate pairs them. Two sources and one candidate, or one source and two
            // candidates, leave every target empty.
            if(sourceSubRecipeIds.Count==1 && TopLevelTargetSubRecipes.Count==1)
            {
                SubRecipeToExistingRows = new NorrorelObservableCollection<SubRecipeToExistingRow>(
                    // preselect only when one target is available
                    sourceSubRecipeIds.Select(x => new SubRecipeToExistingRow(x.Id)
                        {
                            IsSelected = true, TargetSubRecipeId = TopLevelTargetSubRecipes.Single().Id
                        })
                        .ToList());
            }
            else
            {
                SubRecipeToExistingRows = new NorrorelObservableCollection<SubRecipeToExistingRow>(
                 sourceSubRecipeIds.Select(x => new SubRecipeToExistingRow(x.Id) { IsSelected = true }).ToList());
            }
            
            // Runs the same checks as a user selection would, so the flags shown by Decorating are
            // set before the grid first renders.
            SubRecipeToExistingRows.ForEach(x=>ValidateRow(x, x.TargetSubRecipe));
        }

        /// <summary>
        /// Shows the source sub-recipe's details as read-only labels. The status and version
        /// columns appear only when the application settings enable them. A lookup column chooses
        /// the existing sub-recipe to copy into.
        /// </summary>
        private void CreateSubRecipesGrid()
        {
            var context = new NorrorelGridContext<SubRecipeToExistingRow>();
            context.AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.IsSelected, onGridCellUserEdited: OnSelectedIsEdited);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.SourceSubRecipe.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.SourceSubRecipe.DescriptionOrNoDescription);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.SourceSubRecipe.ExtendedDescriptionText).WithIsVisible(false);
            context.AddFieldLabel(BestmixDomainType.Site.TranslateToken, x => x.SourceSubRecipe.Site.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixDomainType.Customer.TranslateToken, x => x.SourceSubRecipe.Customer.DescriptionOrNoDescription);
            if(_applicationSettings.UseRecipeStatuses)
            {
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.SourceSubRecipe.Status.DescriptionOrNoDescription);
            }

            if(_applicationSettings.UseRecipeVersions)
            {
                context.AddFieldNumeric(NorrorelTranslateToken.Field_Version, x => x.SourceSubRecipe.DisplayVersion);
            }

            context.AddFieldLabel(BestmixDomainType.AnimalType.TranslateToken, x => x.SourceSubRecipe.AnimalType.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixDomainType.Article.TranslateToken, x => x.SourceSubRecipe.ArticleCode).WithIsVisible(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, x => x.SourceSubRecipe.ArticleDescription).WithIsVisible(false);
            // The lookup offers only the candidate targets; their ids are passed as strings to an
            // In filter.
            var listRecipeFilter= new NorrorelFilter<ListRecipe>(x => x.Id, NorrorelFilterOperator.In, TopLevelTargetSubRecipes.Select(x=>x.Id.ToString()).ToList());
            // The lookup allows clearing, decorates invalid rows, and becomes read-only per row
            // through the row's IsReadOnly. Each selection runs OnTargetSubRecipeSelected.
            context.AddFieldForeignKeyLookup(this, BestmixToken.Field_SubRecipeToCopyTo, x => x.TargetSubRecipe,
                    () => TopLevelTargetSubRecipes, listRecipeFilter, null, onSelectItemChanged: OnTargetSubRecipeSelected)
                .WithAllowNullInput(true)
                .WithShowClearButton(true)
                .WithDecorator(Decorating)
                .WithDynamicIsReadonly<SubRecipeToExistingRow>(x => x.IsReadOnly)
                .ShowSelectFromList = true;
            // The grid reads the collection through a delegate, so replacing
            // SubRecipeToExistingRows is picked up without rebuilding the context.
            context.DynamicItems = ()=> SubRecipeToExistingRows;
            SubRecipesGridContext = context;
        }

        /// <summary>
        /// Unticking a row clears its target through the same path as a lookup change, which also
        /// resets its validation flags. Ticking a row leaves it unchanged.
        /// </summary>
        private async Task OnSelectedIsEdited(RowCellValue rowCell)
        {
            SubRecipeToExistingRow row = rowCell.CurrentRow.Cast<SubRecipeToExistingRow>();
            if (!row.IsSelected)
            {
                await OnTargetSubRecipeSelected(row, null);
            }
        }

        /// <summary>
        /// Marks a row's cell light red with a cancel image when the row reports itself invalid;
        /// valid rows get no decoration.
        /// </summary>
        private NorrorelGridCellDecoration Decorating(RowCellValue rowCell)
        {
            var row = rowCell.CurrentRow.Cast<SubRecipeToExistingRow>();
            if (!row.IsValid)
            {
                return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel);
            }
            return null;
        }

        /// <summary>
        /// Validation runs before the early return, so re-selecting the same target still
        /// re-evaluates the flags against the other rows' current choices.
        /// </summary>
        private Task OnTargetSubRecipeSelected(SubRecipeToExistingRow row, ListRecipe targetRecipe)
        {
            ValidateRow(row, targetRecipe);
            if (row.TargetSubRecipeId == targetRecipe?.Id)
            {
                return Task.CompletedTask;
            }
            row.TargetSubRecipeId = targetRecipe?.Id;
            // The row is told that its computed TargetSubRecipe changed, because only its id was
            // assigned.
            row.NotifyOfPropertyChange(nameof(SubRecipeToExistingRow.TargetSubRecipe));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets three problem flags on the row, and the local isValid is set true when any of them
        /// trips. The checks are a sub-type mismatch, missing Create permission on a selected row's
        /// target, and another selected row already using the same target. When none trips,
        /// including a null target, all three flags are cleared.
        /// </summary>
        private void ValidateRow(SubRecipeToExistingRow row, ListRecipe targetRecipe)
        {
            bool isValid = false;

            if (targetRecipe != null)
            {
                if (row.SourceSubRecipe.DomainSubTypeName != targetRecipe.DomainSubTypeName)
                {
                    row.DifferentSubTypeBetweenSourceAndTarget = isValid = true;
                }
            }
            if (row.IsSelected && targetRecipe != null && !Permissions.HasDataPermission(targetRecipe, EntityPermission.Create))
            {
                row.NoUpdateRightsOnTargetRecipe = isValid = true;
            }

            if (targetRecipe != null)
            {
                // Duplicates count only among other selected rows. For example, rows A and B both
                // selected and both pointing at id 12 flag the row being validated. The same holds
                // if B is unselected.
                if (SubRecipeToExistingRows.Any(x => x != row && x.IsSelected && x.TargetSubRecipeId == targetRecipe?.Id))
                {
                    row.DuplicateTargetRecipeRow = isValid = true;
                }
            }

            if (!isValid)
            {
                row.NoUpdateRightsOnTargetRecipe = row.DuplicateTargetRecipeRow = row.DifferentSubTypeBetweenSourceAndTarget = false;
            }
        }

        /// <summary>
        /// Validates the intermediate, then turns target field errors into wizard errors. For
        /// recipes it also checks that the template permits product master creation; a failure adds
        /// an error naming the template code and description.
        /// </summary>
        private async Task<bool> PerformLocalValidation()
        {
            await FormulaIntermediate.Validate();

            if (CopyContext.TargetEntity.FieldErrors.HasErrors())
            {
                var errorsToDisplay = FieldErrorWizardHelper.GetErrorsToDisplay(CopyContext.TargetEntity);
                Errors.AddRange(errorsToDisplay);
                return false;
            }

            if (CopyContext.TargetEntity is Recipe recipe
                && !RecipeProductMasterValidationHelper.ValidateProductMasterCreation(recipe.TemplateId, Permissions,
                    _applicationSettings))
            {
                Errors.Add(BestmixToken.ErrMsg_MissingFieldsForRecipeTemplate.WithParams(recipe.FormulaTemplate.Code,
                    recipe.FormulaTemplate.DescriptionOrNoDescription));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the checks in this order, and any failure stops the finish and returns false:
        /// validation or code generation, field errors, product masters, the customer-specific
        /// product check, the reason-for-change dialog, update permission, and the sub-recipe row
        /// flags. Only then does it execute the copy.
        /// </summary>
        public async Task<bool> OnFinish()
        {
            Errors.Clear();
            if (IsParametersVisible)
            {
                // Commits a parameter cell still in edit, so its value is part of the entity that
                // gets validated and copied.
                FormulaIntermediate.IntermediateParameterGridViewModel.ParameterGridContext.CommitEditing();
            }

            if (FormulaIntermediate.Entity is ISupportsAutogeneratedCode supportsAutoGeneration &&
                supportsAutoGeneration.IsAutoGenerationSelected)
            {
                // The code field's binding reset is passed along so the helper can reset remote
                // code validation. The reset is null when the form has no Code field.
                var remoteValidationReset = FormulaIntermediate.FormContext.GetField(x => x.Code)?.ResetBinding;

                if (!await CodeGenerationHelper.HandleCodeGenerationAndValidation(supportsAutoGeneration, ClientContext, PerformLocalValidation, remoteValidationReset))
                {
                    return false;
                }
            }
            else if (!await PerformLocalValidation())
            {
                return false;
            }
            else
            {
                // The code origin is set only on the non-generated path, after local validation
                // has succeeded.
                CodeGenerationHelper.TrySetCodeOrigin(FormulaIntermediate.Entity, ClientContext);
            }
            

            // Checked again because the code generation path may leave field errors that the
            // helper did not report by returning false.
            if (CopyContext.TargetEntity.FieldErrors.HasErrors())
            {
                var errorsToDisplay = FieldErrorWizardHelper.GetErrorsToDisplay(CopyContext.TargetEntity);
                Errors.AddRange(errorsToDisplay);
                return false;
            }
            
            var recipe = CopyContext.TargetEntity as Recipe;
            // The product master check applies to recipes not copied to a new version. Selective
            // copies are checked only when the ProductMasters selection item is ticked.
            if (recipe != null && !recipe.IsCopyToNewVersion
                && (!CopyContext.IsSelectiveCopy
                    || (CopyContext.IsSelectiveCopy
                        && CopyContext.FormulaSelectionItems.FirstOrDefault(x =>
                                x.FormulaSelectionItemName
                                == BestmixFormulaSelectionItem.ProductMasters.Name)?.IsSelected == true)))
            {
                if (!await new ProductMasterCopyPermissionsViewModelHelper(this).CheckProductMasterForCopy(CopyContext as FormulaCopyContext<Recipe>))
                {
                    return false;
                }
            }
            
            if (CopyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
            {
                // For customer-specific copies a false result from the server check shows a
                // message box and cancels the finish, instead of adding a page error.
                var result = await this.ExecuteSharedFunction<TFormula>(SharedFunction.FormulaCheckProductMasters, CopyContext.TargetEntity, new FunctionArgument());
                if (result.Result.Bool == false)
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CopyNotPossibleBecauseProductMasterDoesNotExistOrHasNoActiveProduct, BestmixToken.UiLabel_CopyEntity.WithParamsToLower(NorrorelDomainType.GetByType<TFormula>().TranslateToken.TokenTranslatedValue));
                    return false;
                }
            }

            // The reason-for-change dialog is skipped when opening without saving. A false dialog
            // result cancels the finish; any other result copies the entered reason onto the
            // recipe.
            if (!CopyContext.OpenWithoutSaving && recipe != null && _applicationSettings.RecipeAuditTrailAskReasonForChange)
            {
                var wrappable = new ReasonForChangeViewModel(ReasonForChange);
                var result = await DialogProvider.ShowDialog(wrappable, this);
                if (result==false)
                {
                    return false;
                }

                recipe.ReasonForChange = ReasonForChange.ReasonForChange;
            }

            // Copying into an existing entity also requires Update permission on the target.
            if (CopyContext.CopyMethod == CopyMethod.CopyToExisting && !Permissions.HasDataPermission(CopyContext.TargetEntity, EntityPermission.Update, false))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_YouCannotCopyBecauseYouHaveInsufficientPermission, BestmixToken.UiLabel_CopyEntity.WithParamsToLower(NorrorelDomainType.GetByType<TFormula>().TranslateToken.TokenTranslatedValue));
                return false;
            }

            // The row flags are checked in a fixed order, permission, duplicate target, then
            // sub-type, so only the first failing kind is reported.
            if (CopyContext.CustomCopyType == CustomCopyType.RecipeCopyToExistingWithUpdatingSubRecipes)
            {
                if (SubRecipeToExistingRows.Any(x=>x.NoUpdateRightsOnTargetRecipe))
                {
                    Errors.Add(BestmixToken.ErrMsg_YouCannotCopyBecauseYouHaveInsufficientPermissionForOneOrMoreOfTheSelectedSubRecipes);
                    return false;
                }
                if (SubRecipeToExistingRows.Any(x=>x.DuplicateTargetRecipeRow))
                {
                    Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectUniqueSubRecipesToCopyToForEachSelectedRow);
                    return false;
                }
                if (SubRecipeToExistingRows.Any(x=>x.DifferentSubTypeBetweenSourceAndTarget))
                {
                    Errors.Add(BestmixToken.ErrMsg_YouCannotCopyBecauseSubRecipesToCopyHaveDifferentRecipeTypeThanOriginalSubRecipes);
                    return false;
                }
            }

            // A failed copy adds its failure reason to Errors when the server supplies one;
            // otherwise it just returns false.
            var response = await ExecuteCopy();
            if (!response.Success)
            {
                if (response.ReasonFailure != null)
                {
                    Errors.Add((NorrorelTranslateToken) response.ReasonFailure);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Equations run first, and a failed equation response is returned as the copy result. A
        /// null response means no equation ran and the copy continues.
        /// </summary>
        protected async Task<FunctionResponse> ExecuteCopy()
        {
            var equationResponse = await RunEquationsWhenNeeded(CopyContext.TargetEntity);
            if (equationResponse != null && !equationResponse.Success)
            {
                return equationResponse;
            }

            // Opening without saving succeeds here without any server save of the copy.
            if (CopyContext.OpenWithoutSaving)
            {
                return new FunctionResponse { Success = true};
            }
            
            // Selective copies send the source id and the chosen selection items. The second
            // constructor argument is 0, and the last flag marks recipe-to-ration copies.
            if (CopyContext.IsSelectiveCopy)
            {
                if (CopyContext.CustomCopyType == CustomCopyType.CopyRecipeToRation)
                {
                    if (CopyContext.CopyMethod == CopyMethod.CopyToNew)
                    {
                        // Ration defaults are set on the target only for selective
                        // recipe-to-ration copies to a new entity, but the selection items are
                        // enriched for every selective recipe-to-ration copy.
                        await ExecuteSharedFunction<TFormula>(SharedFunction.SetValuesWhenCopyToRation, CopyContext.TargetEntity, null);
                    }
                    SelectiveFormulaCopyHelper<TFormula>.EnrichCopyArgumentForCopyRecipeToRation(CopyContext.FormulaSelectionItems);
                }
                var copyArg = new FormulaSelectiveCopyArg(CopyContext.SourceEntity.Id, 0, CopyContext.FormulaSelectionItems, CopyContext.CustomCopyType == CustomCopyType.CopyRecipeToRation);

                if (CopyContext.CopyMethod == CopyMethod.CopyToNew)
                {
                    if (CopyContext.CustomCopyType == CustomCopyType.RecipeCopyCustomerSpecificClusterToNewGeneral)
                    {
                        return await ExecuteCopyCustomerSpecificToNewGeneral(true);
                    }

                    return await ExecuteFunction(ApiFunction.FormulaCopySelectiveToNew, CopyContext.TargetEntity, new FunctionArgument().WithJsonObject(copyArg));
                }

                if (CopyContext.CopyMethod == CopyMethod.CopyToExisting)
                {
                    return await ExecuteFunction(ApiFunction.FormulaSaveCopyWithCopyArgument, CopyContext.TargetEntity, new FunctionArgument().WithInt(CopyContext.SourceEntity.Id)
                            .WithJsonObject(GenericCopyArgument.Create(CopyContext.CopyArgument, CopyContext.CopyArgumentTypeJson)));
                }

                // Any other copy method reaches this branch, which uses the same selective-to-new
                // function with an extra true flag.
                return await ExecuteFunction(ApiFunction.FormulaCopySelectiveToNew, CopyContext.TargetEntity, new FunctionArgument().WithJsonObject(copyArg).WithBool(true));
            }

            // Non-selective copies branch on the custom copy type; CustomCopyType.None and any
            // other unlisted type fall to the default case.
            switch (CopyContext.CustomCopyType)
            {
                case CustomCopyType.CopyRecipeToRation:
                    await ExecuteSharedFunction<TFormula>(SharedFunction.SetValuesWhenCopyToRation, CopyContext.TargetEntity, null);
                    var copyRationArg = new CopyRationArgument { IsCopyRecipeToRation = true };
                    return await ExecuteFunction(ApiFunction.FormulaSaveCopyWithCopyArgument, CopyContext.TargetEntity, new FunctionArgument().WithInt(CopyContext.SourceEntity.Id)
                        .WithJsonObject(GenericCopyArgument.Create(copyRationArg)));
                case CustomCopyType.CopyClusterToExisting:
                    // Cluster copies pass the source id, the target recipe and the target id in
                    // one argument, and execute against a new Recipe instance.
                    var copyClusterArg = new FormulaCopyClusterToExistingArg(CopyContext.SourceEntity.Id, CopyContext.TargetEntity as Recipe, CopyContext.TargetEntity.Id);

                    return await ExecuteFunction(ApiFunction.FormulaCopyClusterToExisting, new Recipe(), copyClusterArg);
                case CustomCopyType.RecipeCopyCustomerSpecificClusterToNewGeneral:
                    return await ExecuteCopyCustomerSpecificToNewGeneral(false);
                case CustomCopyType.RecipeCopyToExistingWithUpdatingSubRecipes:
                    // Sends the source id, the target recipe and all sub-recipe rows, including
                    // unselected ones, together with the copy argument when it is a
                    // CopyRecipeArgument.
                    var copyWithSubRecipesArg = new RecipeCopyToExistingWithSelectedSubRecipesArg(CopyContext.SourceEntity.Id, CopyContext.TargetEntity as Recipe, SubRecipeToExistingRows.ToList(), CopyContext.CopyArgument as CopyRecipeArgument);
                    return await ApiClient.ExecuteTypedFunction<RecipeCopyToExistingWithSelectedSubRecipesArg, FunctionResponse>(ApiFunction.RecipeCopyToExistingWithSelectedSubRecipes, new Recipe(), copyWithSubRecipesArg);
                default:
                    // A customer-specific copy uses the specific-to-specific function only when
                    // the source belongs to a customer other than the target's and the source's
                    // customer is not -1. For example, source 5 and target 8 qualify, while source
                    // -1 or source 8 use the plain SaveCopy.
                    if (CopyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific
                        && ((Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId)CopyContext.SourceEntity).CustomerId != CopyContext.TargetEntity.CustomerId
                        && ((Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId)CopyContext.SourceEntity).CustomerId != -1)
                    {
                        return await ExecuteFunction(ApiFunction.FormulaCopyCustomerSpecificToNewSpecific, CopyContext.TargetEntity,
                            new FunctionArgument().WithInt(CopyContext.SourceEntity.Id).
                                WithJsonObject(
                                    GenericCopyArgument.Create(CopyContext.CopyArgument,
                                        CopyContext.CopyArgumentTypeJson)));
                    }

                    return await ExecuteFunction(NorrorelApiFunction.SaveCopy, CopyContext.TargetEntity,
                        new FunctionArgument().WithInt(CopyContext.SourceEntity.Id).WithJsonObject(
                            GenericCopyArgument.Create(CopyContext.CopyArgument, CopyContext.CopyArgumentTypeJson)));
            }
        }

        /// <summary>
        /// Runs the cluster copy and parses its JSON result. It then reports any per-recipe
        /// warnings in a single message box and turns the result into a FunctionResponse.
        /// </summary>
        private async Task<FunctionResponse> ExecuteCopyCustomerSpecificToNewGeneral(bool isSelectiveCopy)
        {
            // The selection items are sent only when isSelectiveCopy is true. The cast requires
            // the copy argument to be a CopyRecipeArgument.
            var copyClusterArg = new RecipeCopyCustomerSpecificClusterToNewGeneralArg(CopyContext.SourceEntity.Id,
                isSelectiveCopy, (CopyContext.CopyArgument as CopyRecipeArgument).IsCopyToNewVersion, isSelectiveCopy? CopyContext.FormulaSelectionItems : null);

            var response = await ExecuteFunction(ApiFunction.RecipeCopyCustomerSpecificClusterToNewGeneral,
                CopyContext.TargetEntity, copyClusterArg);
            if (!response.Success)
            {
                return response;
            }
            // A missing Json result is reported as a failed copy.
            RecipeCopyCustomerSpecificToNewGeneralResult result = response.Result.Json
                .FromJson<RecipeCopyCustomerSpecificToNewGeneralResult>();
            // A missing or empty result is returned as a plain failure with no reason token.
            if (result == null)
            {
                return new FunctionResponse { Success = false };
            }

            if (result.HasWarnings)
            {
                var messageBuilder = new System.Text.StringBuilder();
                // All recipe list objects are loaded once, so each warning id can be resolved to a
                // readable line.
                var recipes = await ApiClient.GetListObjects<ListRecipe>();

                // Appends the heading and one line per recipe, then a blank line, but only when
                // the list has ids. Each line is the code, " - ", the description with the version
                // value appended directly, " - ", the site label and the site description.
                void ProcessWarnings(List<int> recipeIds, string errorMessage)
                {
                    if (recipeIds.Any())
                    {
                        messageBuilder.AppendLine(errorMessage);
                        foreach (var recipeId in recipeIds)
                        {
                            // First needs every reported id to be present in the loaded recipe
                            // list.
                            var recipe = recipes.First(x => x.Id == recipeId);
                            string identifyingDescription = recipe.Code + " - " + recipe.DescriptionOrNoDescription +
                                                            recipe.VersionDisplayValue + " - " + BestmixToken.Field_Site.TokenTranslatedValue + " " +
                                                            recipe.Site.DescriptionOrNoDescription;
                            messageBuilder.AppendLine($"- {identifyingDescription}");
                        }

                        messageBuilder.AppendLine();
                    }
                }

                // The three warning groups always appear in this order: no read permission,
                // product master already exists, no create permission.
                ProcessWarnings(result.NoReadRecipes,
                    BestmixToken.ErrMsg_NoCopyRecipeNoReadPermissionOnProductMaster.TokenTranslatedValue);
                ProcessWarnings(result.NoUniqueRecipes,
                    BestmixToken.ErrMsg_NoCopyRecipeProductMasterAlreadyExists.TokenTranslatedValue);
                ProcessWarnings(result.NoCreateRecipes,
                    BestmixToken.ErrMsg_NoCopyRecipeNoCreatePermissionOnProductMaster.TokenTranslatedValue);

                DialogProvider.ShowMessageBox(this, messageBuilder.ToString().AsToken(),
                    BestmixToken.UiLabel_CopyEntity.WithParamsToLower(BestmixDomainType.Recipe.TranslateToken
                        .TokenTranslatedValue));
            }

            // After the warnings the outcome comes from the result itself, so a copy can succeed
            // and still show warnings.
            return new FunctionResponse { Success = result.CopySucceeded, ReasonFailure = result.FailureToken};
        }


        /// <summary>
        /// Collects the equations that should run for the target. If any are collected, it
        /// reinitializes the formula on the server, overwrites the target with the result, and
        /// executes them. It returns null when nothing ran.
        /// </summary>
        private async Task<FunctionResponse> RunEquationsWhenNeeded(TFormula target)
        {
            var equationContextMap = new EquationContextMap();
            // The requirements equation runs only when the target has one, automatic running is
            // allowed, and a parameter value changed on this page.
            if (target.RequirementsEquationId.HasValue
                && EquationHelper.RequirementsEquationShouldRunAutomatically(target, Permissions)
                && FormulaIntermediate.IntermediateParameterGridViewModel.ParameterValueChanged)
            {
                equationContextMap.AddEquationIdWithContext(target.RequirementsEquationId,
                    BestmixEquationContext.Requirements.Name);
            }

            // The financial equation also runs when only the price list changed, not just when a
            // parameter changed.
            if (target.FinancialEquationId.HasValue
                && EquationHelper.FinancialEquationShouldRunAutomatically(target, Permissions, UserSettingsService))
            {
                if (FormulaIntermediate.IntermediateParameterGridViewModel.ParameterValueChanged 
                    || FormulaIntermediate.PriceListChanged )
                {
                    equationContextMap.AddEquationIdWithContext(target.FinancialEquationId,
                        BestmixEquationContext.Financial.Name);
                }
            }


            if (equationContextMap.EquationIds.Any())
            {
                //refresh the formula (and its intermediates) to calculate new values within the client for the formula (when the user has made changes in the ui)
                var response = await ExecuteFunction(ApiFunction.FormulaInitializeForClient, target,
                    new FunctionArgument().WithJsonObject(target));

                // The server result is deserialized by the target's concrete type. Anything other
                // than a Recipe or Ration throws ArgumentOutOfRangeException.
                Formula newIntermediateTarget = target switch
                {
                    Recipe => response.Result.Json.FromJson<Recipe>(),
                    Ration => response.Result.Json.FromJson<Ration>(),
                    _ => throw new ArgumentOutOfRangeException()
                };
                // The target object is updated in place, so the context and the intermediate keep
                // referring to the same instance.
                target.OverwriteFrom(newIntermediateTarget, false);
                

                return await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaExecuteEquation, target,
                    new FormulaExecuteEquationArg(equationContextMap, false, false, target.RecalculateTotalTo100Percent));
            }

            return null;
        }

        /// <summary>
        /// Saves the remembered checkbox choice under the recipe setting key, but only when the
        /// checkbox was shown, so no preference is written for other copies.
        /// </summary>
        public override async Task OnDeactivated(bool close)
        {
            await base.OnDeactivated(close);
            if (ShowOpenFormulaWithoutSavingContext)
            {
                UserSettingsService.Data.SetValueForKey(CopyWithoutSavingUserSettingKey, _copyWithoutSavingUserSetting.ToJson(), false);
            }
        }

        #region Implementation of IWizardFinisher

        public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;

        public NorrorelTranslateToken FinishButtonText
        {
            get
            {
                // The without-saving label takes priority over the copy method. Otherwise SaveAs
                // and SaveAsCustomerSpecific show Save, and every other method shows Copy.
                if (CopyWithoutSaving)
                    return BestmixToken.UiLabel_CopyWithoutSaving;

                return CopyContext.CopyMethod.IsIn(CopyMethod.SaveAs, CopyMethod.SaveAsCustomerSpecific) ? NorrorelTranslateToken.Button_Save : BestmixToken.UiLabel_Copy;
            }
        }

        /// <summary>
        /// Always false: the finish is never offered as a fast finish from this page.
        /// </summary>
        public bool FinishFast => false;
        /// <summary>
        /// Holds the checkbox preference between the constructor load, the checkbox callback and
        /// the save in OnDeactivated. It stays null when no setting key applies.
        /// </summary>
        private bool? _copyWithoutSavingUserSetting;


        #endregion
    }
}
