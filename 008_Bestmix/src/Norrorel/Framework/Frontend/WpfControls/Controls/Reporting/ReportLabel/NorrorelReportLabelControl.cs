using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Helpers;
using DevExpress.Utils.Serializing;
using DevExpress.XtraReports.Expressions;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.ReportLabel
{
    /// <summary>
    /// A label control designed to display text based on report property expressions, allowing for dynamic text formatting
    /// and indentation.
    /// </summary>
    /// <remarks>This control is typically used as part of a reporting designer, where its behavior can be
    /// configured to update its content before printing. It supports custom indentation levels and integrates with
    /// localized values for internationalization scenarios.</remarks>
    [ToolboxItem(true)]
    [DisplayName("Label control")]
    [XRToolboxSubcategory(-1, -1)]
    public class NorrorelReportLabelControl : XRLabel
    {
        /// <summary>
        /// Registers Level with the expression engine so the report designer can bind it and
        /// evaluate it at BeforePrint, which makes a per-row indent possible.
        /// </summary>
        static NorrorelReportLabelControl()
        {
            // Allow expressions
            ExpressionBindingDescriptor.SetPropertyDescription(
                typeof(NorrorelReportLabelControl),
                nameof(Level),
                new ExpressionBindingDescription(new[] { nameof(BeforePrint) }, -1, new string[0], null));
        }

        /// <summary>
        /// Occurs before the element is printed. Allows the handler to update the element's content before rendering.
        /// </summary>
        /// <remarks>This method is typically used to apply final modifications to the element based on
        /// the current state of the data source or application context. Overriding this method allows customization
        /// of the printed output without changing the underlying data model.</remarks>
        /// <param name="e">The event data for the print event, including information about the printing context.</param>
        protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
        {
            // Base handling runs first so expression bindings, including Level and Value, are
            // applied before the value is read here.
            base.OnBeforePrint(e);
            // The raw value is captured before it is overwritten below, because the typed-value
            // check needs the original object, not the display string.
            var valueObject = Value;
            var visualValue = ValueHelper.GetVisualValue(valueObject, LanguageId);
            Text = visualValue;
            // Value first holds the display string; numeric data types replace it with a parsed
            // number so report summaries and format strings see a number.
            Value = visualValue;

            // Values that are not ITypedValue keep the display string as their Value.
            if (valueObject is ITypedValue typedValue)
            {
                if (typedValue.DataTypeName == NorrorelDataType.Numeric.Name ||
                    typedValue.DataTypeName == NorrorelDataType.NumericFieldList.Name ||
                    typedValue.DataTypeName == NorrorelDataType.Price.Name)
                    Value = visualValue.ToNullableDouble();
                else if (typedValue.DataTypeName == NorrorelDataType.NumericInt.Name)
                    Value = visualValue.ToNullableInt();
            }
        }

        /// <summary>
        /// Gets the ID of the language selected in the report.
        /// </summary>
        public int LanguageId => this.Report.GetReportLanguageId();

        #region Properties

        [DisplayName("NumberOfPixelsToIndent")]
        [Category("Design")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int NumberOfPixelsToIndent { get; set; }

        private int _level = 0;
        public int Level
        {
            get { return _level; }
            set
            {
                _level = value;
                // Left padding is 2 plus NumberOfPixelsToIndent per level at 96 dpi, e.g. 10
                // pixels and level 3 give 32. The other sides are kept. NumberOfPixelsToIndent
                // must be set before Level, since the padding is only recomputed here.
                this.Padding = new DevExpress.XtraPrinting.PaddingInfo(2 + this.NumberOfPixelsToIndent * _level, this.Padding.Right, this.Padding.Top, this.Padding.Bottom, 96f);
            }
        }
        #endregion
    }
}
