/*
 * Smart tag for a report property that refers to TList objects. The constructor first sizes the
 * form. When TVal is not the meta model class type of TList, it adds the data source section. Next
 * comes a lookup of reference objects keyed by Id under the domain type's plural title, and
 * finally the report property choices from the base class. Reference objects come from the API
 * client on first use and are cached.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Frontend.Reporting.Helpers;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.ReportProperty;

public class NorrorelReportPropertySmartTag<TVal, TList> : NorrorelReportPropertySmartTagBase<TVal, TList> where TList : class, IListObject
{
    private IList<TList> _refObjects;

    public INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    public override IList<TList> GetReferenceObjects()
    {
        // Blocks on the asynchronous API call and caches the list in _refObjects. A null result
        // leaves the field empty, so the next call fetches again.
        return _refObjects ??= AsyncHelpers.RunSync<IList<TList>>(async () => await ApiClient.GetListObjects<TList>(null, false));
    }

    public NorrorelReportPropertySmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices,
        IApplicationServices appServices, NorrorelFilter<TList> listFilter = null)
        : base(reportModel)
    {
        var formContext = new NorrorelFormContext<NorrorelReportPropertySmartTag<TVal, TList>>();

        InitializeContext(formContext);

        if (typeof(TVal) != NorrorelMetaModel.GetClassInfo(typeof(TList)).ClassType)
            AddDataSource(reportModel, formContext);

        // GetReferenceObjects is called here, so building the smart tag already triggers the first
        // fetch.
        var refGridContext = builderServices.GridContextBuilder
            .CreateLookupEditContext(GetReferenceObjects())
            .WithLookupValueMember(x => (object)x.Id);
        refGridContext.FixedFilter = listFilter ?? new NorrorelFilter<TList>();

        var domainType = NorrorelDomainType.GetByType<TList>();
        formContext.AddFieldTitle(domainType.TranslateTokenPlural);

        // The callback assigns ReferenceObjectId and returns an already completed task.
        formContext.AddFieldLookupedit(domainType.TranslateToken,
            x => x.ReferenceObjectId, refGridContext, DisplayWidth._300,
            refId => Task.FromResult(ReferenceObjectId = refId));
        // When the report's data source is not a NorrorelReportDataSource, the domain type name
        // passed on is null.
        AddReportProperties(formContext,
            (reportModel.DataSource as NorrorelReportDataSource)?.ForDomainTypeName,
            appServices.ClientContext);
        
        formContext.Entity = this;
        
        this.FormContext = formContext;
    }
}
