/*
 * Provides the smart-tag editor for a table-parameter graph in the report designer. Its settings
 * (binding expression, selected parameter, color settings, scale type, legend position and font
 * name) live in the base class's name-keyed property store. The editor shows a form context built
 * from those settings. The parameter list is fetched once and cached. At construction and on each
 * parameter change, the chosen parameter is looked up, the color settings are aligned with its
 * table data, and then the whole form context is rebuilt.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Charting;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Helpers;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Charting;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.Reporting.Reporting.TableParameter;

public class ReportTableParameterGraphSmartTag : SmartTagViewModelBase, IHasColorSettings
{
    private readonly XtraReportDiagramItem? _reportModel;
    private readonly IGridContextBuilder _ctxBuilder;

    public ReportTableParameterGraphSmartTag(
        XtraReportDiagramItem? reportModel,
        IBuilderServices builderServices,
        IApplicationServices appServices)
        : base(reportModel)
    {
        _reportModel = reportModel;
        _ctxBuilder = builderServices.GridContextBuilder;

        // SingleOrDefault throws if two cached parameters share the id. It returns null when none
        // matches, and that null clears the color settings below.
        var parameter = GetReferenceObjects().SingleOrDefault(x => x.Id == ParameterId);

        SyncColorSettingsWithTableParameter(parameter?.TableData);
        // Colors are synced before the form is built, because the form's color editor is handed
        // the current ColorSettings list.
        FormContext = CreateFormContext(_reportModel, _ctxBuilder, parameter);
    }

    public object? Entity { get; set; }

    public INorrorelFormContext FormContext { get; set; }

    public string ReportBindingExpression
    {
        get => GetPropertyValue(nameof(ReportBindingExpression)) as string;
        set => SetPropertyValue(nameof(ReportBindingExpression), value);
    }

    public int? ParameterId
    {
        get => GetPropertyValue(nameof(ParameterId)) as int?;
        set => SetPropertyValue(nameof(ParameterId), value);
    }

    public List<ParameterChartColorSetting> ColorSettings
    {
        get => GetPropertyValue(nameof(ColorSettings)) as List<ParameterChartColorSetting>;
        set => SetPropertyValue(nameof(ColorSettings), value);
    }

    public string ArgumentScaleType
    {
        get => (string)GetPropertyValue(nameof(ArgumentScaleType));
        set => SetPropertyValue(nameof(ArgumentScaleType), value);
    }

    public string LegendPosition
    {
        get => (string)GetPropertyValue(nameof(LegendPosition));
        set => SetPropertyValue(nameof(LegendPosition), value);
    }

    /// <summary>
    /// Only the font name is stored, under the key FontName. The getter builds a new NorrorelFont
    /// from that name on every read, so no other font attributes are kept.
    /// </summary>
    public NorrorelFont Font
    {
        get
        {
            var fontName = (string)GetPropertyValue("FontName");
            return new NorrorelFont(fontName);
        }
        set
        {
            SetPropertyValue("FontName", value?.FontName);
        }
    }

    private INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    private ParameterValue GetParameterValue() => (ParameterValue)GetPropertyValue(nameof(ParameterValue));

    /// <summary>
    /// Lays out the editor from top to bottom. First comes a data-source section with the
    /// binding-expression lookup and the table-parameter lookup. Then comes a graph-design section
    /// with font, legend position, index scale type and per-parameter colors. Because Entity is
    /// this instance, every field binds to this instance's properties.
    /// </summary>
    private NorrorelFormContext<ReportTableParameterGraphSmartTag> CreateFormContext(
        XtraReportDiagramItem? reportModel,
        IGridContextBuilder ctxBuilder,
        ListParameter? parameter)
    {
        var loadingSheetContext = new NorrorelFormContext<ReportTableParameterGraphSmartTag>
        {
            LabelWidth = 300,
            MaxHeight = 300,
            Entity = this
        };

        loadingSheetContext.AddFieldTitle(NorrorelTranslateToken.Report_DataSource);
        // The candidate binding expressions come from the report's data source for ParameterValue.
        // They are shown as plain strings in a single column with no header.
        var bindingExpressions = ReportSmartTagHelper.CreateBindingExpressions<ParameterValue>(reportModel.DataSource as NorrorelReportDataSource);

        var gridContext = new NorrorelGridContext<string>
        {
            ShowColumnHeaders = false,
            ShowAutoFilterRow = false,
            Items = bindingExpressions,
            EmptyStatesManager =
            {
                ViewSize = EEmptyStatesViewSize.Standard
            }
        };
        gridContext.AddFieldLabel(NorrorelTranslateToken.Value, x => x).WidthInStars = 1;
        gridContext.LookupDisplayMember = "";
        gridContext.LookupValueMember = "";

        loadingSheetContext.AddFieldLookupedit<string>(
            NorrorelTranslateToken.Report_Databinding,
            x => x.ReportBindingExpression,
            gridContext,
            DisplayWidth.Standard300,
            x => { ReportBindingExpression = x; return Task.FromResult(x); });

        var parameters = ctxBuilder.CreateLookupEditContext(GetReferenceObjects())
            .WithLookupValueMember(x => x.Id);

        parameters.EmptyStatesManager.ViewSize = EEmptyStatesViewSize.Standard;
        // Only parameters whose data type is Table are offered, because the graph reads the
        // selected parameter's table data.
        parameters.FixedFilter = new NorrorelFilter<ListParameter>(x => x.DataTypeName, NorrorelFilterOperator.Equals, NorrorelDataType.Table.Name);

        // Picking a parameter goes through OnParameterIdChanged, which replaces this whole form
        // rather than only storing the value.
        loadingSheetContext.AddFieldLookupedit(
            BestmixDomainType.Parameter.TranslateToken,
            x => x.ParameterId,
            parameters,
            DisplayWidth.Standard300,
            OnParameterIdChanged);

        loadingSheetContext.AddFieldTitle(NorrorelTranslateToken.Report_GraphDesign);

        loadingSheetContext.AddFieldFontEdit(
            BestmixToken.Field_Font,
            x => x.Font,
            DisplayWidth.Standard300);

        loadingSheetContext.AddFieldEnumLookup(
            BestmixToken.UiLabel_LegendPosition,
            x => x.LegendPosition,
            BestmixChartLegendPosition.GetAll(),
            (string str) => { LegendPosition = str; return Task.CompletedTask; },
            DisplayWidth.Standard300,
            false);

        loadingSheetContext.AddFieldEnumLookup(
            BestmixToken.UiLabel_IndexScaleType,
            x => x.ArgumentScaleType,
            BestmixChartScaleType.GetAll(),
            (string str) => { ArgumentScaleType = str; return Task.CompletedTask; },
            DisplayWidth.Standard300,
            false);

        // Passes in the current color list together with the parameter's table data. When there is
        // no parameter, the list has already been emptied.
        loadingSheetContext.AddChartColorSettings(ColorSettings, parameter?.TableData, true);

        return loadingSheetContext;
    }

    /// <summary>
    /// The order matters. ParameterId is stored first so that the lookup finds the new parameter,
    /// then the colors are synced, and finally FormContext is replaced. The returned task is
    /// already complete.
    /// </summary>
    private Task OnParameterIdChanged(int? parameterId)
    {
        ParameterId = parameterId;
        var parameter = GetReferenceObjects().SingleOrDefault(x => x.Id == ParameterId);
        SyncColorSettingsWithTableParameter(parameter?.TableData);
        FormContext = CreateFormContext(_reportModel, _ctxBuilder, parameter);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Aligns ColorSettings with the table's graph-printable parameters and keeps existing entries,
    /// so their settings survive. Example: if the needed ids are {1, 2, 3} and settings exist for
    /// {2, 4}, settings for 1 and 3 are added and the one for 4 is removed, leaving 2, 1, 3 in that
    /// order.
    /// </summary>
    private void SyncColorSettingsWithTableParameter(ParameterTableData tableData)
    {
        // Creates the list in the property store on first use, so the code below never works on a
        // null list.
        ColorSettings ??= new List<ParameterChartColorSetting>();

        if (tableData is null)
        {
            ColorSettings.Clear();
            return;
        }

        // Step 1: Get all parameter IDs that need a color setting.
        var parameterIdsThatNeedAColorSetting = tableData.ParametersThatArePrintableOnAGraph
            .Select(x => x.Id)
            .ToList();

        var existingParameterIds = ColorSettings
            .Select(x => x.ParameterId)
            .ToList();

        // Step 2: Find the parameters that don't have a color setting yet.
        var parameterIdsWithoutColorSetting = parameterIdsThatNeedAColorSetting
            .Except(existingParameterIds);

        // Step 3: Add missing color settings.
        var missingColorSettings = parameterIdsWithoutColorSetting
            .Select(id => new ParameterChartColorSetting
            {
                ParameterId = id
            });

        ColorSettings.AddRange(missingColorSettings);

        // Step 4: Remove color settings that don't have a related parameter anymore.
        ColorSettings.RemoveAll(setting =>
        {
            return !parameterIdsThatNeedAColorSetting.Contains(setting.ParameterId);
        });
    }

    private IList<ListParameter> _parameters;

    /// <summary>
    /// Fetches every ListParameter synchronously on the first call and caches the result in
    /// _parameters. Later calls, including those after a parameter change, reuse that list without
    /// fetching again.
    /// </summary>
    private IList<ListParameter> GetReferenceObjects()
    {
        return _parameters ??= AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListParameter>());
    }
}
