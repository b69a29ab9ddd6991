/*
 * Serves as a bindable report data source made of one row of named values plus metadata for
 * walking into nested objects. Add stores each value in the first ExpandoObject row and records
 * its runtime type and a DynamicPropertyDescriptor, and GetItemProperties hands those descriptors
 * to a binder at the top level. For deeper paths GetItemProperties and
 * GetReportPropertyDescriptors build ReportPropertyDescriptor lists from meta-model class info, or
 * from ReportPropertyAttribute by reflection, filtered by excluded categories, boolean application
 * settings and feature permissions. GetDataMemberProperType resolves the type at the end of a
 * dotted path using the same attribute names.
 */
using System.ComponentModel;
using System.Dynamic;
using System.Linq.Expressions;
using System.Reflection;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Properties;
using JetBrains.Annotations;
using Norrorel.Framework.Security;

namespace Norrorel.Framework.Reporting
{
    /// <summary>
    /// Rows live in the list itself, but Add only ever fills row 0.
    /// </summary>
    public class NorrorelReportDataSource : List<ExpandoObject>, ITypedList, IComponent, IHasLanguageId
    {
        public string Name { get; protected set; }
        public string ForDomainTypeName { get; }
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return Name;
        }
        public void Dispose()
        {
        }
        public ISite Site { get; set; }
        public event EventHandler Disposed;
         
        /// <summary>
        /// These three dictionaries share keys with the first row and are updated together by Add,
        /// so a name looks the same in all of them.
        /// </summary>
        public Dictionary<string, object> PropertyValues { get; } = new Dictionary<string, object>();
        public Dictionary<string, Type> PropertyTypes { get; } = new Dictionary<string, Type>();
        public Dictionary<string, DynamicPropertyDescriptor> DynamicPropertyDescriptors { get; } = new Dictionary<string, DynamicPropertyDescriptor>();
        /// <summary>
        /// Pairs of old and new path segment names; ReplacePropertyIfNeeded uses them only when
        /// UsedInLabeling is true.
        /// </summary>
        public List<Tuple<string, string>> PropertiesToChange { get; set; } = new List<Tuple<string, string>>();

        /// <summary>
        /// A source for rows added by hand (such as graph data), bound to no domain type and no list object retriever.
        /// </summary>
        public NorrorelReportDataSource()
        {
            Name = "ReportDataSource";
        }

        /// <summary>
        /// A null list of replacements keeps the empty list made by the initializer, so
        /// PropertiesToChange is never null after construction.
        /// </summary>
        public NorrorelReportDataSource([NotNull] string forDomainTypeName, IListObjectRetriever listObjectRetriever, Dictionary<string, IApplicationSetting> applicationSettingsByKey = null, PermissionSet permissions = null, List<Tuple<string, string>> propertiesToReplace = null)
        {
            ForDomainTypeName = forDomainTypeName;
            Name = "ReportDataSource";
            ListObjectRetriever = listObjectRetriever;
            ApplicationSettingsByKey = applicationSettingsByKey;
            Permissions = permissions;
            if (propertiesToReplace != null)
            {
                PropertiesToChange = propertiesToReplace;
            }
        }

        /// <summary>
        /// False here, so segment renaming is off unless a subclass overrides this.
        /// </summary>
        public virtual bool UsedInLabeling => false;

        public virtual int LanguageId { get; set; }
        public IListObjectRetriever ListObjectRetriever { get; }
        public Dictionary<string, IApplicationSetting> ApplicationSettingsByKey { get; }
        public PermissionSet Permissions { get; }
        /// <summary>
        /// Null until Add receives the excluded-data key; IsPropertyExcluded treats null as nothing
        /// excluded.
        /// </summary>
        public HashSet<string> ExcludedDataSourceCategories { get; private set;}
        
        /// <summary>
        /// Indexing on the realpropertyname. This returns the raw value without any string formatting which may exist on the setting.
        /// </summary>
        /// <param name="propname">Realpropertyname</param>
        /// <returns>A NON formatted value, if it exists, otherwise null.</returns>
        public object this[string propname] => !this.Any() ? null : this[0].GetValueForKey(propname);




