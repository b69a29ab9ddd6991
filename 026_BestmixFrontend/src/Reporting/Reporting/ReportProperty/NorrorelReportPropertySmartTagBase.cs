/*
 * Shared smart tag logic for report properties. Choosing a data binding sets
 * ReportBindingExpression, which together with ValueIndex derives BindingExpression. That setter
 * replaces the selected control's expression bindings with a single BeforePrint binding on
 * ValueObjects. AddReportProperties picks a default ReportPropertyName and, when several
 * properties exist, adds one checkbox per visible property; ShowProperty keeps only the chosen one
 * checked. Subclasses call InitializeContext, AddDataSource and AddReportProperties on their form
 * context, then set it as FormContext.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Frontend.Reporting.Helpers;
using Norrorel.Framework.Reporting;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using DevExpress.XtraReports.UI;

namespace Bestmix.Frontend.Reporting.Reporting.ReportProperty;

public abstract class NorrorelReportPropertySmartTagBase<TVal, TList> : SmartTagViewModelBase
{
    public abstract IList<TList> GetReferenceObjects();

    public INorrorelFormContext FormContext
    {
        get;
        set;
    }

    public string BindingExpression
    {
        get
        {
            return GetBindingValue("ValueObjects") as string;
        }
        set
        {
            var ebinding = new ExpressionBinding("BeforePrint", "ValueObjects", value);
            var exbindings = (ReportModel.SelectedModel.XRObject as XRControl)?.ExpressionBindings;
            // Clearing first leaves this as the control's only expression binding. If the selected
            // object is not an XRControl, the value is dropped.
            exbindings?.Clear();
            exbindings?.Add(ebinding);
        }
    }

    public string ReportBindingExpression
    {
        get
        {
            return GetPropertyValue("ReportBindingExpression") as string;
        }
        set
        {
            SetPropertyValue("ReportBindingExpression", value);
            // Recomputed on every set so the binding follows the current ValueIndex. The
            // ValueIndex setter does the same from its side, so the order in which both are set
            // does not matter.
            BindingExpression = GetBindingExpression(value, ValueIndex);
        }
    }

    private string GetBindingExpression(string value, int? valueIndex)
    {
        // With an index and a dot, the last segment is cut off: "Order.Lines.Amount" with
        // ValueIndex 0 binds "Order.Lines". Without an index, without a dot, or on null, the value
        // passes unchanged.
        return valueIndex.HasValue && value != null && value.IndexOf('.') > -1 ? value.Substring(0, value.LastIndexOf('.')) : value;
    }

    public string ReportPropertyName
    {
        get
        {
            return GetPropertyValue("ReportPropertyName") as string;
        }
        set
        {
            SetPropertyValue("ReportPropertyName", value);
        }
    }

    public int? ReferenceObjectId
    {
        get
        {
            return GetPropertyValue("ReferenceObjectId") as int?;
        }
        set
        {
            SetPropertyValue("ReferenceObjectId", value);
        }
    }

    public int? ValueIndex
    {
        get
        {
            return GetPropertyValue("ValueIndex") as int?;
        }
        set
        {
            SetPropertyValue("ValueIndex", value);
            BindingExpression = GetBindingExpression(ReportBindingExpression, value);
        }
    }

    /// <summary>
    /// Checkbox state per property name, filled by AddReportProperties and kept in step by
    /// ShowProperty.
    /// </summary>
    public Dictionary<string, BoolWrapper> ShowReportProperties { get; set; } = new Dictionary<string, BoolWrapper>();

    public NorrorelReportPropertySmartTagBase(XtraReportDiagramItem reportModel) : base(reportModel)
    {
    }

    public static void InitializeContext<T>(NorrorelFormContext<T> ctx) where T : NorrorelReportPropertySmartTagBase<TVal, TList>
    {
        ctx.LabelWidth = 275;
        ctx.MaxHeight = 300;
    }

    public void AddDataSource<T>(XtraReportDiagramItem reportModel, NorrorelFormContext<T> ctx) where T : NorrorelReportPropertySmartTagBase<TVal, TList>
    {
        ctx.AddFieldTitle(NorrorelTranslateToken.Report_DataSource);

        // Candidate binding expressions for TVal. The data source passed is null when the report's
        // source is not a NorrorelReportDataSource.
        var dss = ReportSmartTagHelper.CreateBindingExpressions<TVal>(reportModel.DataSource as NorrorelReportDataSource);

        var expGridContext = new NorrorelGridContext<string>();
        // The items are plain strings, so the single column shows each string itself.
        expGridContext.AddFieldLabel(NorrorelTranslateToken.Value, x => x).WidthInStars = 1;
        expGridContext.LookupDisplayMember = "";
        expGridContext.LookupValueMember = "";
        expGridContext.ShowColumnHeaders = false;
        expGridContext.ShowAutoFilterRow = false;
        expGridContext.Items = dss;
        expGridContext.EmptyStatesManager.ViewSize = Norrorel.Framework.Frontend.Classes.EmptyStatesView.EEmptyStatesViewSize.BoundedToContext;

        // Picking a row goes through the ReportBindingExpression setter, which rewrites the
        // control's expression binding.
        ctx.AddFieldLookupedit(NorrorelTranslateToken.Report_Databinding, (T x) => x.ReportBindingExpression, expGridContext, DisplayWidth._300, x => Task.FromResult(ReportBindingExpression = x));

        ctx.AddFieldNumericInt(NorrorelTranslateToken.Report_Index, x => x.ValueIndex, DisplayWidth._150).WithInformationToken(NorrorelTranslateToken.Report_Index_Information);
    }

    public void AddReportProperties<T>(NorrorelFormContext<T> ctx, string forDomainTypeName, INorrorelClientContext clientContext) where T : NorrorelReportPropertySmartTagBase<TVal, TList>
    {
        var reportProperties = NorrorelMetaModel.GetClassInfo(typeof(TVal)).GetReportProperties(forDomainTypeName, Norrorel.Framework.Attributes.DomainPropertyAttributes.ReportPropertyAttribute.ShowReportProperty.AdminOrHigher);

        //When no ReportProperty is set when dropping the property on the report, it defaults to the first (if present)
        if (string.IsNullOrEmpty(ReportPropertyName)) ReportPropertyName = reportProperties.FirstOrDefault()?.ReportPropertyName;

        // With one property or none there is nothing to choose, so no checkboxes are added and the
        // default chosen above stands.
        if (reportProperties.Count > 1)
        {
            ctx.AddFieldTitle(NorrorelTranslateToken.Report_ChooseProperty);

            foreach (var prop in reportProperties)
            {
                if (!IsPropVisibleByApplicationSetting(prop, clientContext.ApplicationSettings)) continue;
                if (!IsPropVisibleByFeatures(prop, clientContext.Permissions)) continue;

                // Only the currently chosen property starts checked.
                ShowReportProperties[prop.ReportPropertyName] = new BoolWrapper(ReportPropertyName == prop.ReportPropertyName);

                // Each lambda captures its own loop variable, so every checkbox reads and writes
                // its own entry.
                ctx.AddFieldCheckBox(prop.ReportPropertyName.AsToken(),
                    x => x.ShowReportProperties[prop.ReportPropertyName].Flag,
                    b => ShowProperty(prop.ReportPropertyName, b));
            }
        }
    }

    protected async Task ShowProperty(string propname, bool show)
    {
        // Checking a box selects that property and unchecks the rest, so the boxes act like radio
        // buttons. Unchecking does nothing here, and the stored name stays.
        if (show)
        {
            SetPropertyValue("ReportPropertyName", propname);

            ShowReportProperties
                .Where(x => x.Key != propname)
                .ForEach(x => ShowReportProperties[x.Key].Flag = false);
            ShowReportProperties
                .Where(x => x.Key == propname)
                .ForEach(x => ShowReportProperties[x.Key].Flag = true);
        }
        // Completes synchronously, returning a finished task to the checkbox callback.
        await Task.FromResult(true);
    }
    
    private bool IsPropVisibleByApplicationSetting(MetaModelFieldInfo prop, Dictionary<string, IApplicationSetting> applicationSettingsByKey)
    {
        // Properties without a setting key are always visible.
        if (string.IsNullOrEmpty(prop.ReportPropertyApplicationSettingKey)) return true;

        // A key with no settings to check it against is an error rather than a reason to hide the
        // property.
        if (applicationSettingsByKey == null) 
            throw new System.ArgumentException($"The ApplicationSttingsByKey must be filled in and passed to the {nameof(NorrorelReportDataSource)}");

        // A missing setting hides the property, as in the data source; a setting whose value is
        // not a bool throws ArgumentException.
        if (!applicationSettingsByKey.TryGetValue(prop.ReportPropertyApplicationSettingKey, out var appsetting)) return false;
        return appsetting.Value is bool ? (bool)appsetting.Value : throw new System.ArgumentException($"The application setting '{prop.ReportPropertyApplicationSettingKey}', set on the ReportProperty '{prop.FullName}' MUST be of type bool");
    }

    private bool IsPropVisibleByFeatures(MetaModelFieldInfo prop, PermissionSet permissions)
    {
        // Visible when no permissions are given, when the property names no features, or when any
        // one of its features is held: a property with features A and B is still shown to a user
        // who has only B.
        return permissions is null
               || prop.ReportPropertyFeatures.IsNullOrEmpty()
               || prop.ReportPropertyFeatures.Any(x => permissions.HasFeature(x));
    }
}
