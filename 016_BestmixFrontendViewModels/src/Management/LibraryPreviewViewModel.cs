/*
 * Shows a rendered preview of a library's formatted text in a main language plus optional extra
 * languages. The constructor picks the starting main language from the library, or from the list
 * value matching the given field-list code. OnInitialized then loads and sorts all data languages,
 * builds the form context whose fields edit Language1Id, ExtraLanguageIds and
 * Library.RemoveLineSpacing, and renders once. GeneratePreview turns the chosen text into
 * per-language values, optionally strips tags, joins them and hands the result to SetPreviewText,
 * which PreviewText bindings observe.
 */
using System.Collections;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Library = Bestmix.Domain.DomainObjects.Library;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// The view is taken from ListOfIngredientsPreviewViewModel rather than from a view of its own.
    /// </summary>
    [UseViewFrom(typeof(ListOfIngredientsPreviewViewModel))]
    public class LibraryPreviewViewModel : ViewModelBase
    {
        #region Private fields

        private IList<ListDataLanguage> _allDataLanguages;
        private List<ListParameter> _filteredParameters;
        private Norrorel.Framework.UserSettings.Controls.WindowUserSetting _windowUserSetting;
        private Library _library;
        private string _selectedFieldListCode;
        /// <summary>
        /// Starts empty with the DataLanguage domain type, so the first preview uses only the main
        /// language until extra languages are picked.
        /// </summary>
        private EntityIdBlobCollection _extraLanguageIds = new EntityIdBlobCollection(BestmixDomainType.DataLanguage);

        private int _language1Id;
        private INorrorelFormContext _languagesFormContext;

        private string _previewText;

        #endregion

        public IList<ListDataLanguage> AllDataLanguages
        {
            get => _allDataLanguages;
            private set
            {
                // Equals on two lists compares references, so assigning a fresh list always raises
                // the events; Language1 is notified too because it is looked up in this list.
                if (Equals(_allDataLanguages, value))
                {
                    return;
                }

                _allDataLanguages = value;
                OnPropertyChanged(nameof(Language1));
                OnPropertyChanged(nameof(AllDataLanguages));
            }
        }

        public List<ListParameter> FilteredParameters
        {
            get => _filteredParameters;
            private set
            {
                if (Equals(_filteredParameters, value))
                {
                    return;
                }

                _filteredParameters = value;
                OnPropertyChanged(nameof(FilteredParameters));
            }
        }

        public Norrorel.Framework.UserSettings.Controls.WindowUserSetting WindowUserSetting
        {
            get => _windowUserSetting;
            set
            {
                if (Equals(_windowUserSetting, value))
                {
                    return;
                }

                _windowUserSetting = value;
                OnPropertyChanged(nameof(WindowUserSetting));
            }
        }

        public Library Library
        {
            get => _library;
            set
            {
                if (Equals(_library, value))
                {
                    return;
                }

                _library = value;
                OnPropertyChanged(nameof(Library));
            }
        }

        public string SelectedFieldListCode
        {
            get => _selectedFieldListCode;
            private set
            {
                if (string.Equals(_selectedFieldListCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedFieldListCode = value;
                OnPropertyChanged(nameof(SelectedFieldListCode));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_ShowPreview;

        public override NorrorelImage Image => BestmixDomainType.Library.Image;

        public int Language1Id
        {
            get => _language1Id;
            set
            {
                if (_language1Id == value)
                {
                    return;
                }

                _language1Id = value;
                // Language1 is derived from this id, so its binding is refreshed as well.
                OnPropertyChanged(nameof(Language1));
                OnPropertyChanged(nameof(Language1Id));
            }
        }

        /// <summary>
        /// Null when no language carries the id, e.g. Language1Id 0 left by a field-list code
        /// without a matching list value.
        /// </summary>
        public ListDataLanguage Language1 => AllDataLanguages.SingleOrDefault(x => x.Id == Language1Id);

        public EntityIdBlobCollection ExtraLanguageIds
        {
            get => _extraLanguageIds;
            set
            {
                if (Equals(_extraLanguageIds, value))
                {
                    return;
                }

                _extraLanguageIds = value;
                OnPropertyChanged(nameof(ExtraLanguages));
                OnPropertyChanged(nameof(ExtraLanguageIds));
            }
        }

        /// <summary>
        /// Built anew on each read from the collection's list objects, so adding to the returned
        /// list does not change ExtraLanguageIds.
        /// </summary>
        public List<ListDataLanguage> ExtraLanguages => new List<ListDataLanguage>(ExtraLanguageIds.ListObjects.Cast<ListDataLanguage>());

        public INorrorelFormContext LanguagesFormContext
        {
            get => _languagesFormContext;
            set
            {
                if (Equals(_languagesFormContext, value))
                {
                    return;
                }

                _languagesFormContext = value;
                OnPropertyChanged(nameof(LanguagesFormContext));
            }
        }

        public string PreviewText
        {
            get => _previewText;
            set
            {
                if (string.Equals(_previewText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _previewText = value;

                OnPropertyChanged(nameof(PreviewText));
            }
        }

        public LibraryPreviewViewModel(Library library, string selectedFieldListCode)
        {
            // The stored window setting is looked up or created under the list-of-ingredients
            // preview dialog key, matching the view borrowed from that dialog.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Recipe_ListOfIngredients_PreviewDialog, 800, 600);

            Library = library;
            SelectedFieldListCode = selectedFieldListCode;

            // Library types are compared by Name. For a field-list library the main language comes
            // from the list value whose Code equals the selected code, falling back to 0 when none
            // matches; other types leave Language1Id at 0.
            if (Library.LibraryType.Name == BestmixLibraryType.TextFormatted.Name)
            {
                Language1Id = library.LanguageId;
            }
            else if (Library.LibraryType.Name == BestmixLibraryType.TextFormattedTypeFieldList.Name)
            {
                Language1Id = library.ListValues.SingleOrDefault(x => x.Code == selectedFieldListCode)?.LanguageId ?? 0;
            }
        }

        #region Overrides
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Languages must be loaded before the form context is built and the preview generated,
            // since the lookup fields and Language1 read AllDataLanguages.
            IList<ListDataLanguage> dataLanguages = await ApiClient.GetListObjects<ListDataLanguage>(null);
            // Sorting by description gives the lookup and the checked combo box their display
            // order.
            AllDataLanguages = dataLanguages.OrderBy(x => x.DescriptionOrNoDescription).ToList();

            BuildLanguagesFormContext();

            GeneratePreview();
        }

        public void GeneratePreview()
        {
            // The main language id and the current extra ids decide which languages the
            // per-language values contain.
            var printSettings = new LabelPrintSettings(Language1Id, ExtraLanguageIds.EntityIds);
            var labelLibraryInfo = new LabelLibraryInfo();

            // Dispatch is on the subtype name string, and any other library type throws, so a new
            // library type needs its own case here.
            switch (Library.DomainSubTypeName)
            {
                case "TextFormatted":
                    {
                        labelLibraryInfo.TextContent = GetTextContentForLibrary(printSettings, Library.TextContent);
                        break;
                    }
                case "TextFormattedTypeFieldList":
                    {
                        // If no list value has the selected code, null text is passed on to
                        // CreateMultiLanguage.
                        labelLibraryInfo.TextContent = GetTextContentForLibrary(printSettings, Library.ListValues.SingleOrDefault(x => x.Code == SelectedFieldListCode)?.TextContent);
                        break;
                    }
                default:
                    {
                        throw new InvalidOperationException($"Unsupported BestmixLibraryType '{Library.DomainSubTypeName}'  in GeneratePreview!");
                    }
            }

            // Tags are removed from the per-language values in place; the null-conditional calls
            // skip this when there is no text content.
            if (Library.RemoveLineSpacing)
            {
                labelLibraryInfo.TextContent?.RemovePreTags();
                labelLibraryInfo.TextContent?.RemoveBodyAndParagraphTags();
            }

            var labelText = printSettings.CreateConcatMultiLanguage(labelLibraryInfo?.TextContent, true);

            SetPreviewText(labelText);
        }

        private LabelLocaleValues GetTextContentForLibrary(LabelPrintSettings printSettings, MultiLanguageText textContent)
        {
            return printSettings.CreateMultiLanguage(textContent);
        }

        private void BuildLanguagesFormContext()
        {
            var newFormContext = new NorrorelFormContext<LibraryPreviewViewModel>();

            var dataLanguageLookupContext = GridContextBuilder.CreateLookupEditContext(() => AllDataLanguages);

            // The setter callback stores the picked language's id, or 0 when the selection is
            // cleared; the preview is not re-rendered until GeneratePreview runs again.
            newFormContext.AddFieldLookupedit(
                BestmixToken.Field_MainLanguage,
                x => x.Language1,
                dataLanguageLookupContext,
                Norrorel.Framework.Enums.DisplayWidth.Auto, x => Task.FromResult(Language1Id = x?.Id ?? 0))
                .WithIsRequired(true);

            // Offers every data language by description; the picked items go through
            // ExtraLanguagesSelected.
            newFormContext.AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages, x => x.ExtraLanguages, Norrorel.Framework.Enums.DisplayWidth.Large, () => AllDataLanguages, ExtraLanguagesSelected)
                .WithDisplayMember(nameof(ListDataLanguage.DescriptionOrNoDescription));

            // Bound to the library's own flag; edits go through OnRemoveParagraphsEdited, which
            // re-renders the preview.
            newFormContext.AddFieldCheckBox(BestmixToken.Field_RemoveLineSpacing, x => x.Library.RemoveLineSpacing, OnRemoveParagraphsEdited);

            // Entity is set before the context is published through LanguagesFormContext, so the
            // bound fields resolve against this view model.
            newFormContext.Entity = this;

            LanguagesFormContext = newFormContext;
        }

        private async Task OnRemoveParagraphsEdited(bool arg)
        {
            // Writes straight onto the Library object passed to the constructor, so the caller's
            // instance sees the change too.
            Library.RemoveLineSpacing = arg;
            GeneratePreview();

            await Task.CompletedTask;
        }

        private Task ExtraLanguagesSelected(IEnumerable list)
        {
            // Nulls in the selection are dropped; e.g. picking languages with ids 3, 3 and 5 ends
            // up storing 3 and 5 after Distinct.
            IEnumerable<int> extraLanguages = list?.Cast<ListDataLanguage>().Where(x => x != null).Select(x => x.Id);

            // A null or empty selection becomes an empty array, so Distinct and the collection
            // constructor always get a sequence.
            if (extraLanguages.IsNullOrEmpty())
            {
                extraLanguages = new int[0];
            }

            // EntityIds is replaced on the existing collection rather than through the
            // ExtraLanguageIds setter, so ExtraLanguages gets no change notification here; the new
            // ids take effect on the next GeneratePreview call.
            ExtraLanguageIds.EntityIds = new NorrorelObservableCollection<int>(extraLanguages.Distinct());

            return Task.CompletedTask;
        }

        #endregion

        public void SetPreviewText(string previewText)
        {
            // Text that HtmlHelper judges empty is replaced by the literal NoPreview.
            if (Norrorel.Framework.Helpers.HtmlHelper.IsEmptyText(previewText))
            {
                PreviewText = "NoPreview";
                return;
            }

            PreviewText = previewText;
        }
    }
}