        /// <summary>
        /// Walks a dotted path. For "Order.Lines.Amount" the type of "Order" comes from
        /// PropertyTypes; then "Lines" and "Amount" are each looked up by ReportPropertyName on the
        /// current type, after collections are reduced to their element type. Returns null if any
        /// step finds nothing.
        /// </summary>
        public Type GetDataMemberProperType(string propname)
        {
            if (string.IsNullOrEmpty(propname)) return null;
            string[] parts = propname.Split('.');
            Type info = PropertyTypes.GetValueForKey(parts.First());
            foreach (var part in parts.Skip(1))
            {
                // The renamed segment is used only in the property match below, not for the first
                // segment.
                string updatedPart = ReplacePropertyIfNeeded(part);
                if (info == null)
                {
                    return null;
                }
                // A List<Line> becomes Line so the next segment is looked up on the element;
                // string is left alone even though it is an IEnumerable of char.
                if (info.Is(typeof(IEnumerable<>)) && !info.Is(typeof(string)))
                {
                    info = info.GetGenericTypeArgumentFor(typeof(IEnumerable<>));
                }
                // A list object type is swapped for the class type the meta model keeps for it,
                // because the report attributes are looked up on that type.
                if (info.Is<IListObject>())
                {
                    info = NorrorelMetaModel.GetClassInfo(info).ClassType;
                }
                // Matches on the attribute's report name, not the CLR property name. No match
                // makes info null, and the next loop pass returns null.
                info = info.GetProperties().FirstOrDefault(p =>
                {
                    var reportModel = Attribute.GetCustomAttribute(p, typeof(ReportPropertyAttribute)) as ReportPropertyAttribute;
                    return reportModel?.ReportPropertyName == updatedPart;
                })?.PropertyType;
            }

            // A final collection is also reduced, so a path ending in a list gives its element
            // type.
            if (info.Is(typeof(IEnumerable<>)) && !info.Is(typeof(string)))
            {
                info = info.GetGenericTypeArgumentFor(typeof(IEnumerable<>));
            }
            return info;
        }

        /// <summary>
        /// The first pair whose Item1 equals the segment wins; later pairs with the same key are
        /// never reached.
        /// </summary>
        private string ReplacePropertyIfNeeded(string part)
        {
            if (UsedInLabeling && PropertiesToChange.Any())
            {
                foreach (var propertyTuple in PropertiesToChange)
                {
                    if (propertyTuple.Item1 == part)
                    {
                        return propertyTuple.Item2;
                    }
                }
            }

            return part;
        }
        /// <summary>
        /// Add a property value.
        /// </summary>
        public void Add(string propname, Type t, object obj)
        {
            // This key does not store a value: it only sets the excluded categories, and anything
            // but a HashSet<string> sets them to null.
            if (propname == Constants.REPORT_EXCLUDED_DATA)
            {
                ExcludedDataSourceCategories = obj as HashSet<string>;
                return;
            }
            
            // The first Add creates the single row; later calls write into it.
            if (!this.Any())
            {
                Add(new ExpandoObject());
            }
            
            // The runtime type wins over the declared one, so Add<object>("x", 5) records int,
            // while a null value falls back to the declared type.
            var type = obj?.GetType() ?? t;
            ((IDictionary<string, object>)this[0])[propname] = obj;
            PropertyValues[propname] = obj;
            PropertyTypes[propname] = type;
            // Adding the same name again replaces the value, the type and the descriptor instead
            // of adding a second entry.
            DynamicPropertyDescriptors[propname] = new DynamicPropertyDescriptor(propname, type);
        }
        
        /// <summary>
        /// T is only used when obj is null, because the non-generic Add prefers the value's runtime
        /// type.
        /// </summary>
        public void Add<T>(string propname, T obj)
        {
            Add(propname, typeof(T), obj);
        }
        /// <summary>
        /// No accessors means the top level, so the binder gets one DynamicPropertyDescriptor for
        /// each name passed to Add.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            var propertyDescriptorList = new List<PropertyDescriptor>();
            if (listAccessors == null || listAccessors.Length == 0)
            {
                var collection = DynamicPropertyDescriptors.Values.ToArray();
                return new PropertyDescriptorCollection(collection);
            }

