/*
 * Decides which report control a field dragged from the designer's field list turns into.
 * CreateItemOverride checks the node's data source and the member type that data source reports.
 * It then builds an XRLabel from one of the two static factories or an XRCheckBox, sizes it,
 * optionally binds it, and wraps it as a diagram item through the root item's factory. As a side
 * effect it sets defaultSize, so DefaultItemSize reports the size of the last custom item built
 * and the base size before that.
 */
using System.ComponentModel;
using System.Windows;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using DevExpress.Data.Browsing.Design;
using DevExpress.Xpf.Diagram;
using DevExpress.Xpf.Reports.UserDesigner.FieldList;
using DevExpress.Xpf.Reports.UserDesigner.FieldList.Native;
using DevExpress.Xpf.Reports.UserDesigner.Native;
using DevExpress.Xpf.Reports.UserDesigner.Toolbox;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using DevExpress.XtraReports.UI;
using Norrorel.Framework;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;

namespace Bestmix.Frontend.Reporting.Helpers;

/// <summary>
/// Field list drag tool. For a NorrorelReportDataSource, it turns text-like fields into labels and
/// bool fields into check boxes. Every other case goes to the default tool.
/// </summary>
public class NorrorelFieldListNodeTool : FieldListNodeXRTool
{
    /// <summary>
    /// Stays null until CreateItemOverride builds a label or check box. After that it keeps the
    /// size of the most recent such item, even when later calls fall back to the base tool.
    /// </summary>
    private Size? defaultSize = null;

    public override Size? DefaultItemSize => defaultSize ?? base.DefaultItemSize;
    
    /// <summary>
    /// Must be assigned before a text-like field is dragged. The label branch calls one of the two
    /// factories without a null check, choosing by the data source's UsedInLabeling flag.
    /// </summary>
    public static Func<XRLabel> CreateReportingControl { get; set; }
    
    public static Func<XRLabel> CreateLabelingControl { get; set; }
    
    private readonly FieldListNodeBase fieldListNode;

    public NorrorelFieldListNodeTool(FieldListNodeBase fieldListNode)
        : base(fieldListNode)
    {
        this.fieldListNode = fieldListNode;
    }

    protected override DiagramItem? CreateItemOverride(XRDiagramControl diagram)
    {
        // Data source nodes themselves, and fields from any other kind of data source, are handled
        // entirely by the default tool.
        if (fieldListNode.IsDataSourceNode || !(fieldListNode.DataSource is NorrorelReportDataSource))
            return base.CreateItemOverride(diagram);

        var reportDs = (NorrorelReportDataSource)fieldListNode.DataSource;
        
        XRLabel? control = null;
        
        //We want to see all localevalue as text.
        var type = reportDs.GetDataMemberProperType(fieldListNode.DataMember);
        // A plain string only becomes a label when the data source is used for labeling. Otherwise
        // a string falls through to the bool check and then to the base tool.
        if (type.Is<LocaleValue>() || type.Is<ITypedValue>() 
                                   || type.Is<IMultiLanguageTextRead>() 
                                   || type.Is<LabelLocaleValues>()
                                   || (reportDs.UsedInLabeling && fieldListNode.TypeSpecifics == TypeSpecifics.String))
        {
            control = reportDs.UsedInLabeling ? CreateLabelingControl() : CreateReportingControl();
            defaultSize = XRControlDiagramItem.DefaultSize;
            // Converts the diagram's default width and height into the control's float units for
            // its Dpi, so the label matches the item size that DefaultItemSize reports.
            control.WidthF = BoundsConverter.ToFloat(defaultSize.Value.Width, control.Dpi);
            control.HeightF = BoundsConverter.ToFloat(defaultSize.Value.Height, control.Dpi);

            
            // The Value binding to the dragged member is added only in Bindings mode. In any other
            // mode the label is returned with no binding.
            if (diagram.RootItem.DataBindingMode == DataBindingMode.Bindings)
            {
                XRBinding expressionBinding = new XRBinding("Value", this.fieldListNode.DataSource, this.fieldListNode.DataMember);
                control.DataBindings.Add(expressionBinding);
            }

            return diagram.RootItem.Factory.GetModel((IComponent)control);
        }
        else if (this.fieldListNode.TypeSpecifics == TypeSpecifics.Bool)
        {
            // The check box is reported as 15 wide and 23 high through DefaultItemSize while this
            // item is placed.
            defaultSize = new Size(15, 23);
            XRCheckBox component = new XRCheckBox()
            {
                Text = ""
            };
            
            // In Bindings mode the check box gets an expression binding on Text for BeforePrint
            // with an empty expression, so it is not tied to the dragged member here.
            if (((IXRTool)this).Diagram.RootItem.DataBindingMode == DataBindingMode.Bindings)
            {
                ExpressionBinding expressionBinding = new ExpressionBinding("BeforePrint", "Text", "");
                component.SetExpressionBindingAndInvalidate(expressionBinding, "Text");
            }

            return diagram.RootItem.Factory.GetModel((IComponent)component);
        }
        
        // Types that are neither text-like nor bool, such as numbers or dates, go to the default
        // tool.
        return base.CreateItemOverride(diagram);
    }
}
