/*
 * Report designer label that prints one property of a general constraint, chosen by its type name.
 * The list of known constraints is loaded once per control and searched to resolve
 * ReferenceObject. At print time the bound ValueObjects are scanned for the entry whose
 * GeneralConstraintTypeName equals ReferenceObjectName. That entry's PropertyName value is then
 * formatted for the report language and text format.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using System.ComponentModel;
using Norrorel.Framework.Extensions;
using Bestmix.Reporting.Common;

namespace Bestmix.Frontend.Views.ReportControls.GeneralConstraints
{
    [System.ComponentModel.ToolboxItem(true)]
    [DisplayName("General constraint property label")]
    [DevExpress.XtraReports.UserDesigner.XRToolboxSubcategory(-1, 14)]
    public class ReportGeneralConstraintControl : NorrorelReportPropertyControlBase<GeneralConstraint, GeneralConstraint>
    {
        /// <summary>
        /// Cache for GetReferenceObjects; it stays null until the first access and then holds the
        /// helper's list for the life of the control.
        /// </summary>
        private IList<GeneralConstraint> _refObjects;

        public override string ForeignkeyPropertyName => nameof(GeneralConstraint.GeneralConstraintTypeName);
        

        public override Size DefaultSize => new(200, 23);

        public override Norrorel.Framework.NorrorelEnums.NorrorelImage Image => BestmixImage.GeneralConstraints;

        /// <summary>
        /// Shows the binding path in the designer: BindingName "Data", type "Fat" and property
        /// "Value" give "Data.[Fat].[Value]", and a missing reference leaves the first brackets
        /// empty.
        /// </summary>
        public override string GetDesignTimeText() => BindingName + ".[" + this.ReferenceObject?.GeneralConstraintTypeName + "].[" + ReportPropertyName + "]";


        private IList<GeneralConstraint> GetReferenceObjects()
        {
            if (_refObjects == null)
                _refObjects = ReportControlHelper.GetGeneralConstraints();
            return _refObjects;
        }

        /// <inheritdoc />
        public override GeneralConstraint ReferenceObject => GetReferenceObjects().FirstOrDefault(x => x.GeneralConstraintTypeName == ReferenceObjectName);
        /// <inheritdoc />
        [Browsable(false)]
        public override string Text => DesignMode ? GetDesignTimeText() : GetVisualValue();

        /// <inheritdoc />
        protected override string GetVisualValue()
        {
            // Guard clause for null ValueObjects
            if (ValueObjects == null)
                return null;

            // Only the first entry whose type name matches is formatted; if none matches, null is
            // returned.
            foreach (var valueObject in ValueObjects)
            {
                var foreignKeyValue = valueObject.GetPropertyValue<object>(ForeignkeyPropertyName) as string;
                if (foreignKeyValue == ReferenceObjectName)
                    return ValueHelper.GetVisualValue(valueObject.GetPropertyValue<object>(PropertyName), LanguageId, TextFormatString);
            }

            return null;
        }
    }
}
