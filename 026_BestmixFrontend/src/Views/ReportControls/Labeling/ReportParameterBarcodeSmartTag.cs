/*
 * Smart-tag view model for a barcode in the report designer that lets a user pick a symbology and
 * a numeric or text parameter. The constructor restores the symbology enum from the stored name
 * and builds a form context with an enum lookup and a parameter lookup. It sets itself as the
 * form's entity so the field expressions bind to its own properties. The lookup callbacks write
 * the chosen values back through the base class property store. Parameters are fetched once from
 * the API and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using DevExpress.XtraPrinting.BarCode;

namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    public class ReportParameterBarcodeSmartTag : SmartTagViewModelBase
    {
        /// <summary>
        /// This is null until the first GetParameters call. After that it holds the fetched list,
        /// even an empty one, for the life of this smart tag.
        /// </summary>
        private IList<ListParameter> _refParameters;
        public INorrorelFormContext FormContext { get; set; }
        public Norrorel.Framework.ApiInterfaces.INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;


        public IList<ListParameter> GetParameters()
        {
            // The async API call is run synchronously on the first call only. Later calls return
            // the cached list, even if the list on the server changes.
            return _refParameters ?? (_refParameters = AsyncHelpers.RunSync<IList<ListParameter>>(async () => await ApiClient.GetListObjects<ListParameter>()));
        }

        public ReportParameterBarcodeSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel)
        {
            // The enum is rebuilt from the stored "BarcodeName" value. A null or unparseable name
            // falls back to Code11.
            var parsed = Enum.TryParse< BarCodeSymbology>(SymbologyName, out var t);
            SymbologyEnumName = parsed ? t : BarCodeSymbology.Code11;
            var formContext = new NorrorelFormContext<ReportParameterBarcodeSmartTag>()
            {
                LabelWidth = 275,
                MaxHeight = 300,
            };
            formContext.AddFieldEnumLookup(Bestmix.Domain.TranslateTokens.BestmixToken.UiLabel_Symbology,
                    x => x.SymbologyEnumName, Norrorel.Framework.Enums.DisplayWidth.Width_300,
                    o => OnSymbolSelected(o));

            // The lookup uses Id as its value and shows only parameters whose data type name is
            // Numeric or Text.
            var parameterContext = builderServices.GridContextBuilder.CreateLookupEditContext(GetParameters())
                .WithLookupValueMember(x => x.Id);
            parameterContext.FixedFilter = new NorrorelFilter<ListParameter>(x => x.DataTypeName,
                new object[] { NorrorelDataType.Numeric.Name, NorrorelDataType.Text.Name });

            formContext.AddFieldLookupedit(Bestmix.Domain.DomainTypes.BestmixDomainType.Parameter.TranslateToken,
                    x => x.ParameterId, parameterContext,
                    Norrorel.Framework.Enums.DisplayWidth.Width_300,
                    OnParameterIdChanged);
            formContext.Entity = this;
            FormContext = formContext;
        }

        /// <summary>
        /// The stored name and the enum are updated together, so the enum matches what the
        /// constructor would parse from the name.
        /// </summary>
        private Task OnSymbolSelected(BarCodeSymbology arg)
        {
            SymbologyName = arg.ToString();
            SymbologyEnumName = arg;
            return Task.CompletedTask;
        }

        private Task OnParameterIdChanged(int? parameterId)
        {
            ParameterId = parameterId;
            // The display name comes from the cached list. A null or unknown id gives null, and
            // SingleOrDefault throws if two parameters share the id.
            ParameterName = GetParameters().SingleOrDefault(x => x.Id == ParameterId)?.DisplayValue;
            return Task.CompletedTask;
        }


        /// <summary>
        /// The value is null when the report's data source is not a NorrorelReportDataSource.
        /// </summary>
        public Norrorel.Framework.Reporting.NorrorelReportDataSource DataSource => ReportModel.DataSource as Norrorel.Framework.Reporting.NorrorelReportDataSource;

      
        /// <summary>
        /// This value, SymbologyName (stored under the key "BarcodeName") and ParameterName are
        /// kept in the base class property store. SymbologyEnumName is a plain auto-property that
        /// exists only on this instance.
        /// </summary>
        public int? ParameterId
        {
            get { return GetPropertyValue("ParameterId") as int?; }
            set
            {
                SetPropertyValue("ParameterId", value);
            }
        }

        public BarCodeSymbology SymbologyEnumName
        {
            get;set;
        }
        public string SymbologyName
        {
            get { return GetPropertyValue("BarcodeName") as string; }
            set
            {
                SetPropertyValue("BarcodeName", value);
            }
        }
        public string ParameterName
        {
            get { return GetPropertyValue("ParameterName") as string; }
            set
            {
                SetPropertyValue("ParameterName", value);
            }
        }
    }
}
