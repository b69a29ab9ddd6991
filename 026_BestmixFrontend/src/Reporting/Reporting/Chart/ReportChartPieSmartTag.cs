/*
 * Provides the view model for the smart tag form of a pie chart in the report designer. Each
 * property reads and writes a named value on the chart item through GetPropertyValue and
 * SetPropertyValue. The pie font and the legend font are each stored as one DXFont, which
 * Font/FontSize and LegendFont/LegendFontSize split into name and size. The constructor builds the
 * form: a binding lookup limited to composition collections, value and legend column lookups fed
 * by DataColumnsValue and DataColumnsLegend, and the design fields. Setting
 * ReportBindingExpression refreshes DataColumnsConverter and refills both column collections,
 * which the lookups read on demand.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.ListObjects;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Helpers;
using Bestmix.Reporting.Reports.Table;
using DevExpress.Drawing;
using DevExpress.XtraReports.UI;

namespace Bestmix.Frontend.Reporting.Reporting.Chart;

public class ReportChartPieSmartTag : ReportChartSmartTagBase
{
    /// <summary>
    /// Is refilled in place by InitializeDataColumns rather than replaced, because the lookup built
    /// by CreateFieldLookup captured this exact instance. Assigning a new collection would leave
    /// that lookup showing the old one.
    /// </summary>
    public NorrorelObservableCollection<string> DataColumnsValue { get; set; } = [];

    public NorrorelObservableCollection<string> DataColumnsLegend { get; set; } = [];

    #region Public Properties

    /// <summary>
    /// The setter's order matters: it stores the expression, refreshes the converter's column list
    /// from it, then recomputes the value and legend columns from that list.
    /// </summary>
    public string? ReportBindingExpression
    {
        get => GetPropertyValue(nameof(ReportBindingExpression)) as string;
        set
        {
            SetPropertyValue(nameof(ReportBindingExpression), value);
            DataColumnsConverter.Refresh(value);
            InitializeDataColumns();
        }
    }

    public int? LibaryId
    {
        get => GetPropertyValue(nameof(LibaryId)) as int?;
        set => SetPropertyValue(nameof(LibaryId), value);
    }

    /// <summary>
    /// Reads Times New Roman when no DXFont is stored, and only the name round-trips. Setting a
    /// font rebuilds the DXFont from the new name and the current FontSize.
    /// </summary>
    public NorrorelFont Font
    {
        get => new((GetPropertyValue("PieFont") as DXFont)?.Name ?? "Times New Roman");
        set => SetPropertyValue("PieFont", new DXFont(value.FontName, FontSize));
    }

    public float FontSize
    {
        // Reads 10 when no DXFont is stored. Setting it rebuilds the pie font with the current
        // name and Regular style.
        get => (GetPropertyValue("PieFont") as DXFont)?.Size ?? 10;
        set => SetPropertyValue("PieFont", new DXFont(Font.FontName, value, DXFontStyle.Regular));
    }

    public string? Value
    {
        get => GetPropertyValue(nameof(Value)) as string;
        set => SetPropertyValue(nameof(Value), value);
    }

    public string? Description
    {
        // Is stored under the chart value name LegendDescription, which differs from this
        // property's name.
        get => GetPropertyValue("LegendDescription") as string;
        set => SetPropertyValue("LegendDescription", value);
    }

    public bool ShowLegend
    {
        // A missing or non-bool stored value reads as true, so the legend is shown by default.
        get => GetPropertyValue(nameof(ShowLegend)) as bool? ?? true;
        set => SetPropertyValue(nameof(ShowLegend), value);
    }

    public string? LegendPositionName
    {
        get => GetPropertyValue(nameof(LegendPositionName)) as string;
        set => SetPropertyValue(nameof(LegendPositionName), value);
    }

    public NorrorelFont LegendFont
    {
        get => new((GetPropertyValue(nameof(LegendFont)) as DXFont)?.Name ?? "Times New Roman");
        set => SetPropertyValue(nameof(LegendFont), new DXFont(value.FontName, LegendFontSize));
    }

    public float LegendFontSize
    {
        // Shares the LegendFont DXFont with LegendFont and defaults to 10 in the same way as
        // FontSize.
        get => (GetPropertyValue(nameof(LegendFont)) as DXFont)?.Size ?? 10;
        set => SetPropertyValue(nameof(LegendFont), new DXFont(LegendFont.FontName, value, DXFontStyle.Regular));
    }

    #endregion Public Properties

    public ReportChartPieSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel, builderServices)
    {
        var ctx = new NorrorelFormContext<ReportChartPieSmartTag>();

        InitializeBaseControls(ctx);

        // initialize property value
        LegendPositionName ??= BestmixChartLegendPosition.BottomLeft.Name;

        // Data source
        ctx.AddFieldTitle(NorrorelTranslateToken.Report_DataSource);

        var filteredHierarchy = new List<string> { "Composition", "Composition basis", "Composition concentrate" };
        
        // The null-forgiving operator hides a null list. If the data source is not a
        // NorrorelReportDataSource, the Where call below throws.
        var bindingExpressions = ReportSmartTagHelper.CreateBindingExpressions<ReportFormulaCompositionValue>(reportModel.DataSource as NorrorelReportDataSource)!;
        // Keeps only expressions whose path contains one of the bracketed names, for example any
        // path containing [Composition basis]. The test is a substring match anywhere in the path.
        bindingExpressions = bindingExpressions.
                    Where(x => filteredHierarchy.Any(y => x.Contains($"[{y}]"))).ToList();
        
        // Sets up a lookup over plain strings, where each item is its own display and value. That
        // is why the display and value members are empty and the single column is x => x.
        var bindingCtx = new NorrorelGridContext<string>();
        bindingCtx.AddFieldLabel(NorrorelTranslateToken.Value, x => x).WidthInStars = 1;

        bindingCtx.LookupDisplayMember = "";
        bindingCtx.LookupValueMember = "";
        bindingCtx.ShowColumnHeaders = false;
        bindingCtx.ShowAutoFilterRow = false;
        bindingCtx.Items = bindingExpressions;
        bindingCtx.EmptyStatesManager.ViewSize = Norrorel.Framework.Frontend.Classes.EmptyStatesView.EEmptyStatesViewSize.Normal;
        
        // An edit assigns through the property setter, so the value and legend column lists are
        // refreshed as soon as a new binding is picked.
        ctx.AddFieldLookupedit(NorrorelTranslateToken.Report_Databinding, x => x.ReportBindingExpression, bindingCtx, Norrorel.Framework.Enums.DisplayWidth.Auto, onFieldUserEdited: async x => ReportBindingExpression = x);

        // Reads DataColumnsValue lazily, so this lookup stays empty until InitializeDataColumns
        // runs at the end of the constructor.
        var fieldLookupViewModel = CreateFieldLookup(DataColumnsValue);

        ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Value, x => x.Value, fieldLookupViewModel, Norrorel.Framework.Enums.DisplayWidth.Auto, onFieldUserEdited: async x => Value = x);

        // Design
        ctx.AddFieldTitle(NorrorelTranslateToken.Report_GraphDesign);

        // GetTexts loads the library list once per smart tag and blocks on the API call. The
        // chosen entry's Id is stored as LibaryId.
        var libraryCtx = builderServices.GridContextBuilder.CreateLookupEditContext(GetTexts()).WithLookupValueMember(x => x.Id);

        ctx.AddFieldLookupedit(NorrorelTranslateToken.Report_Caption, x => x.LibaryId, libraryCtx, Norrorel.Framework.Enums.DisplayWidth.Auto, onFieldUserEdited: async libraryId => LibaryId = libraryId);

        // A size edit casts the spin's double to float and assigns FontSize, which rebuilds the
        // pie font with the current name.
        ctx.AddFontAndSizeEdit(NorrorelTranslateToken.Report_Font, x => x.Font, x => x.FontSize, async x => FontSize = (float)x!.Value );

        ctx.AddFieldCheckBox(BestmixToken.Report_ShowLegend, x => x.ShowLegend);
        
        var fieldLookupViewModel2 = CreateFieldLookup(DataColumnsLegend);
        
        ctx.AddFieldLookupedit(BestmixToken.Report_LegendDescription, x => x.Description, fieldLookupViewModel2, Norrorel.Framework.Enums.DisplayWidth.Auto, onFieldUserEdited: async x => Description = x);
        
        var legendPositions = BestmixChartLegendPosition.GetAll();
        
        // The position lookup lists every BestmixChartLegendPosition, and OnLegendPositionChanged
        // stores the chosen name.
        ctx.AddFieldEnumLookup(BestmixToken.Report_LegendPosition, x => x.LegendPositionName, legendPositions, OnLegendPositionChanged, Norrorel.Framework.Enums.DisplayWidth.Auto);
        ctx.AddFontAndSizeEdit(BestmixToken.Report_LegendFont, x => x.LegendFont, x => x.LegendFontSize, async x => LegendFontSize = (float)x!.Value );

        // The form binds to this instance, so every x => x.Property expression above reads and
        // writes these smart tag properties.
        ctx.Entity = this;

        FormContext = ctx;

        var norrorelDataSource = reportModel.DataSource as NorrorelReportDataSource;

        DataTablesConverter.Initialize(norrorelDataSource);

        // The report's calculated fields are given to the column converter together with the data
        // source.
        var calculatedFields = reportModel.GetXRObject<XtraReport>().CalculatedFields;

        DataColumnsConverter.Initialize(norrorelDataSource, calculatedFields);
        // Refreshing with the stored expression fills the column lists for a chart that already
        // has a binding when its smart tag opens.
        DataColumnsConverter.Refresh(ReportBindingExpression);

        InitializeDataColumns();
    }

    /// <summary>
    /// Returns without changes when the converter has no columns, which leaves earlier entries in
    /// place. Otherwise it clears both collections and refills them with exact name matches. For
    /// example, columns [%, Material code, Weight] give values [%] and legend [Material code].
    /// </summary>
    private void InitializeDataColumns()
    {
        var propNames = DataColumnsConverter.DataColumns;

        if (propNames is null)
            return;

        var filteredColumnsValue = new List<string> { "%", "% DM", "% ref" };

        DataColumnsValue.Clear();
        DataColumnsValue.AddRange(propNames.Where(x => filteredColumnsValue.Contains(x)).ToList());
        
        var filteredColumnsLegend = new List<string> { "Material code", "Material description", "Material extended description" };

        DataColumnsLegend.Clear();
        DataColumnsLegend.AddRange(propNames.Where(x => filteredColumnsLegend.Contains(x)).ToList());
    }

    /// <summary>
    /// DynamicItems returns the captured collection on each call, so the lookup always shows that
    /// collection's current contents.
    /// </summary>
    private static NorrorelGridContext<string> CreateFieldLookup(NorrorelObservableCollection<string> dataColumns)
    {
        var ctx = new NorrorelGridContext<string>();
        ctx.AddFieldLabel(NorrorelTranslateToken.Value, x => x).WidthInStars = 1;
        
        ctx.LookupDisplayMember = "";
        ctx.LookupValueMember = "";
        ctx.ShowColumnHeaders = false;
        ctx.ShowAutoFilterRow = false;
        ctx.EmptyStatesManager.ViewSize = Norrorel.Framework.Frontend.Classes.EmptyStatesView.EEmptyStatesViewSize.Normal;
        
        ctx.DynamicItems = () => dataColumns;
        
        return ctx;
    }
    
    /// <summary>
    /// Is the enum lookup's edit callback. It has no await and completes synchronously after
    /// storing the name.
    /// </summary>
    async Task OnLegendPositionChanged(string? arg)
    {
        LegendPositionName = arg;
    }
}
