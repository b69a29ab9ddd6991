/*
 * A wizard step for choosing the recipe template of a recipe copy. It builds a form with the
 * template lookup, an optional copy-to-new-version checkbox and a change-sub-recipes checkbox.
 * Their edit handlers update the target Formula and the wizard. The sub-recipes checkbox swaps the
 * next page between a plain field-change page and a recipe-and-sub-recipes page, and that page is
 * also registered as the finisher. The checkbox value is loaded from user settings in the
 * constructor and saved back when the page is deactivated while the checkbox is visible.
 */
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Newtonsoft.Json;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas;

/// <summary>
/// Reuses the generic template-selection base for recipes and adds the version and sub-recipe
/// handling.
/// </summary>
[UseViewFrom(typeof(SelectFormulaTemplateViewModel<Recipe, ListRecipeTemplate>))]
public class SelectRecipeTemplateViewModel : SelectFormulaTemplateViewModel<Recipe, ListRecipeTemplate>
{
    private readonly FormulaCopyContext<Recipe> _copyContext;
    private readonly ListRecipe _sourceRecipe;
    private bool _isCopyIncludedVisible;

    public bool IsCopyIncludedVisible
    {
        get
        {
            return _isCopyIncludedVisible;
        }
        set
        {
            if (_isCopyIncludedVisible == value)
            {
                return;
            }
            _isCopyIncludedVisible = value;
            // ShowChangeSubRecipes is derived from this flag, so bound views are told it changed
            // as well.
            OnPropertyChanged(nameof(ShowChangeSubRecipes));
            OnPropertyChanged(nameof(IsCopyIncludedVisible));
        }
    }
    private bool _useRecipeVersions;

    public bool UseRecipeVersions
    {
        get
        {
            return _useRecipeVersions;
        }
        set
        {
            if (_useRecipeVersions == value)
            {
                return;
            }
            _useRecipeVersions = value;
            OnPropertyChanged(nameof(UseRecipeVersions));
        }
    }
    public bool IsTemplateRequired => !Formula.IsCopyToNewVersion;

    public bool IsTemplateReadOnly => Formula.IsCopyToNewVersion;

    public bool CanCopyToNewVersion => StatusSettingsHelper.CanCreateNewVersion(_sourceRecipe);

    /// <summary>
    /// For example, with the flag visible and CopyMethod SaveAs this gives false, so the checkbox
    /// is hidden for save-as copies.
    /// </summary>
    public bool ShowChangeSubRecipes => IsCopyIncludedVisible && !IsSaveAsCopy;

    private bool IsSaveAsCopy
    {
        get
        {
            var copyMethod = _copyContext.CopyMethod;
            return copyMethod == CopyMethod.SaveAsCustomerSpecific || copyMethod == CopyMethod.SaveAs;
        }
    }

