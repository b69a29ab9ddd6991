/*
 * Builds the dialog that previews a recipe's list of ingredients for one layout component. The
 * constructor keeps the recipe and the ids chosen by the caller. OnInitialized loads the data
 * languages and the readable text-field list parameters, sets the main language to the client's
 * current data language, builds the form and renders a first preview. GeneratePreview sends the
 * recipe, ids and current selections to the API, adjusts the returned layout settings and turns
 * the result into HTML through SetPreviewText. The form callbacks only change the selections and
 * do not call GeneratePreview themselves.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Reporting.Labeling.Builders.Html;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class ListOfIngredientsPreviewViewModel : ViewModelBase
{
    public ListOfIngredientsPreviewViewModel(Recipe recipe, int layoutComponentId, int labelDefinitionId, int declarationSetId, int? alternativeSetId)
    {
        // Restores the saved window size for this dialog, or creates a setting that starts at 800
        // by 600.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Recipe_ListOfIngredients_PreviewDialog, 800, 600);
        Entity = recipe;
        LayoutComponentId = layoutComponentId;
        LabelDefinitionId = labelDefinitionId;
        DeclarationSetId = declarationSetId;
        AlternativeSetId = alternativeSetId;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Sorted by description so the language lookup and checked combo list them alphabetically.
        AllDataLanguages = [.. (await ApiClient.GetListObjects<ListDataLanguage>()).OrderBy(x => x.DescriptionOrNoDescription)];

        // Keeps only single- and multi-language text-field list parameters that are not report
        // parameters and that the user may read.
        FilteredParameters = [.. (await ApiClient.GetListObjects<ListParameter>()).Where(x =>
            (x.DomainSubTypeName == BestmixParameterType.TextFieldListParameter.Name ||
             x.DomainSubTypeName == BestmixParameterType.MultiLanguageTextFieldListParameter.Name) &&
             !x.IsReportParameter &&
             x.HasReadPermission
        ).OrderBy(x => x.DescriptionOrNoDescription)];

        // Set before GeneratePreview because the preview request sends Language1Id, and after the
        // language list loads so Language1 can resolve.
        Language1Id = ClientContext.CurrentDataLanguageId;
        BuildLanguagesFormContext();
        await GeneratePreview();
    }

    public readonly Recipe Entity;
    public readonly int LayoutComponentId;
    public readonly int LabelDefinitionId;
    public readonly int DeclarationSetId;
    public readonly int? AlternativeSetId;

    private IList<ListDataLanguage>? allDataLanguages;
    public IList<ListDataLanguage>? AllDataLanguages
    {
        get => allDataLanguages;
        private set
        {
            Set(() => AllDataLanguages, ref allDataLanguages, value);
            // Language1 is looked up in this list, so it must be re-announced when the list is
            // replaced.
            OnPropertyChanged(() => Language1);
        }
    }

    public List<ListParameter> FilteredParameters
    {
        get => filteredParameters;
        private set => Set(() => FilteredParameters, ref filteredParameters, value);
    }
    private List<ListParameter> filteredParameters;

    public WindowUserSetting WindowUserSetting
    {
        get => windowUserSetting;
        set => Set(() => WindowUserSetting, ref windowUserSetting, value);
    }
    private WindowUserSetting windowUserSetting;

    public override NorrorelTranslateToken? DisplayToken => BestmixToken.UiLabel_ListOfIngredientsPreview_Title;
    public override NorrorelImage? Image => BestmixDomainType.Label.Image;

    public int Language1Id
    {
        get => language1Id;
        set
        {
            // Returning early keeps an unchanged id from raising a second Language1 notification.
            if (language1Id == value)
            {
                return;
            }

            this.Set(() => Language1Id, ref language1Id, value);
            this.OnPropertyChanged(() => Language1);
        }
    }
    private int language1Id;

    /// <summary>
    /// Null when no loaded language has the id, as with the 0 stored when the main-language lookup
    /// is cleared.
    /// </summary>
    public ListDataLanguage? Language1 => AllDataLanguages.SingleOrDefault(x => x.Id == Language1Id);

    public EntityIdBlobCollection ExtraLanguageIds
    {
        get => extraLanguageIds;
        set
        {
            // Replacing the collection announces both the ids and the derived ExtraLanguages.
            // ExtraLanguagesSelected changes EntityIds inside the existing collection instead of
            // calling this setter.
            if (Equals(extraLanguageIds, value))
            {
                return;
            }

            extraLanguageIds = value;
            OnPropertyChanged(() => ExtraLanguages);
            OnPropertyChanged(() => ExtraLanguageIds);
        }
    }
    /// <summary>
    /// Starts empty and tied to the data-language domain type, so its ListObjects can be cast to
    /// ListDataLanguage.
    /// </summary>
    private EntityIdBlobCollection extraLanguageIds = new(BestmixDomainType.DataLanguage, []);
    /// <summary>
    /// Builds a new list on every read from the objects behind the stored ids.
    /// </summary>
    public List<ListDataLanguage> ExtraLanguages => [.. ExtraLanguageIds.ListObjects.Cast<ListDataLanguage>()];
    public EntityIdBlobCollection ParameterIds
    {
        get => parameterIds;
        set
        {
            if (Equals(parameterIds, value))
            {
                return;
            }

            parameterIds = value;
            OnPropertyChanged(() => Parameters);
            OnPropertyChanged(() => ParameterIds);
        }
    }
    /// <summary>
    /// Starts empty and tied to the parameter domain type, so its ListObjects can be cast to
    /// ListParameter.
    /// </summary>
    private EntityIdBlobCollection parameterIds = new(BestmixDomainType.Parameter, []);
    public List<ListParameter> Parameters => [.. ParameterIds.ListObjects.Cast<ListParameter>()];
    public INorrorelFormContext LanguagesFormContext
    {
        get => languagesFormContext;
        set => Set(() => LanguagesFormContext, ref languagesFormContext, value);
    }
    private INorrorelFormContext languagesFormContext;

    public string PreviewText
    {
        get => previewText;
        set
        {
            if (previewText == value)
            {
                return;
            }

            previewText = value;
            OnPropertyChanged(() => PreviewText);
        }
    }
    private string previewText;

    public async Task GeneratePreview()
    {
        FunctionResponse response = new();
        try
        {
            // The recipe under preview travels inside the argument object, together with the
            // current main language and the extra-language and parameter id collections.
            response = await ExecuteFunction(ApiFunction.GetLayoutComponentDataForPreviewInRecipe, new Recipe(),
                new GetLayoutComponentDataForPreviewInRecipeArg(Entity, LayoutComponentId, LabelDefinitionId, DeclarationSetId,
                    AlternativeSetId, Language1Id, ExtraLanguageIds, ParameterIds));
        }
        catch (Norrorel.Framework.Exceptions.NorrorelException ex) when (ex.Code == NorrorelExceptionCode.SelfReferencingLoopError)
        {
            // Only a self-referencing loop error is handled here. It shows an error box with the
            // exception's extra info and leaves PreviewText as it was. Other exceptions are not
            // caught.
            DialogProvider.ShowMessageBox(
                null,
                NorrorelTranslateToken.MsgBox_SelfReferencingLoopForLabelsDetected.WithParams(ex.ExtraInfo),
                NorrorelTranslateToken.MsgBox_SelfReferencingLoopDetectedTitle,
                image: MsgBoxImage.Error);
            return;
        }

        var jsonResult = response.Result.Json.FromJson<GetLayoutComponentDataForPreviewInRecipeResult>();
        var layoutComponentCompositionData = jsonResult.LayoutComponentCompositionData;
        var layoutSettingsComposition = jsonResult.LayoutSettingsComposition;
        // The layout settings take DeclareAs and SplitCategory from the composition data before
        // the builder reads them.
        layoutSettingsComposition.DeclareAs = layoutComponentCompositionData.DeclareAs;
        layoutSettingsComposition.SplitCategory = layoutComponentCompositionData.SplitCategory;
        var previewText = new LabelHtmlBuilderComposition(layoutComponentCompositionData, layoutSettingsComposition).BuildLabelString(soloComponent: true);
        // Empty HTML is swapped for a message inside SetPreviewText.
        SetPreviewText(previewText);
    }

    private void BuildLanguagesFormContext()
    {
        NorrorelFormContext<ListOfIngredientsPreviewViewModel> formContext = new();

        // The rows come from a lambda, so the lookup reads AllDataLanguages when it needs rows,
        // not when the form is built.
        var language1GridContext = GridContextBuilder.CreateLookupEditContext(() => AllDataLanguages);
        // Clearing the lookup stores 0, which Language1 does not match. The field is marked
        // required.
        formContext
            .AddFieldLookupedit(BestmixToken.Field_MainLanguage, x => x.Language1, language1GridContext,
                DisplayWidth.Triple, x => Task.FromResult(Language1Id = x?.Id ?? 0))
            .WithIsRequired();
        // Lists every loaded language by description. Each change is passed to
        // ExtraLanguagesSelected.
        formContext
            .AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages, x => x.ExtraLanguages, DisplayWidth.Sixfold,
                () => AllDataLanguages, ExtraLanguagesSelected)
            .WithDisplayMember(nameof(ListDataLanguage.DescriptionOrNoDescription));
        formContext
            .AddFieldTokenCheckedComboBox(BestmixToken.Field_Parameters, x => x.Parameters, DisplayWidth.Sixfold,
                () => FilteredParameters, ParametersSelected)
            .WithDisplayMember(nameof(ListParameter.DescriptionOrNoDescription));

        // Binds the field expressions such as x => x.Language1 to this view model.
        formContext.Entity = this;

        LanguagesFormContext = formContext;
    }

    private Task ExtraLanguagesSelected(System.Collections.IEnumerable? list)
    {
        // A null list, or a list with only null items, ends as an empty selection. Distinct drops
        // repeats, so picking ids 3, 5 and 3 stores 3 and 5.
        var selectedIds = list?.Cast<ListDataLanguage>().Where(x => x is not null).Select(x => x.Id);
        if (selectedIds.IsNullOrEmpty())
        {
            selectedIds = [];
        }
        ExtraLanguageIds.EntityIds = new NorrorelObservableCollection<int>(selectedIds.Distinct());
        return Task.CompletedTask;
    }

    private Task ParametersSelected(System.Collections.IEnumerable? list)
    {
        // Same rules as ExtraLanguagesSelected, but the ids go into ParameterIds.
        var selectedIds = list?.Cast<ListParameter>().Where(x => x is not null).Select(x => x.Id);
        if (selectedIds.IsNullOrEmpty())
        {
            selectedIds = [];
        }
        ParameterIds.EntityIds = new NorrorelObservableCollection<int>(selectedIds.Distinct());
        return Task.CompletedTask;
    }

    public void SetPreviewText(string previewText)
    {
        // When the built HTML has no text, the preview shows a translated message instead. The
        // message names the recipe's subtype in lower case and uses the default label style.
        if (HtmlHelper.IsEmptyText(previewText))
        {
            PreviewText = BestmixToken.UiLabel_NoResultingDataToPreviewForThisLayout
                .WithParamsToLower(Entity.DomainSubType.TranslateToken.TokenTranslatedValue).TokenTranslatedValue
                .ApplyStyle(LabelStyle.DefaultStyle);
        }
        else
        {
            PreviewText = previewText;
        }
    }

    // Stores the value through the base Set under the name of the property the lambda reads.
    private bool Set<T>(System.Linq.Expressions.Expression<System.Func<T>> property, ref T field, T value)
    {
        // The lambda body must be a plain member access such as () => PreviewText. Any other
        // expression makes this cast throw InvalidCastException.
        return Set(ref field, value, ((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);
    }
}
