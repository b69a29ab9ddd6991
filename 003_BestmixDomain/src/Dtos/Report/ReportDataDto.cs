/*
 * Describes one named data source handed to a report as a name, a type name, a runtime type and a
 * data object. The first constructor turns untyped domain objects into a list typed to the domain
 * object type, while the second stores any object and type as given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.Report;

public class ReportDataDto{
    public ReportDataDto(string name, NorrorelDomainType norrorelDomainType, List<IDomainObject> domainObjects){
        Name = name;
        TypeName = norrorelDomainType.DomainObjectType.Name;
        // Builds List<T> for the domain object type, so consumers get a typed list; each object is
        // added through the non-generic IList, which throws if an item is not of that type.
        Type = typeof(List<>).MakeGenericType(norrorelDomainType.DomainObjectType);
        // With null objects, Type and TypeName are still set, but Data stays null and
        // IsOverviewReport stays false.
        if(domainObjects is null){
            return;
        }

        Data = Activator.CreateInstance(Type);
        var list = (IList)Data;
        foreach(var domainObject in domainObjects){
            list.Add(domainObject);
        }

        IsOverviewReport = true;
    }

    /// <summary>
    /// Stores the set under the fixed excluded-data name, with the set's runtime type as its type.
    /// </summary>
    public static ReportDataDto CreateExcludedDataSourceCategoriesDto(HashSet<string> excludedDataSourceCategory) => new(Constants.REPORT_EXCLUDED_DATA, excludedDataSourceCategory.GetType(), excludedDataSourceCategory);

    /// <summary>
    /// Here Name doubles as TypeName.
    /// </summary>
    public ReportDataDto(string name, Type type, object data){
        Name = name;
        TypeName = name;
        Type = type;
        Data = data;
    }

    public string Name { get; set; }
    public string TypeName { get; set; }

    public Type Type { get; set; }
    public object Data { get; set; }

    public bool IsOverviewReport { get; set; }
}
