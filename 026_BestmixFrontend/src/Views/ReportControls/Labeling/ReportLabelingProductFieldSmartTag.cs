/*
 * Provides the smart-tag form for a labeling product field, where the user picks a label language
 * option and, only for the fixed-language option, a specific data language. The form binds to this
 * tag, whose properties are kept through GetPropertyValue/SetPropertyValue. Choosing any other
 * option clears the override language, so OverrideLanguage reflects whether a fixed language is in
 * force. The language list is fetched synchronously once and cached.
 */
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Reporting.ReportProperty;
using Bestmix.Frontend.ViewModels.Builders;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Helpers;
using Bestmix.Domain;
using Bestmix.Frontend.Reporting.Helpers;
using System.Windows;
using NorrorelApplication = Norrorel.Framework.NorrorelEnums.NorrorelApplication;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;   

public class ReportLabelingProductFieldSmartTag : SmartTagViewModelBase
{
    private IList<ListDataLanguage> _refDatalanguages;

    public INorrorelFormContext FormContext { get; set; }

    public ReportLabelingProductFieldSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices) : base(reportModel)
    {
        var formCtx = new NorrorelFormContext<ReportLabelingProductFieldSmartTag>();
        // Wider labels and a height cap keep the two-field form compact in the designer popup.
        formCtx.LabelWidth = 275;
        formCtx.MaxHeight = 300;
        
        // The option change goes through OnLabelLanguageOptionChanged rather than a plain setter,
        // so the dependent language field can be reset.
        formCtx.AddFieldEnumLookup(BestmixToken.Field_LabelLanguage, x => x.LabelLanguageOptionName, BestmixLabelLanguageOption.GetAll(), OnLabelLanguageOptionChanged, Norrorel.Framework.Enums.DisplayWidth.Auto);
        
        var gridCtxLanguage = builderServices.GridContextBuilder
            .CreateLookupEditContext<ListDataLanguage>(GetDataLanguages())
            .WithLookupValueMember(x => x.Id);
        // Indented and shown only while IsLanguageOptionVisible holds, so it reads as a sub-option
        // of the fixed-language choice.
        formCtx.AddFieldLookupedit(NorrorelTranslateToken.Field_Language, x => x.OverrideLanguageId, gridCtxLanguage, 
                Norrorel.Framework.Enums.DisplayWidth.Characters300, refId   => Task.FromResult(OverrideLanguageId = refId))
                .WithIndentation(25)
                .WithDynamicIsVisible(() => IsLanguageOptionVisible)
                .WithHideClear(true);

        formCtx.Entity = this;
        FormContext = formCtx;
    }

    private Task OnLabelLanguageOptionChanged(string labelLanguageName)
    {
        LabelLanguageOptionName = labelLanguageName;
        // For example, switching from FixedLanguage to another option sets OverrideLanguageId to
        // null, and OverrideLanguage becomes false.
        if (LabelLanguageOptionName != BestmixLabelLanguageOption.FixedLanguage.Name)
            OverrideLanguageId = null;

        return Task.CompletedTask;
    }

    public INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    /// <summary>
    /// Blocks until the API returns on first use; later calls reuse the cached list unless the
    /// result was null.
    /// </summary>
    public IList<ListDataLanguage> GetDataLanguages() =>
        _refDatalanguages ??= AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListDataLanguage>());

    public bool OverrideLanguage => OverrideLanguageId.HasValue;


    public string LabelLanguageOptionName
    {
        get => GetPropertyValue(nameof(LabelLanguageOptionName)) as string;
        set => SetPropertyValue(nameof(LabelLanguageOptionName), value);
    }

    public bool IsLanguageOptionVisible => LabelLanguageOptionName == BestmixLabelLanguageOption.FixedLanguage.Name;

    public int? OverrideLanguageId
    {
        get => GetPropertyValue(nameof(OverrideLanguageId)) as int?;
        set => SetPropertyValue(nameof(OverrideLanguageId), value);
    }
}