            if (listAccessors != null && listAccessors.Length != 0)
            {
                // Only the last accessor matters: it names the member whose item properties are
                // asked for.
                var p = listAccessors[listAccessors.Length - 1];
                if (p.PropertyType == typeof(NorrorelReportDataSource))
                {
                    // A nested data source is read from the first row by name and then gives its
                    // own top-level descriptors.
                    return ((NorrorelReportDataSource)this[p.Name]).GetItemProperties(null);
                }
                // For a collection member, the descriptors describe its element type, not the
                // collection.
                var enumerableType = p.PropertyType.GetGenericTypeArgumentFor(typeof(IEnumerable<>));
                if (enumerableType != null)
                {
                    var pdc = new PropertyDescriptorCollection(new PropertyDescriptor[0]);
                    foreach (PropertyDescriptor propertyDescriptor in GetReportPropertyDescriptors(enumerableType))
                    {
                        pdc.Add(propertyDescriptor);
                    }
                    return pdc;
                }
                return GetReportPropertyDescriptors(p.PropertyType);
            }
            return new PropertyDescriptorCollection(propertyDescriptorList.ToArray());
        }

        /// <summary>
        /// With no excluded set, or a property with no category, nothing is excluded.
        /// </summary>
        private bool IsPropertyExcluded(string datasourceCategory)
        {
            if (ExcludedDataSourceCategories.IsNullOrEmpty())
            {
                return false;
            }
            if (datasourceCategory == null)
            {
                return false;
            }
            return ExcludedDataSourceCategories.Contains(datasourceCategory);
        }

        /// <summary>
        /// With meta-model class info, report properties come from the meta model for this source's
        /// domain type name; without it they come from reflection over the attributes on the type.
        /// </summary>
        public PropertyDescriptorCollection GetReportPropertyDescriptors(Type type)
        {
            List<PropertyDescriptor> propertyDescriptorList = new List<PropertyDescriptor>();
            
            var classInfo = NorrorelMetaModel.GetClassInfo(type);
            if (classInfo != null)
            {
                foreach (var reportProperty in classInfo.GetReportProperties(ForDomainTypeName, ReportPropertyAttribute.ShowReportProperty.InFieldList))
                {
                    if (IsPropertyExcluded(reportProperty.ReportPropertyDataSourceCategory))
                    {
                        continue;
                    }
                    
                    // Both checks must pass: the property's boolean setting, when it has one, and
                    // at least one of its features, when permissions are given.
                    if (IsPropVisibleByApplicationSetting(reportProperty) && IsPropVisibleByFeatures(reportProperty))
                    {
                        Type t = reportProperty.FieldPropInfo.PropertyType;
                        // Multi-language texts are offered to the report as plain strings.
                        if (typeof(IMultiLanguageTextRead).IsAssignableFrom(t)) t = typeof(string);
                        propertyDescriptorList.Add(new ReportPropertyDescriptor(reportProperty.ReportPropertyName, t, type));
                    }
                }
            }
            else
            {
                var allPropsWithReportAttribute = from propertyInfo in type.GetProperties()
                                                  let att = Attribute.GetCustomAttribute(propertyInfo, typeof(ReportPropertyAttribute)) as ReportPropertyAttribute
                                                  where att != null
                                                  select (propertyInfo, att);

                foreach (var (propertyInfo, att) in allPropsWithReportAttribute)
                {
                    var type1 = propertyInfo.PropertyType;
                    if (type1 == typeof(MultiLanguageText)) type1 = typeof(string);
                    // A property is listed when its attribute has no domain restriction, or names
                    // this source's domain type, and in both cases the InFieldList flag is set.
                    if (att.OnlyForDomainTypeNames.IsNullOrEmpty() && att.ShowProperty.HasFlag(ReportPropertyAttribute.ShowReportProperty.InFieldList))
                    {
                        propertyDescriptorList.Add(new ReportPropertyDescriptor(att.ReportPropertyName, type1, type));
                    }
                    else if (att.OnlyForDomainTypeNames.Contains(ForDomainTypeName) && att.ShowProperty.HasFlag(ReportPropertyAttribute.ShowReportProperty.InFieldList))
                    {
                        propertyDescriptorList.Add(new ReportPropertyDescriptor(att.ReportPropertyName, type1, type));
                    }
                }
            }
            return new PropertyDescriptorCollection(propertyDescriptorList.ToArray());
        }

        /// <summary>
        /// No setting key means always visible. With a key, settings must have been passed in or
        /// this throws; a missing or null setting hides the property, a bool decides, and any other
        /// value type throws.
        /// </summary>
        private bool IsPropVisibleByApplicationSetting(MetaModelFieldInfo prop)
        {
            if (string.IsNullOrEmpty(prop.ReportPropertyApplicationSettingKey))
            {
                return true;
            }
            else
            {
                if (ApplicationSettingsByKey == null) throw new ArgumentException("The ApplicationSettingsByKey must be filled in and passed to the NorrorelReportDataSource/LabelDataSource");
                ApplicationSettingsByKey.TryGetValue(prop.ReportPropertyApplicationSettingKey, out var setting);
                if (setting == null || setting.Value == null)
                {
                    return false;
                }
                if (setting.Value is bool)
                {
                    return (bool)setting.Value;
                }
                throw new ArgumentException($"The application setting '{prop.ReportPropertyApplicationSettingKey}', set on the ReportProperty '{prop.FullName}' MUST be of type bool");
            }
        }

        private bool IsPropVisibleByFeatures(MetaModelFieldInfo prop)
        {
            if (Permissions == null)
            {
                return true;
            }
            if (prop.ReportPropertyFeatures.IsNullOrEmpty())
            {
                return true;
            }
            // One granted feature out of the property's list is enough to show it.
            return prop.ReportPropertyFeatures.Any(x => Permissions.HasFeature(x));
        }

        /// <summary>
        /// Unlike GetReportPropertyDescriptors, this does not check domain type names, display
        /// flags or visibility. Single() makes a property that carries more than one
        /// ReportPropertyAttribute throw.
        /// </summary>
        public static PropertyDescriptorCollection GetCollectionReportPropertyDescriptors(Type type)
        {
            List<PropertyDescriptor> propertyDescriptorList = new List<PropertyDescriptor>();

            var propList = (from p in type.GetProperties()
                where Attribute.IsDefined(p, typeof(ReportPropertyAttribute))
                select p).ToDictionary(x => x, x => Attribute.GetCustomAttributes(x, typeof(ReportPropertyAttribute))
                .Select(att => (ReportPropertyAttribute)att).ToList());

            foreach (var pl in propList)
            {
                var type1 = pl.Key.PropertyType;
                propertyDescriptorList.Add(
                    new ReportPropertyDescriptor(pl.Value.Single().ReportPropertyName,
                        type1, type));
            }
            return new PropertyDescriptorCollection(propertyDescriptorList.ToArray());
        }

    }
}
