/*
 * Handles the text-content and tab-bookkeeping part of the layout component editor. It reacts to
 * changes of the font source and the content language, builds the form for the text preview
 * settings, and defines the tab indexes that TabErrors is keyed by. On a language change, the
 * chosen id is written into LayoutSettingsText before the content for that id is read, so the
 * shown ContentText follows the stored language. Both handlers finish synchronously and return
 * completed tasks.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using System.Threading.Tasks;

// ReSharper disable ConvertClosureToMethodGroup
namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation, IHasVersionLinkedToProduct, IHasIncludedProductionOrders
    {
        /// <summary>
        /// Holds one validation flag per tab, indexed by the TabIndexes value. Its length of 37
        /// matches the enum's values 0 to 36, so TextContent (7) reports its state through
        /// TabErrors[7]. Adding a tab means growing this array as well.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[37];

        private bool _isDirty = true;

        private NorrorelObservableCollection<LayoutComponentColumnOrder> _actualComponentColumnOrderCollection = new NorrorelObservableCollection<LayoutComponentColumnOrder>();
        private NorrorelObservableCollection<LayoutSettingCombinationValue> _LayoutSettingsCombinationObservableCollection = new NorrorelObservableCollection<LayoutSettingCombinationValue>();

        #region Actions

        /// <summary>
        /// Stores the chosen font source on the text settings and raises a change for
        /// CommandBarStyleType, so bindings to that property re-read it after the edit.
        /// </summary>
        private Task OnUseFontFromTextEdited(string useFontFromName)
        {
            LayoutSettingsText.UseFontFromName = useFontFromName;
            NotifyOfPropertyChange(() => CommandBarStyleType);

            return Task.CompletedTask;
        }

        private Task TextContentLanguageSelected(ListDataLanguage arg)
        {
            // A null selection is ignored and leaves the stored language and the shown text as
            // they were.
            if (arg == null)
            {
                return Task.CompletedTask;
            }

            // The language id is set first, so the settings already hold the new language when the
            // helper runs and when the text for arg.Id is fetched.
            LayoutSettingsText.LanguageId = arg.Id;
            SurroundWithPreTagsIfNecessary();
            // This writes the backing field directly, which is why the change notification for
            // ContentText is raised by hand on the next line.
            _contentText = LayoutSettingsText.Content.GetText(arg.Id);
            NotifyOfPropertyChange(() => ContentText);
            return Task.CompletedTask;
        }


        #endregion Actions

        #region Builder

        private INorrorelFormContext BuildTextPreviewSettingsFormContext()
        {
            // The form is created without an entity of its own. DynamicEntity below returns the
            // editor's current Entity each time it is asked, so the fields follow whichever entity
            // is loaded.
            NorrorelFormContext<LayoutComponent> context = new NorrorelFormContext<LayoutComponent>(null);
            var languageContext = GridContextBuilder.CreateLookupEditContext<ListDataLanguage>(() => AllDataLanguages, null);

            // The main language is required. Main and extra language selections are passed on
            // together with PreviewSettingsText, so the handlers update that settings object.
            // Extra languages are shown by their DescriptionOrNoDescription member.
            context.AddFieldLookupedit(BestmixToken.Field_MainLanguage, x => x.PreviewSettingsText.Language1, languageContext, DisplayWidth.WidthHalf, (argument) => Language1Selected(argument, PreviewSettingsText)).WithIsRequired(true);
            context.AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages, x => x.PreviewSettingsText.ExtraLanguages, DisplayWidth.Width2, () => AllDataLanguages, (argument) => ExtraLanguagesSelected(argument, PreviewSettingsText)).WithDisplayMember("DescriptionOrNoDescription");
            context.AddFieldText(BestmixToken.Field_LanguageSeparator, x => x.PreviewSettingsText.LanguageSeparator, DisplayWidth.WidthHalf);
            context.AddFieldCheckBox(BestmixToken.Field_MarkMissingTranslations, x => x.PreviewSettingsText.MarkMissingTranslations);

            context.DynamicEntity = () => this.Entity;

            return context;
        }
        #endregion Builder

        #region Enums

        // Items have to be in the same order as the definition tab control layout left to right
        private enum TabIndexes
        {
            General = 0,
            AnalysisParameters = 1,
            AnalysisValueSettings = 2,
            AnalysisFont = 3,
            CompositionParameters = 4,
            CompositionValueSettings = 5,
            CompositionFont = 6,
            TextContent = 7,
            ConditionalTextContent = 8,
            ConditionalTextConditions = 9,
            ConditionalTextTabIndexUsedEntities = 10,
            Combination = 11,
            GHSParameters = 12,
            GHSFont = 13,
            CompendiumParameters = 14,
            CompendiumFont = 15,
            AllergensParameters = 16,
            AllergensValueSettings = 17,
            AllergensFont = 18,
            ServingParameters = 19,
            ServingValueSettings = 20,
            ServingFont = 21,
            ClaimParameters = 22,
            ClaimValueSettings = 23,
            ClaimFont = 24,
            PackagingParameters = 25,
            PackagingFont = 26,
            ConditionalTextPreviewSettings = 27,
            AnalysisPreviewSettings = 28,
            CompositionPreviewSettings = 29,
            CombinationPreviewSettings = 30,
            GHSPreviewSettings = 31,
            CompendiumPreviewSettings = 32,
            AllergensPreviewSettings = 33,
            ServingPreviewSettings = 34,
            ClaimPreviewSettings = 35,
            PackagingPreviewSettings = 36
        }


        #endregion
    }
}