    public SelectRecipeTemplateViewModel(FormulaCopyContext<Recipe> copyContext,
        Expression<Func<Recipe, ListRecipeTemplate>> templatePath,
        HashSet<string> permissionVersionsForSecurityCheck) : base(copyContext.TargetEntity,
        templatePath, permissionVersionsForSecurityCheck,
        false)
    {
        _copyContext = copyContext;
        // Casting through object compiles for any SourceEntity type, but it throws
        // InvalidCastException at runtime if the source is not a ListRecipe.
        _sourceRecipe = (ListRecipe)(object)copyContext.SourceEntity;
        // Restores the last saved checkbox value; a null result becomes false through
        // GetValueOrDefault.
        Formula.IsCopySubRecipes = UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsRecipe_CopyChangeSubRecipes.Name).FromJson<bool?>()
            .GetValueOrDefault();
        UseRecipeVersions = new ApplicationSettings(ClientContext).UseRecipeVersions;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Visibility has to be known before the page swap, because the swap checks
        // ShowChangeSubRecipes.
        IsCopyIncludedVisible = GetCopyIncludedVisible();
        await OnCopySubRecipesToNewSubRecipesEdited(Formula.IsCopySubRecipes);
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        IsCopyIncludedVisible = GetCopyIncludedVisible();
        // When the checkbox is hidden it is forced off, and the plain field-change page is put
        // back.
        if (!IsCopyIncludedVisible)
        {
            Formula.IsCopySubRecipes = false;
            await OnCopySubRecipesToNewSubRecipesEdited(false);
        }
    }

    /// <summary>
    /// Any of the checks can hide the checkbox. For example, a selective copy whose Composition
    /// item is unselected returns false. First throws if no Composition item exists.
    /// </summary>
    private bool GetCopyIncludedVisible()
    {
        if (_copyContext.CustomCopyType == CustomCopyType.CopyRecipeToRation)
        {
            return false;
        }

        if (_copyContext.IsSelectiveCopy)
        {
            var compositionMigration = _copyContext.FormulaSelectionItems.First(s =>
                s.FormulaSelectionItemName == BestmixFormulaSelectionItem.Composition.Name).IsSelected;
            if (compositionMigration == false)
            {
                return false;
            }
        }

        if (_copyContext.CustomCopyType == CustomCopyType.Reconstitution)
        {
            return false;
        }

        return true;
    }

    protected override async Task<INorrorelFormContext> CreateFormContext()
    {
        // Keeps only the templates the user may create with. A current TemplateId outside that
        // list is reset to 0, so the lookup starts empty instead of holding a template that cannot
        // be used.
        var recipeTemplates = await ApiClient.GetListObjects<ListRecipeTemplate>();
        recipeTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty(recipeTemplates,
            Formula.GetMappedDomainType(), nameof(Bestmix.Domain.DomainObjectInterfaces.IHasTemplate.TemplateId), EntityPermission.Create,
            _permissionVersionsForSecurityCheck);
        var templateIds = new HashSet<int>(recipeTemplates.Select(t => t.Id));
        if (!templateIds.Contains(Formula.TemplateId))
        {
            Formula.TemplateId = 0;
        }

        // Templates must match the formula's concentrate flag, and they must also match its sub
        // type unless the copy goes from recipe to ration.
        var filter = new NorrorelFilter<ListRecipeTemplate>();
        filter.AddFilterField(NorrorelBooleanOperator.AndAlso, x => x.FormulateRationsAsConcentrates,
            NorrorelFilterOperator.Equal, Formula.FormulateAsConcentrate);


        if (!_isCopyRecipeToRation)
        {
            filter.AddFilterField(NorrorelBooleanOperator.AndAlso, x => x.DomainSubTypeName,
                NorrorelFilterOperator.Equal, Formula.DomainSubTypeName);
        }


        var formContext = new NorrorelFormContext<Recipe>();

        // Offered only when recipe versions are enabled and the copy is not selective. Whether it
        // is shown is then decided by CanCopyToNewVersion at display time.
        if (UseRecipeVersions && !_copyContext.IsSelectiveCopy)
        {
            formContext.AddFieldCheckBox(BestmixToken.UILabel_CopyToNewVersion, x => x.IsCopyToNewVersion,
                    OnCopyToNewVersionEdited)
                .WithDynamicIsVisible(() => CanCopyToNewVersion);
        }

        // The same filter selects the list up front and is also passed to the lookup.
        var validTemplates = recipeTemplates.AsQueryable().Where(filter.ToDynamicLinqString()).ToList();
        formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Template, x => x.RecipeTemplate,
                validTemplates, filter,
                overridefunctionToExecute: null, additionalOnSelectItemChanged: OnTemplateEdited)
            .WithDynamicIsReadOnly(() => IsTemplateReadOnly)
            .WithDynamicIsRequired(() => IsTemplateRequired);

        formContext.AddFieldCheckBox(BestmixToken.UiLabel_ChangeSubRecipes, x => x.IsCopySubRecipes,
                OnCopySubRecipesToNewSubRecipesEdited)
            .WithDynamicIsVisible(() => ShowChangeSubRecipes);

        // Read lazily, so the form always works on the current Formula.
        formContext.DynamicEntity = () => Formula;

        return formContext;
    }

    private async Task OnCopyToNewVersionEdited(bool isCopyToNewVersion)
    {
        // The flag is set before the notifications, so IsTemplateReadOnly and IsTemplateRequired
        // report the new value.
        Formula.IsCopyToNewVersion = isCopyToNewVersion;
        NotifyOfPropertyChange(nameof(IsTemplateReadOnly));
        NotifyOfPropertyChange(nameof(IsTemplateRequired));
        IsCopyIncludedVisible = GetCopyIncludedVisible();
        // A new-version copy is not the active version. Version starts at 1 before
        // SetNextRecipeVersion may assign the next number.
        Formula.ActiveVersion = !isCopyToNewVersion;
        Formula.Version = 1;

        if (isCopyToNewVersion)
        {
            Formula.TemplateId = _sourceRecipe.RecipeTemplate.Id;
            Formula.VersionInformation = new();
            Formula.Code = _sourceRecipe.Code;
            Formula.SiteId = _sourceRecipe.SiteId;
            Formula.ModelAnimalGroupName = _sourceRecipe.ModelAnimalGroupName;
            Formula.AnimalTypeId = _sourceRecipe.AnimalTypeId;
            Formula.FolderId = _sourceRecipe.FolderId;

            // This reduces to "not customer-specific, or customer id above 0". For example, a
            // customer-specific copy with CustomerId 0 skips the version lookup.
            if (!_copyContext.IsCustomerSpecific || (_copyContext.IsCustomerSpecific &&
                                                     _copyContext.TargetEntity.CustomerId > 0))
            {
                await CopyToNewVersionHelper.SetNextRecipeVersion(this, _copyContext.TargetEntity,
                    _copyContext.CopyArgument as CopyRecipeArgument);
            }
        }
        else
        {
            // Unticking clears the master link and the argument flag, so the copy no longer counts
            // as a new version.
            Formula.FormulaMasterGuid = null;
            (_copyContext.CopyArgument as CopyRecipeArgument)!.IsCopyToNewVersion = false;
        }

        // Called last, after every Formula and argument change is done.
        await Wizard.TriggerPendingChanges();
    }

    private Task OnCopySubRecipesToNewSubRecipesEdited(bool isCopySubRecipes)
    {
        // Runs only when the box is both ticked and shown. The page being replaced must be
        // registered; its successor goes in at PageIndex + 1 and becomes the finisher.
        if (isCopySubRecipes && ShowChangeSubRecipes)
        {
            if (Wizard.HasPage<ChangeFormulaFieldsViewModel<Recipe>>())
            {
                var changeRecipeAndSubRecipesFieldsViewModel = new ChangeRecipeAndSubRecipesFieldsViewModel(_copyContext);

                Wizard.UnregisterPage<ChangeFormulaFieldsViewModel<Recipe>>();
                Wizard.RegisterPage<ChangeRecipeAndSubRecipesFieldsViewModel>(
                    changeRecipeAndSubRecipesFieldsViewModel, PageIndex + 1);
                Wizard.RegisterFinisher(changeRecipeAndSubRecipesFieldsViewModel);
            }
        }
        else
        {
            // The reverse swap, taken when the box is unticked or hidden.
            if (Wizard.HasPage<ChangeRecipeAndSubRecipesFieldsViewModel>())
            {
                var ChangeRecipeFieldsViewModel = new ChangeFormulaFieldsViewModel<Recipe>(_copyContext);

                Wizard.UnregisterPage<ChangeRecipeAndSubRecipesFieldsViewModel>();
                Wizard.RegisterPage<ChangeFormulaFieldsViewModel<Recipe>>(
                    ChangeRecipeFieldsViewModel, PageIndex + 1);
                Wizard.RegisterFinisher(ChangeRecipeFieldsViewModel);
            }
        }

        // Nothing is awaited here, so the returned task is already complete.
        return Task.CompletedTask;
    }

    public override async Task<bool> EvaluatePage()
    {
        // A failure from the base is returned as is, before the product-master check runs.
        var baseResult = await base.EvaluatePage();
        if (!baseResult)
        {
            return baseResult;
        }

        var appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        // A failed check adds a message built from the template's code and description.
        if (!RecipeProductMasterValidationHelper.ValidateProductMasterCreation(Formula.TemplateId, Permissions,
                appSettings))
        {
            Errors.Add(new TokenWithParameters(BestmixToken.ErrMsg_MissingFieldsForRecipeTemplate)
                .WithParameter(Formula.RecipeTemplate.Code)
                .WithParameter(Formula.RecipeTemplate.DescriptionOrNoDescription));
        }

        // True only when the error list is empty, which includes any errors added earlier.
        return !Errors.Any();
    }

    public override async Task OnDeactivated(bool close)
    {
        await base.OnDeactivated(close);
        // Saving only while the checkbox is visible means the value forced to false by
        // OnActivated, when the checkbox is hidden, never overwrites the stored preference.
        if (IsCopyIncludedVisible)
        {
            UserSettingsService.Data.SetValueForKey(
                UserSettingKey.UserSettingsRecipe_CopyChangeSubRecipes.Name, Formula.IsCopySubRecipes.ToJson());
        }
    }
}
