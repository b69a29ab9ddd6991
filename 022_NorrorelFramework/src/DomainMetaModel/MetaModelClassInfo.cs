/*
 * Describes one domain class for the meta model. It holds a field-name-to-MetaModelFieldInfo
 * dictionary and tells whether the class is a domain object, a BLOB, a BLOB value or a BLOB value
 * collection. Most methods filter that dictionary by flags set on each field info and return new
 * lists, so callers can change the results without touching the model. GetGridFieldInfos is the
 * one non-trivial path: it walks grid fields recursively through NorrorelMetaModel.GetClassInfo
 * and flattens nested subfields into dotted binding paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.BlobAttributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Properties;
using JetBrains.Annotations;
using Norrorel.Framework.Security;

namespace Norrorel.Framework.DomainMetaModel
{
    public class MetaModelClassInfo
    {
        /// <summary>
        /// Keyed by field name, which is the key GetFieldInfo looks up; every query below reads
        /// from the Values of this one dictionary.
        /// </summary>
        internal Dictionary<string, MetaModelFieldInfo>         FieldInfos { get; } = new Dictionary<string, MetaModelFieldInfo>();
        
        public MetaModelClassInfo(Type classtype)
        {
            ClassType = classtype;
        }
        
        public EntityPermission DefaultPermission {get; set;}
        public Type             ClassType         { get; set; }
        public bool             IsDomainObject    => ClassType.Is<IDomainObject>();
        public bool IsBlobObject     => ClassType.Is<IBlob>();     // a concrete BLOB
        public bool IsBlobValue      => ClassType.Is<IBlobValue>(); // a concrete BLOB value
        public bool IsBlobCollection => ClassType.Is<IBlobValueCollection>(); // a concrete BLOB value collection
        /// <summary>
        /// Reads the type argument T of the IBlobValueCollection&lt;T&gt; that ClassType
        /// implements, so it is only meaningful for collection classes.
        /// </summary>
        public Type ChildBlobValueType => ClassType.GetGenericTypeArgumentFor(typeof(IBlobValueCollection<>)); 
        public MetaModelFieldInfo GetFieldInfo(string fieldname)
        {
            return FieldInfos.GetValueForKey(fieldname);
        }
        /// <summary>
        /// -1 is the "no ref map" value and short-circuits to null. JSON-ignored fields are
        /// skipped, and SingleOrDefault throws if two remaining fields share the id.
        /// </summary>
        public MetaModelFieldInfo GetByRefMapId(short refmapId)
        {
            return refmapId == -1
                ? null
                : FieldInfos.Values.SingleOrDefault(x => x.RefMapId == refmapId && !x.IsJsonIgnoredField);
        }

        public List<MetaModelFieldInfo> GetAllFieldInfos()
        {
            return FieldInfos.Values.ToList();
        }        
        /// <summary>
        /// With no match, SingleOrDefault yields a default KeyValuePair whose Value is null, so the
        /// method returns null. Two fields naming the same foreign object property throw.
        /// </summary>
        public MetaModelFieldInfo GetFkIdInfoForFkObject(string fkObjectfieldname)
        {
            return FieldInfos.SingleOrDefault(x=>x.Value.ForeignObjectPropertyName == fkObjectfieldname).Value;
        }
        
        public IList<MetaModelFieldInfo> GetSecurityProperties()
        {
            return FieldInfos.Values.Where(x => x.IsSecurityProperty).ToList();
        }
        
        public IList<MetaModelFieldInfo> GetSecurityPermissionVersionProperties()
        {
            return FieldInfos.Values.Where(x => x.IsSecurityPermissionVersionProperty).ToList();
        }
        
        /// <summary>
        /// A field qualifies only if it is a report property, its ShowProperty holds every flag of
        /// showReportProperty (HasFlag), and it is limited to forDomainTypeName.
        /// </summary>
        public IList<MetaModelFieldInfo> GetReportProperties([NotNull] string forDomainTypeName, ReportPropertyAttribute.ShowReportProperty showReportProperty = ReportPropertyAttribute.ShowReportProperty.AllAreas)
        {
            return FieldInfos.Values.Where(x => x.IsReportProperty && x.ShowProperty.HasFlag(showReportProperty) && x.ReportPropertyOnlyForDomainTypeNames.Contains(forDomainTypeName)).ToList();
        }
        public MetaModelFieldInfo GetReportProperty(string reportPropertyName)
        {
            // With several fields sharing a report name, the one returned depends on dictionary
            // enumeration order.
            return FieldInfos.Values.FirstOrDefault(x => x.ReportPropertyName == reportPropertyName);
        }
        
        public IList<MetaModelFieldInfo> GetRegularForeignKeys()
        {
            return FieldInfos.Values.Where(x => x.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyId).ToList();
        }
        public IList<MetaModelFieldInfo> GetVariableForeignKeys()
        {
            return FieldInfos.Values.Where(x => x.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyIdVariableType).ToList();
        }
  
        public IList<MetaModelFieldInfo> GetDatabaseFields()
        {
            return FieldInfos.Values.Where(x => x.IsDatabaseField).ToList();
        }
        public IList<MetaModelFieldInfo> GetDomainKeyFields()
        {
            // Sorted by FieldName, so the result does not depend on dictionary order.
            return FieldInfos.Values.Where(x => x.IsDomainKeyField).OrderBy(x=>x.FieldName).ToList();
        }
        public IList<MetaModelFieldInfo> GetForeignKeyFields()
        {
            return FieldInfos.Values.Where(x => x.IsForeignKey).ToList();
        }
        /// <summary>
        /// Takes fields marked for the grid type in display-sequence order. Example: Customer (no
        /// subfields) becomes key "Customer". Address with subfields [City, Zip] becomes
        /// "Address.City" and "Address.Zip" in list order, and Address itself is not added.
        /// </summary>
        public MetaModelBindingPathFieldInfos GetGridFieldInfos(MetaModelGridFieldType type)
        {
            MetaModelBindingPathFieldInfos result = new MetaModelBindingPathFieldInfos(type);
            
            foreach (MetaModelFieldInfo levelone in FieldInfos.Values.Where(x => x.IsGridField(type)).OrderBy(x=>x.GridFieldDisplaySequence(type)))
            {
                if (levelone.GridFieldSubfieldNames(type).IsNullOrEmpty())
                {
                    // IsSubfield is stored on the shared field info, not on a copy, so each call
                    // overwrites it for every grid type.
                    levelone.IsSubfield = false;
                    result.Add(levelone.FieldName, new Tuple<NorrorelTranslateToken, MetaModelFieldInfo>(levelone.FieldToken, levelone));
                    continue;
                }

                GetGridsubfields(levelone, type, levelone.FieldName, result);
            }

            return result;
        }
        
        
        /// <summary>
        /// Subfields are taken in list order and are not checked with IsGridField or sorted by
        /// display sequence. A subfield that has its own subfields recurses with the longer path.
        /// </summary>
        private void GetGridsubfields(MetaModelFieldInfo parentfield, MetaModelGridFieldType type, string parentbindingPath, MetaModelBindingPathFieldInfos result)
        {
            List<string> subfieldnames = parentfield.GridFieldSubfieldNames(type);
            if (subfieldnames.IsNullOrEmpty())
            {
                return;
            }

            // Subfield names are resolved on the class of the parent property's type.
            // Ensure.NotNull stops the walk when that class or a named subfield has no meta data.
            var subclassinfo = NorrorelMetaModel.GetClassInfo(parentfield.Type);
            Ensure.NotNull(subclassinfo, "Could not find classinfo for field '" + parentfield.FieldName + "' with subfields");
            
            foreach (var subfieldname in subfieldnames)
            {
                var subfieldinfo = subclassinfo.GetFieldInfo(subfieldname);
                Ensure.NotNull(subfieldinfo, "Could not find fieldinfo for field '" + subfieldname + "'");
                
                // Example: parent path "Order.Customer" with subfield Name gives
                // "Order.Customer.Name".
                var szBindingPath = parentbindingPath + "." + subfieldinfo.FieldName;
                if (subfieldinfo.GridFieldSubfieldNames(type).IsNullOrEmpty())
                {
                    subfieldinfo.IsSubfield = true;
                    // The token stored is the immediate parent's FieldToken, not the leaf's own
                    // token.
                    result.Add(szBindingPath, new Tuple<NorrorelTranslateToken, MetaModelFieldInfo>(parentfield.FieldToken, subfieldinfo));
                }
                else
                {
                    GetGridsubfields(subfieldinfo, type, szBindingPath, result);
                }
            }
        }
    }
}
