/*
 * Builds the shared settings form for library-backed report controls. The constructor fetches the
 * library list once, filters it to the allowed library types, and adds a library lookup. When
 * language options are enabled, it also adds a label-language choice and an indented
 * fixed-language lookup that shows only while the fixed option is selected. Selected values are
 * kept through the base GetPropertyValue and SetPropertyValue rather than in fields of this class.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Norrorel.Framework.Helpers.AsyncHelpers;

namespace Bestmix.Frontend.Views.ReportControls.Library;

public abstract class ReportLibrarySmartTagBase : SmartTagViewModelBase
{
    public INorrorelFormContext FormContext { get; set; }

    public INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    /// <summary>
    /// Fetched synchronously on first call and cached; a null result is fetched again on the next
    /// call.
    /// </summary>
    public IList<Bestmix.Domain.ListObjects.ListLibrary> GetLibraries() => _refLibraries ??= RunSync(async () => await ApiClient.GetListObjects<Bestmix.Domain.ListObjects.ListLibrary>());
    private IList<Bestmix.Domain.ListObjects.ListLibrary> _refLibraries;

    /// <summary>
    /// Same lazy cache pattern for the data language list.
    /// </summary>
    public IList<Bestmix.Domain.ListObjects.ListDataLanguage> GetDataLanguages() => _refDatalanguages ??= RunSync(async () => await ApiClient.GetListObjects<Bestmix.Domain.ListObjects.ListDataLanguage>());
    private IList<Bestmix.Domain.ListObjects.ListDataLanguage> _refDatalanguages;

    protected ReportLibrarySmartTagBase(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices, BestmixLibraryType[] allowedLibraryTypes, bool allowFixedLanguage, bool showLanguageOptions = true)
        : base(reportModel)
    {
        // Typed to the base class so every derived smart tag shares the same field expressions.
        var ctx = new NorrorelFormContext<ReportLibrarySmartTagBase>
        {
            LabelWidth = 275,
            MaxHeight = 300
        };
        var libraryGridContext = builderServices.GridContextBuilder.CreateLookupEditContext(GetLibraries())
            .WithLookupValueMember(x => x.Id);
        // Only libraries whose DomainSubTypeName is among allowedLibraryTypes appear, e.g. just
        // the two image types for the image smart tag.
        libraryGridContext.FixedFilter = new NorrorelFilter<Bestmix.Domain.ListObjects.ListLibrary>(x => x.DomainSubTypeName, allowedLibraryTypes);
        ctx.AddFieldLookupedit(BestmixDomainType.Library.TranslateToken, x => x.LibraryId, libraryGridContext, DisplayWidth.Regular, refId => Task.FromResult(LibraryId = refId));

        if (showLanguageOptions)
        {
            // The option list depends on allowFixedLanguage. A change goes through
            // OnLabelLanguageOptionChanged, so a stale fixed language is cleared.
            ctx.AddFieldEnumLookup(BestmixToken.Field_LabelLanguage,  x => x.LabelLanguageOptionName, BestmixLabelLanguageOption.GetAll(allowFixedLanguage), labelLanguageName => OnLabelLanguageOptionChanged(labelLanguageName), DisplayWidth.Regular, false);
            var languageGridContext = builderServices.GridContextBuilder.CreateLookupEditContext(GetDataLanguages())
                .WithLookupValueMember(x => x.Id);
            // Indented under the option field, visible only while IsLanguageOptionVisible is true,
            // and with the clear button hidden.
            ctx.AddFieldLookupedit(BestmixToken.Field_FixedLanguage, x => x.LanguageId, languageGridContext, DisplayWidth.Regular, refId => Task.FromResult(LanguageId = refId))
                .WithIndentation(25)
                .WithDynamicIsVisible(() => IsLanguageOptionVisible)
                .WithHideClear(true);
        }
        ctx.Entity = this;
        FormContext = ctx;
    }

    /// <summary>
    /// Stores the option and, for any option other than FixedLanguage, sets LanguageId to null. For
    /// example, switching away from fixed language with LanguageId 3 leaves LanguageId null and
    /// OverrideLanguage false.
    /// </summary>
    private Task OnLabelLanguageOptionChanged(string labelLanguageName)
    {
        LabelLanguageOptionName = labelLanguageName;
        if (LabelLanguageOptionName != BestmixLabelLanguageOption.FixedLanguage.Name)
            LanguageId = null;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Null when the report model's data source is not a NorrorelReportDataSource.
    /// </summary>
    public NorrorelReportDataSource DataSource => ReportModel.DataSource as NorrorelReportDataSource;

    public int? LibraryId
    {
        get
        {
            // The as cast yields null when no value is stored or the stored value is not an int.
            return GetPropertyValue(nameof(LibraryId)) as int?;
        }
        set
        {
            SetPropertyValue(nameof(LibraryId), value);
        }
    }

    public string LabelLanguageOptionName
    {
        get
        {
            return GetPropertyValue(nameof(LabelLanguageOptionName)) as string;
        }
        set
        {
            SetPropertyValue(nameof(LabelLanguageOptionName), value);
        }
    }

    /// <summary>
    /// True only when the stored option name equals FixedLanguage's name.
    /// </summary>
    public bool IsLanguageOptionVisible => LabelLanguageOptionName == BestmixLabelLanguageOption.FixedLanguage.Name;
    /// <summary>
    /// True whenever LanguageId has a value, independent of the selected option.
    /// </summary>
    public bool OverrideLanguage => LanguageId.HasValue;
    public int? LanguageId
    {
        get
        {
            return GetPropertyValue(nameof(LanguageId)) as int?;
        }
        set
        {
            SetPropertyValue(nameof(LanguageId), value);
        }
    }
}
