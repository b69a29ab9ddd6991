/*
 * Configures AutoMapper for overview objects. Two type converters turn translate-token holders and
 * multi-language texts into plain strings. A loop then registers one map for each type pair
 * reported by OverviewObjectTypeHelper, filling DomainType and AutomationId through the private
 * converters below and leaving SelectionValue untouched.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using AutoMapper;

namespace Bestmix.Frontend.ViewModels.Overview.Mapping;

public class OverviewAutoMapperProfile : Profile
{
    public OverviewAutoMapperProfile()
    {
        // A null source or a missing token yields null through the null-conditional chain instead
        // of throwing.
        CreateMap<IHasTranslateToken, string>()
            .ConvertUsing((source, _) => source?.TranslateToken?.TokenTranslatedValue);

        CreateMap<IMultiLanguageTextRead, string>()
            .ConvertUsing((source, _) => source.GetCurrentDataLanguageText());

        var overviewObjectTypes = OverviewObjectTypeHelper.GetObjectTypesWithMatchingOverviewObjectType();
        foreach (var overviewObjectType in overviewObjectTypes)
        {
            var listObjectType = OverviewObjectTypeHelper.GetOverviewObjectTypeOrNull(overviewObjectType);
            // The source is each type from the helper, and the destination is the type the helper
            // returns for it. Member names are strings, so the compiler does not check them. The
            // as casts hand the converters null when a source is not a ListObject.
            CreateMap(overviewObjectType, listObjectType)
                .ForMember("DomainType", opt => opt.ConvertUsing(new DomainTypeConverter(), listObject => listObject as ListObject))
                .ForMember("AutomationId", id => id.ConvertUsing(new OverviewObjAutomationIDConverter(), listObj => listObj as ListObject))
                .ForMember("SelectionValue", opt => opt.Ignore());
        }
    }

    private class OverviewObjAutomationIDConverter : IValueConverter<ListObject, object>
    {
        public object Convert(ListObject listObject, ResolutionContext context)
        {
            // When the list object or its mapped domain type is null, null arguments are passed to
            // the helper as they are.
            return AutomationIdHelper.GetAutomationIdForDataRow(listObject?.GetMappedDomainType()?.Name, listObject?.DomainKey);
        }
    }

    private class DomainTypeConverter : IValueConverter<ListObject, object>
    {
        public object Convert(ListObject listObject, ResolutionContext context)
        {
            if (listObject == null)
            {
                return null;
            }

            return listObject.GetMappedDomainType();
        }
    }
}
