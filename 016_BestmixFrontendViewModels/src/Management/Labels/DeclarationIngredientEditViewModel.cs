/*
 * Drives the edit form for one declaration ingredient inside a declaration set. OnInitialized sets
 * the validator and merges alternative-set ids saved in the user settings into the entity.
 * OnAfterEntityOpened sets the type and threshold flags from the loaded entity and then builds the
 * form, whose visibility and required rules read those flags. Changing the type, threshold or a
 * multi-select field goes through handlers here that reset or reconcile the entity's collections
 * and raise change notices. SaveAndClose saves, adds the entity to the parent set, refreshes the
 * parent's ingredient list and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Utilities;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    /// <summary>
    /// Form for a declaration ingredient, shown with the generic sub-entity view. It keeps two type
    /// flags that the field predicates in CreateFormContext read to show, hide or require fields.
    /// OnAfterEntityOpened sets both flags from the loaded entity, and OnTypeChanged updates them
    /// when the user picks another type.
    /// </summary>
    [UseViewFrom(typeof(DeclarationSetSubEntityEditViewModel<>))]
    public class DeclarationIngredientEditViewModel : DeclarationSetSubEntityEditViewModel<DeclarationIngredient>
    {
        #region fields

        /// <summary>
        /// True while the entity's TypeName is Additive. It makes the Enumber field visible and
        /// required, and it makes the categories field required.
        /// </summary>
        private bool isTypeAdditive;

        /// <summary>
        /// True unless the type is Composite. It controls whether the categories, allergens,
        /// origins and per-parameter fields are visible.
        /// </summary>
        private bool isTypeNotComposite;

        #endregion fields

        #region properties

        /// <inheritdoc />
        public override NorrorelTranslateToken DisplayToken => IsNewlyCreatedEntity ? BestmixToken.UILabel_CreateNewDeclarationIngredient : Entity == null ? NorrorelTranslateToken.BusyLoading : BestmixToken.UILabel_DeclarationSetSubEntityInfo.WithParams(Entity.Code, RichTextParser.WithoutCustomFormatTags(Entity.DescriptionOrNoDescription));

        /// <inheritdoc />
        protected override string DetailLine => string.Join(string.Empty, "<b>", $"{Entity.Code} - {RichTextParser.WithoutCustomFormatTags(Entity.DescriptionOrNoDescription)}", "</b>");

        /// <summary>
        /// ViewProperty is the type additive?
        /// </summary>
        public bool IsTypeAdditive
        {
            get
            {
                return this.isTypeAdditive;
            }

            private set
            {
                // Returning early when the value is unchanged stops a change notice from being
                // raised when the flag is set to the same value again.
                if (this.isTypeAdditive == value)
                {
                    return;
                }

                this.isTypeAdditive = value;

                // The notice lets bindings that watch IsTypeAdditive pick up the new value.
                this.OnPropertyChanged(() => this.IsTypeAdditive);
            }
        }

        /// <summary>
        /// ViewProperty is the type not composite?
        /// </summary>
        public bool IsTypeNotComposite
        {
            get
            {
                return this.isTypeNotComposite;
            }

            private set
            {
                // Same guard as IsTypeAdditive: no notice is raised when the value is unchanged.
                if (this.isTypeNotComposite == value)
                {
                    return;
                }

                this.isTypeNotComposite = value;

                this.OnPropertyChanged(() => this.IsTypeNotComposite);
            }
        }

        /// <inheritdoc />
        protected override NorrorelApiFunction ActionForConfirm => ApiFunction.UpdateDeclarationIngredientInDeclarationSet;
        #endregion properties

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeclarationIngredientEditViewModel"/> class.
        /// </summary>
        /// <param name="parentViewModel">DomainProperty entity form into which the declaration set was loaded.</param>
        public DeclarationIngredientEditViewModel(DeclarationSetEditViewModel parentViewModel) : base(parentViewModel)
        {
        }

        #endregion constructors

        #region Overrides of ViewModelBase
        /// <inheritdoc />
        public override async Task OnInitialized()
        {
            // The validator is assigned only after the base initialization has finished.
            await base.OnInitialized();
            Validator = new DeclarationIngredientValidator(this);

            // The key combines the fixed "DeclarationIngredients" text with the parent declaration
            // set's id, so each set keeps its own saved list of ids.
            NorrorelUserSettingKey declarationSetAvailableAlternativeSetsFilterKey = UserSettingKey.GetDeclarationSetAvailableAlternativeSetsFilterKey("DeclarationIngredients", this.ParentViewModel.Entity.Id);
            // The stored JSON becomes a list of alternative-set ids. A null result skips the loop
            // below because of the null-conditional call.
            List<int> availableAlternativeSetIdsList = this.UserSettingsService.Data.GetValueForKey(declarationSetAvailableAlternativeSetsFilterKey.Name).FromJson<List<int>>();

            availableAlternativeSetIdsList?.ForEach(x =>
            {
                // Only ids missing from the overlays are added, so none is duplicated. For
                // example, stored [3, 5] with existing overlay 5 adds only 3.
                if (!Entity.AlternativeSetOverlays.Any(y => y.Id == x))
                {
                    Entity.AlternativeSetOverlays.Add(new AlternativeSetOverlaysValue{Id = x});
                }
            });
        }

        /// <summary>
        /// Creates the form context.
        /// </summary>
        private async Task<NorrorelFormContext<DeclarationIngredient>> CreateFormContext()
        {
            // DynamicEntity is a lambda, so each read gets the view model's current Entity instead
            // of a copy taken when the form was built.
            var ctx = new NorrorelFormContext<DeclarationIngredient>(this)
            {
                DynamicEntity = () => this.Entity
            };

            // For a new entity the code is bound once and can be edited. For an existing one it is
            // read-only. Typing is delayed 500 ms before the handler runs.
            ctx.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code, DisplayWidth.d150)
                .WithIsOneWayBinding(true)
                .WithIsOneTimeBinding(IsNewlyCreatedEntity)
                .WithIsReadOnly(!IsNewlyCreatedEntity)
                .WithBindingDelayInMilliseconds(500)
                .WithOnFieldUserEditing(async code =>
                {
                    // A null Entity or an entity that is not new makes the expression true, so the
                    // handler does nothing. Only new entities are processed.
                    if (Entity?.IsNotNew ?? true)
                    {
                        return;
                    }

                    using (new BusyIndicator(this))
                    {
                        // If new, we need to update the entity in the client(to make it nice)
                        if (IsNewlyCreatedEntity)
                        {
                            // The SetCode API function applies the typed code to the entity.
                            // NotifyValidation then runs validation again with the new value.
                            await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetCode, Entity, new FunctionArgument().WithString(code));
                        }

                        this.NotifyValidation();
                    }
                })
                .WithEditButtonDialogCommand(Builders?.CommandBuilder.Create(() =>
                    {
                        ChangeCodeDialogViewModel<DeclarationIngredient> dlg;

                        // Create dlg
                        if (IsNewlyCreatedEntity)
                        {
                            dlg = new ChangeCodeDialogViewModel<DeclarationIngredient>(this);
                        }
                        else
                        {
                            // An existing entity gets the sub-entity code dialog, which also
                            // receives the parent view model. A new one gets the plain dialog.
                            // Both are then pointed at this Entity.
                            dlg = new ChangeCodeDeclarationSubEntityDialogViewModel<DeclarationIngredient>(this.Entity, this.ParentViewModel);
                        }

                        dlg.Entity = this.Entity;

                        // Open the dialog.
                        ApplicationServices.DialogProvider.ShowDialog(dlg);
                    }, () => ClientContext.Permissions.HasDataPermission(Entity, EntityPermission.Update)))
                .WithEditButtonIsEnabled(true)
                .WithEditButtonIsVisible(AllowChangeCode);

            // Two translated texts are joined with a newline into one token. The same token is
            // used as the description dialog's body and as the field's footer.
            var highlightAllergenCodesStr = NorrorelTranslateToken.FromText($"{BestmixToken.UILabel_HighlightAllergenModal.TokenTranslatedValue}\n{BestmixToken.UiLabel_FixedText_Info.TokenTranslatedValue}");

            var dialogCommand = FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, 
                BestmixToken.Tooltip_FieldInformation.WithParams(NorrorelTranslateToken.Field_Description), 
                highlightAllergenCodesStr, this);

            ctx.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Description, DisplayWidth.d300)
                .WithMaxLength(300)
                .WithInformationTokenDialogCommand(dialogCommand)
                .WithFooterText(highlightAllergenCodesStr)
                .WithApplyRichTextStyle(NorrorelTextStyle.Bold)
                .WithAllowRichTextFormat(true);

            // Add the lookup fields
            var folders = (await ApiClient.GetListObjects<ListFolder>(null, false)).Where(x => x.DomainTypeName == BestmixDomainType.DeclarationIngredient.Name).OrderBy(x => x.DisplayValue).ToList();
            // This server-side filter matches the client-side Where above: only folders whose
            // domain type is DeclarationIngredient.
            var folderFilter = new NorrorelFilter<ListFolder>();
            folderFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainTypeName, NorrorelFilterOperator.Equal, BestmixDomainType.DeclarationIngredient.Name);
            // A new entity's folder lookup has no change callback. An existing entity's lookup
            // calls FolderChanged and makes the folder required.
            if (IsNewlyCreatedEntity)
            {
                ctx.AddFieldForeignKeyLookup(this, this, NorrorelTranslateToken.Field_Folder, x => x.Folder, folders, folderFilter);
            }
            else
            {
                ctx.AddFieldForeignKeyLookup(this, this, NorrorelTranslateToken.Field_Folder, x => x.Folder, folders, folderFilter, NorrorelApiFunction.Nothing, FolderChanged)
                    .WithIsRequired(true);
            }

            // Add the enums
            var types = NorrorelEnum.GetAll<DeclarationIngredientType>();
            // Composite is offered only to users with the ShowHidden feature. Without it, the type
            // list leaves Composite out.
            if (!this.Permissions.HasFeature(BestmixFeature.ShowHidden, false))
            {
                types.Remove(DeclarationIngredientType.Composite);
            }

            // Picking a type calls the SetTypeForDeclarationIngredient function and then
            // OnTypeChanged. The field is enabled only for new entities, so the type cannot be
            // changed after creation.
            ctx.AddFieldEnumLookup(this, NorrorelTranslateToken.Field_Type, x => x.TypeName, types, ApiFunction.SetTypeForDeclarationIngredient, OnTypeChanged)
                .WithDynamicIsEnabled(() => IsNewlyCreatedEntity);

            // The Enumber field appears and is required only while IsTypeAdditive is true.
            ctx.AddFieldText(BestmixToken.Field_Enumber, x => x.Enumber, DisplayWidth.d150)
                .WithDynamicIsVisible(() => IsTypeAdditive)
                .WithDynamicIsRequired(() => IsTypeAdditive);


            // Categories
            ctx.AddFieldMultiSelect(BestmixToken.Field_Categories, x => x.CategoriesDisplayValue, DisplayWidth.d300, SelectCategories, ClearCategories)
                .WithIsOneWayBinding(true)
                .WithDynamicIsVisible(() => IsTypeNotComposite)
                .WithDynamicIsRequired(() => IsTypeAdditive)
                .WithIsTextEditable(false);

            // Print value
            ctx.AddFieldCheckBox(BestmixToken.Field_PrintValue, x => x.PrintPercentage);
            ctx.AddFieldCheckBox(BestmixToken.Field_Remove, x => x.Remove);

            // Allergens
            ctx.AddFieldMultiSelect(BestmixToken.Field_Allergens, x => x.AllergensDisplayValue, DisplayWidth.d300, SelectAllergens, ClearAllergens)
                .WithIsOneWayBinding(true)
                .WithDynamicIsVisible(() => IsTypeNotComposite)
                .WithIsTextEditable(false);

            ctx.AddFieldCheckBox(BestmixToken.Field_FullAllergenHighlight, x => x.FullAllergenHighlight);

            // Origins
            ctx.AddFieldMultiSelect(BestmixToken.Field_Origins, x => x.OriginsDisplayValue, DisplayWidth.d300, SelectOrigins, ClearOrigins)
                .WithIsOneWayBinding(true)
                .WithDynamicIsVisible(() => IsTypeNotComposite)
                .WithIsTextEditable(false);

            // The info dialog for the Water checkbox shows a fixed water text under a tooltip that
            // names the field.
            var waterInfoCommand = FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_Water), BestmixToken.UILabel_WaterInfoModal, this);

            // Water.
            ctx.AddFieldCheckBox(BestmixToken.Field_Water, x => x.Water)
                .WithInformationTokenDialogCommand(waterInfoCommand);


            // ThresHold.
            var threshHold = ctx.AddFieldNumeric(BestmixToken.Field_ThresholdPercent, x => x.Threshold, DisplayWidth.d150, null, this.OnThresholdEditing);
            // The threshold's decimal places come from the recipe composition-decimals setting. If
            // that setting has no value, the default is 4.
            int numberOfDecimals = this.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
            threshHold
                .WithNumberOfDecimals(numberOfDecimals)
                .WithBindingDelayInMilliseconds(500);

            // A new entity sends the action-for-threshold choice through its API function. An
            // existing one uses no function and sets the name locally in
            // ActionForThresholdChanged. In both cases the field is enabled and required only
            // while a threshold is set.
            if (IsNewlyCreatedEntity)
            {
                ctx.AddFieldEnumLookup(this, BestmixToken.Field_ActionForThreshold, x => x.ActionForThresholdName, NorrorelEnum.GetAll<DeclarationIngredientActionForThreshold>(), ApiFunction.SetActionForThresholdForDeclarationIngredient)
                    .WithDynamicIsEnabled(() => IsThresholdNotNull)
                    .WithDynamicIsRequired(() => IsThresholdNotNull);
            }
            else
            {
                ctx.AddFieldEnumLookup(this, BestmixToken.Field_ActionForThreshold, x => x.ActionForThresholdName, NorrorelEnum.GetAll<DeclarationIngredientActionForThreshold>(), NorrorelApiFunction.Nothing, this.ActionForThresholdChanged)
                    .WithDynamicIsEnabled(() => IsThresholdNotNull)
                    .WithDynamicIsRequired(() => IsThresholdNotNull);
            }

            // nutrient
            var nutrients = await ApiClient.GetListObjects<ListNutrient>(null, false);
            // The nutrient lookup has no filter. A pick, or a clear, writes the nutrient's id to
            // the entity through SetNutrientId.
            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_NutrientForDeclaration, x => x.Nutrient, nutrients, null, NorrorelApiFunction.Nothing, SetNutrientId, false);

            // Embedd parameters/fieldlistvalues
            BuildParameterFormFields(ctx);

            // The cast gives both branches of the conditional one expression type. New entities
            // focus the code field, and existing ones focus the description.
            ctx.SetDefaultFocus(IsNewlyCreatedEntity ? (Expression<Func<DeclarationIngredient, object>>)(x => x.Code) : x => x.Description);

            return ctx;
        }

        /// <summary>
        /// Builds the parameter form fields.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        private void BuildParameterFormFields(NorrorelFormContext<DeclarationIngredient> ctx)
        {
            // When the parent set has no parameters, no parameter fields are added.
            if (!ParentEntity.Parameters.EntityIds.Any())
            {
                return;
            }

            // One multi-select field is added per parameter of the parent set. The parameter's id
            // is passed to the select and clear handlers as a string and parsed again there.
            foreach (ListParameter parameter in ParentEntity.Parameters.ListObjects.OfType<ListParameter>())
            {
                // Each field's value is the parent's display list indexed by this parameter's id.
                ctx.AddFieldMultiSelect(parameter.DescriptionOrNoDescription.AsToken(), x => x.ParameterFieldListDisplayValuesList[parameter.Id], DisplayWidth.d600,
                        async (f, s) => { await SelectParameterFieldListValues(f, parameter.Id.ToString()); },
                        async (f, s) => { await ClearParameterFieldListValues(f, parameter.Id.ToString()); })
                    .WithIsOneWayBinding(true)
                    .WithDynamicIsVisible(() => IsTypeNotComposite);
            }
        }

        /// <summary>
        /// Selects the parameter field list values.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="arg">The arg.</param>
        private async Task SelectParameterFieldListValues(INorrorelFormField field, string arg)
        {
            // An empty argument gives id 0. Any other text goes through int.Parse, so "12" gives
            // 12.
            int parameterId = arg.Any() ? int.Parse(arg) : 0;
            // If the entity already has values for this parameter, that entry's parameter is
            // checked below for a security block.
            var parameterDeclaration = this.Entity.ParameterDeclarationValues.FirstOrDefault(x => x.ParameterId == parameterId);

            // Is user allowed to view this parameter?
            if (parameterDeclaration?.Parameter.BlockedBySecurity ?? false)
            {
                // User is not allowed to view or select this parameter.
                DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_ParametersNoAccessRights, BestmixToken.UILabel_ParameterSelection);
            }
            else
            {
                // Get the parameter.
                ListParameter parameter = this.ParentEntity.Parameters.ListObjects.Cast<ListParameter>().FirstOrDefault(x => x.Id == parameterId);
                // The dialog starts with the codes already stored for this parameter preselected,
                // as a set.
                SelectFieldListCodesDialogViewModel dlg = new SelectFieldListCodesDialogViewModel(parameter, this.Entity.ParameterDeclarationValues.GetCodesByParameterId(parameterId).ToHashSet());

                // Open the dialog.
                await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                {
                    // Values are written only when the dialog returns true. Cancelling leaves the
                    // entity unchanged.
                    if (await DialogProvider.ShowDialog(dlg, this))
                    {
                        this.SetParameterValues(dlg.SelectedFieldListCodes, parameter.Id);
                    }
                });
            }
        }

        /// <summary>
        /// Clears the parameter field list values.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="arg">The arg.</param>
        private async Task ClearParameterFieldListValues(INorrorelFormField field, string arg)
        {
            // Clearing stores an empty code set. SetParameterValues then removes the whole entry
            // for this parameter.
            int parameterId = arg.Any() ? int.Parse(arg) : 0;

            // set empty values
            this.SetParameterValues(new HashSet<string>(), parameterId);

            // Awaiting a completed task only lets the method keep its async signature. All the
            // work above runs synchronously.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Sets the parameter values.
        /// </summary>
        /// <param name="fieldListCodes">The field list codes.</param>
        /// <param name="parameterId">The parameter id.</param>
        private void SetParameterValues(HashSet<string> fieldListCodes, int parameterId)
        {
            // The entry is looked up by the parameter id as a string domain key. If none exists, a
            // new entry is added. Otherwise its code list is replaced.
            ParameterDeclarationValue declarationValue = this.Entity.ParameterDeclarationValues.GetByDomainKey(parameterId.ToString());

            if (declarationValue == null)
            {
                this.Entity.ParameterDeclarationValues.Add(new ParameterDeclarationValue { ParameterId = parameterId, ParameterFieldListCodes = fieldListCodes.ToList() });
            }
            else
            {
                declarationValue.ParameterFieldListCodes = fieldListCodes.ToList();
            }

            // Removed empty values
            foreach (ParameterDeclarationValue parameterDeclarationValue in this.Entity.ParameterDeclarationValues.Where(x => x.ParameterFieldListCodes.IsNullOrEmpty()).ToList())
            {
                // Every entry left with no codes is removed, not only the one just set. ToList
                // takes a snapshot first, so removing does not change the sequence being looped
                // over.
                this.Entity.ParameterDeclarationValues.Remove(parameterDeclarationValue);
            }

            // Both the values and the per-parameter display list are announced so the parameter
            // fields show the new codes.
            this.Entity.NotifyOfPropertyChange(nameof(DeclarationIngredient.ParameterDeclarationValues));
            this.Entity.NotifyOfPropertyChange(nameof(DeclarationIngredient.ParameterFieldListDisplayValuesList));
        }

        private Task SetNutrientId(ListNutrient nutrient)
        {
            // A null nutrient, such as after the lookup is cleared, sets NutrientId to null.
            this.Entity.NutrientId = nutrient?.Id;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Actions for threshold changed.
        /// </summary>
        /// <param name="arg">The argument.</param>
        protected Task ActionForThresholdChanged(DeclarationIngredientActionForThreshold arg)
        {
            // A null choice clears the stored action name.
            this.Entity.ActionForThresholdName = arg?.Name;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Selects the categories.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="arg">The arg.</param>
        private async Task SelectCategories(INorrorelFormField field, string arg)
        {
            var filter = new NorrorelFilter<ListDeclarationCategory>();
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.DeclarationSetId, NorrorelFilterOperator.Equal, ParentEntity.Id);
            // Only categories of this declaration set are offered. Their type depends on the
            // ingredient: a Regular ingredient gets Regular categories, and any other type gets
            // AdditiveFunction categories.
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.TypeName, NorrorelFilterOperator.Equal, this.Entity.TypeName == DeclarationIngredientType.Regular.Name ? DeclarationCategoryType.Regular.Name : DeclarationCategoryType.AdditiveFunction.Name);

            // create dlg
            SelectFromListDialogViewModel<ListDeclarationCategory> dlg = new SelectFromListDialogViewModel<ListDeclarationCategory>(multiSelectMode: true, filter: filter, preselectedIds: this.Entity.Categories.EntityIds);

            // The selection dialog opens through the current dispatcher. The entity's categories
            // are replaced only when the dialog is confirmed.
            await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
            {
                if (await DialogProvider.ShowDialog(dlg, this))
                {
                    await this.SetCategories(dlg.SelectedItems.Select(x => x.Id));
                }
            });
        }

        /// <summary>
        /// Selects the allergens.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="arg">The arg.</param>
        private async Task SelectAllergens(INorrorelFormField field, string arg)
        {
            // If any allergen already linked is blocked for this user, the dialog does not open
            // and a message is shown.
            if (this.Entity.Allergens.ListObjects.Any(x => x.BlockedBySecurity))
            {
                // User is not allowed to view or select this parameter.
                DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_AllergenNoAccessRights, BestmixToken.UILabel_AllergenSelection);
            }
            else
            {
                // create dlg
                SelectFromListDialogViewModel<ListAllergen> dlg = new SelectFromListDialogViewModel<ListAllergen>(multiSelectMode: true, filter: new NorrorelFilter<ListAllergen>(), preselectedIds: this.Entity.Allergens.EntityIds);

                await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                {
                    if (await DialogProvider.ShowDialog(dlg, this))
                    {
                        await this.SetAllergens(dlg.SelectedItems.Select(x => x.Id));
                    }
                });
            }
        }

        /// <summary>
        /// Selects the origins.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="arg">The arg.</param>
        private async Task SelectOrigins(INorrorelFormField field, string arg)
        {
            // Same rule as allergens: one blocked origin on the entity stops the whole selection
            // and shows a message.
            if (this.Entity.Origins.ListObjects.Any(x => x.BlockedBySecurity))
            {
                // User is not allowed to view or select this parameter.
                DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_OriginsNoAccessRights, BestmixToken.UILabel_OriginSelection);
            }
            else
            {
                // create dlg
                SelectFromListDialogViewModel<ListOrigin> dlg = new SelectFromListDialogViewModel<ListOrigin>(multiSelectMode: true, filter: new NorrorelFilter<ListOrigin>(), preselectedIds: this.Entity.Origins.EntityIds);

                await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                {
                    if (await DialogProvider.ShowDialog(dlg, this))
                    {
                        await this.SetOrigins(dlg.SelectedItems.Select(x => x.Id));
                    }
                });
            }
        }

        /// <summary>
        /// Clears the categories.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="arg">The arg.</param>
        private Task ClearCategories(INorrorelFormField field, string arg)
        {
            // The field and argument are ignored. Clearing always empties the whole category list.
            return this.ClearCategories();
        }

        /// <summary>
        /// Clears the categories.
        /// </summary>
        private Task ClearCategories()
        {
            // An empty target set makes SetCategories remove every current id.
            return this.SetCategories(Enumerable.Empty<int>());
        }

        /// <summary>
        /// Clears the allergens.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="arg">The arg.</param>
        private Task ClearAllergens(INorrorelFormField field, string arg)
        {
            return this.ClearAllergens();
        }

        /// <summary>
        /// Clears the allergens.
        /// </summary>
        private Task ClearAllergens()
        {
            return this.SetAllergens(Enumerable.Empty<int>());
        }

        /// <summary>
        /// Clears the origins.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="arg">The arg.</param>
        private Task ClearOrigins(INorrorelFormField field, string arg)
        {
            return this.ClearOrigins();
        }

        /// <summary>
        /// Clears the origins.
        /// </summary>
        private Task ClearOrigins()
        {
            return this.SetOrigins(Enumerable.Empty<int>());
        }

        /// <summary>
        /// Called when [type changed].
        /// </summary>
        /// <param name="type">The type.</param>
        private Task OnTypeChanged(DeclarationIngredientType type)
        {
            // On a type change the Enumber, categories, allergens, origins and parameter values
            // are reset. These Clear calls finish at once because the Set methods they use return
            // Task.CompletedTask.
            if (this.Entity.Enumber != null)
            {
                this.Entity.Enumber = null;
            }

            if (this.Entity.Categories.EntityIds.Any())
            {
                this.ClearCategories();
            }

            if (this.Entity.Allergens.EntityIds.Any())
            {
                this.ClearAllergens();
            }

            if (this.Entity.Origins.EntityIds.Any())
            {
                this.ClearOrigins();
            }

            if (this.Entity.ParameterDeclarationValues.Any())
            {
                // Parameter values are cleared directly here, without going through
                // SetParameterValues.
                this.Entity.ParameterDeclarationValues.Clear();
            }

            // Both flags come from the new type's name, so the Enumber, category, allergen, origin
            // and parameter fields follow the new type.
            this.IsTypeAdditive = type.Name == DeclarationIngredientType.Additive.Name;
            this.IsTypeNotComposite = type.Name != DeclarationIngredientType.Composite.Name;

            // For any type other than Additive, change notices for the category display text and
            // the Enumber are raised here as well.
            if (type.Name != DeclarationIngredientType.Additive.Name)
            {
                this.Entity.NotifyOfPropertyChange(nameof(DeclarationIngredient.CategoriesDisplayValue));
                this.Entity.NotifyOfPropertyChange(nameof(DeclarationIngredient.Enumber));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the categories.
        /// </summary>
        /// <param name="categoryIds">The ids.</param>
        private Task SetCategories(IEnumerable<int> categoryIds)
        {
            // Both lists are built before the entity changes. For example, current [1, 2, 3] and
            // selected [2, 4] give add [4] and remove [1, 3], so the result is [2, 4].
            var addList = categoryIds.Where(x => !this.Entity.Categories.EntityIds.Contains(x)).ToList();
            var removeList = this.Entity.Categories.EntityIds.Where(x => !categoryIds.Contains(x)).ToList();

            this.Entity.Categories.EntityIds.AddRange(addList);
            this.Entity.Categories.EntityIds.RemoveRange(removeList);

            // The category field binds one-way to the display text, so it is refreshed here by
            // name.
            this.Entity.NotifyOfPropertyChange(nameof(DeclarationIngredient.CategoriesDisplayValue));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the allergens.
        /// </summary>
        /// <param name="allergensIds">The ids.</param>
        private Task SetAllergens(IEnumerable<int> allergensIds)
        {
            // Uses the same add-and-remove diff as SetCategories, here for allergen ids.
            var addList = allergensIds.Where(x => !this.Entity.Allergens.EntityIds.Contains(x)).ToList();
            var removeList = this.Entity.Allergens.EntityIds.Where(x => !allergensIds.Contains(x)).ToList();

            this.Entity.Allergens.EntityIds.AddRange(addList);
            this.Entity.Allergens.EntityIds.RemoveRange(removeList);

            this.Entity.NotifyOfPropertyChange(nameof(DeclarationIngredient.AllergensDisplayValue));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the origins.
        /// </summary>
        /// <param name="originIds">The ids.</param>
        private Task SetOrigins(IEnumerable<int> originIds)
        {
            // Uses the same add-and-remove diff as SetCategories, here for origin ids.
            var addList = originIds.Where(x => !this.Entity.Origins.EntityIds.Contains(x)).ToList();
            var removeList = this.Entity.Origins.EntityIds.Where(x => !originIds.Contains(x)).ToList();

            this.Entity.Origins.EntityIds.AddRange(addList);
            this.Entity.Origins.EntityIds.RemoveRange(removeList);

            this.Entity.NotifyOfPropertyChange(nameof(DeclarationIngredient.OriginsDisplayValue));

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public override async Task SaveAndClose()
        {
            using IDisposable closingScope = ClosingTracker.BeginClosing();

            // Nothing below runs unless the save succeeds.
            if (await this.Save())
            {
                // keep entity open
                KeepEntityOpenAfterClose = true;

                //Below call needed to keep parent window open.
                await ApiClient.ExecuteFunction(ApiFunction.AddDeclarationIngredientInDeclarationSet, this.ParentEntity, new FunctionArgument().WithJsonObject(this.Entity));

                // After the entity is added to the parent set, the parent's ingredient list is
                // reloaded. The wrapper window is closed if there is one, otherwise this view
                // model.
                this.ParentViewModel.RefreshDeclarationIngredients();

                // close
                if (WrapperParent != null)
                {
                    await WrapperParent.TryCloseAsync(true);
                }
                else
                {
                    await TryCloseAsync(true);
                }
            }
        }

        /// <inheritdoc />
        public override async Task OnAfterEntityOpened()
        {
            // The flags are set before the form is built because its visibility, enabled and
            // required predicates read them.
            this.IsThresholdNotNull = this.Entity.Threshold.HasValue;
            this.IsTypeAdditive = this.Entity.TypeName == DeclarationIngredientType.Additive.Name;
            this.IsTypeNotComposite = this.Entity.TypeName != DeclarationIngredientType.Composite.Name;

            this.FormContext = await this.CreateFormContext();
        }

        /// <inheritdoc />
        protected override void CreateWindowAndDockUserSettings()
        {
            base.CreateWindowAndDockUserSettings();
            // The window setting uses this dialog's key, with 700 by 450 as its default size.
            this.WindowUserSetting = this.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.CreateDeclarationIngredient_Dialog, 700, 450);
        }

        /// <summary>
        /// Called when [threshold editing].
        /// </summary>
        /// <param name="threshold">The threshold.</param>
        private Task OnThresholdEditing(double? threshold)
        {
            // Clearing the threshold also clears its action. Entering a threshold when no action
            // is set defaults the action to Remove. For example, a threshold of 5.0 with no action
            // sets Remove, and an existing action is kept.
            this.IsThresholdNotNull = threshold.HasValue;

            if (!threshold.HasValue)
            {
                this.Entity.ActionForThresholdName = null;
            }
            else if (this.Entity.ActionForThresholdName == null)
            {
                this.Entity.ActionForThresholdName = DeclarationIngredientActionForThreshold.Remove.Name;
            }

            return Task.CompletedTask;
        }
        #endregion overrides
        /// <inheritdoc />
        protected override void RefreshSubEntities()
        {
            // Reloads the ingredient list of the parent declaration set form.
            this.ParentViewModel.RefreshDeclarationIngredients();
        }
    }
}
