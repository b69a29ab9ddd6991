/*
 * Barcode report control whose content comes from a single label parameter value. BarcodeName
 * selects the symbology by parsing it as a BarCodeSymbology name. ParameterValue looks up the
 * matching value in the report's LabelDataSource, and Text returns its formatted string when
 * printing but an empty string in the designer. OnBeforePrint applies the symbology again and
 * cancels printing when there is no symbology or no value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Bestmix.Domain.Dtos.Labeling;
using DevExpress.Utils.Serializing;
using DevExpress.XtraPrinting.BarCode;
using DevExpress.XtraPrinting.BarCode.Native;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;


namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    [DisplayName("Barcode control")]
    [ToolboxItem(true)]
    [XRToolboxSubcategory(-1, 33)]
    public class ReportParameterBarcodeControl : XRBarCode
    {
        private string _barcodeName;

        [DisplayName("ParameterId"), Category("Parameter"), Browsable(true), Bindable(false), XtraSerializableProperty]
        public int? ParameterId { get; set; }

        [DisplayName("ParameterName"), Category("Parameter"), Browsable(true), Bindable(false), XtraSerializableProperty]
        public string ParameterName { get; set; }

        [DisplayName("BarcodeName"), Category("Barcode"), Browsable(true), Bindable(false), XtraSerializableProperty]
        public string BarcodeName
        {
            get => _barcodeName;
            // The symbology is rebuilt only when the name actually changes.
            set
            {
                if (_barcodeName != value)
                {
                    SetSymbology(value);
                }

                _barcodeName = value;
            }
        }

        [Browsable(false)]
        public override string Text
        {
            get => DesignMode ? string.Empty : ParameterValue?.ValueFormatted;
        }

        private void SetSymbology(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // When the name does not parse, symbology keeps the enum's default value, and a
            // generator for that value is created.
            Enum.TryParse(value, out BarCodeSymbology symbology);
            BarCodeGeneratorBase barcode = BarCodeGeneratorFactory.Create(symbology);
            Symbology = barcode;
        }

        /// <summary>
        /// Looked up again on every access; it is null when there is no data source, the source is
        /// not a LabelDataSource, or no value matches ParameterId, and the first match wins.
        /// </summary>
        public LabelParameterValue ParameterValue
        {
            get
            {
                if (Report?.DataSource != null)
                {
                    var parameters = (Report.DataSource as LabelDataSource)
                        ?.ProductData
                        ?.ParameterValues;

                    return parameters?.FirstOrDefault(x => x.ParameterId == ParameterId);
                }

                return null;
            }
        }

        [XtraSerializableProperty]
        public string ReportBindingExpression { get; set; }

        protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBeforePrint(e);

            // Applies the symbology from BarcodeName on every print; an empty name keeps the
            // current symbology.
            SetSymbology(BarcodeName); // just to be on the safe side, set symbology 

            // Whitespace-only values also cancel printing, so no blank barcode is output.
            if (Symbology is null || string.IsNullOrWhiteSpace(ParameterValue?.ValueFormatted))
            {
                e.Cancel = true;
            }
        }
    }
}
