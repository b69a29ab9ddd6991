/*
 * Reads a report property from a domain object by its report name. GetValue finds the class info
 * for the component type; without it, it scans the type's ReportPropertyAttribute properties, and
 * with it, it asks the meta model for the field or list-object field name. It then reads that
 * member by name and trims doubles to 15 significant digits.
 */
using System.ComponentModel;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Reporting
{
    public class ReportPropertyDescriptor : PropertyDescriptor
    {
        private string _reportPropertyName;
        private readonly Type _propertyType;
        private readonly Type _componentType;

        public ReportPropertyDescriptor(string propertyName, Type propertyType, Type componentType) : base(propertyName, new Attribute[0])
        {
            _reportPropertyName = propertyName;
            _propertyType = propertyType;
            _componentType = componentType;
        }

        public override bool CanResetValue(object component)
        {
            return true;
        }

        public override Type ComponentType => _componentType;
        
        /// <summary>
        /// Returns null when no member is found for the report name, so an unknown name shows an
        /// empty value.
        /// </summary>
        public override object? GetValue(object component)
        {
            MetaModelClassInfo ci = NorrorelMetaModel.GetClassInfo(ComponentType);


            string? fieldPropInfoName;
            if (ci == null)
            {
                // Single() inside the search throws for a property that carries more than one
                // ReportPropertyAttribute; with no match the default pair gives a null key.
                var reportProperty = ComponentType.GetPropertiesWithAttribute<ReportPropertyAttribute>().FirstOrDefault(x => x.Value.Single().ReportPropertyName == _reportPropertyName);
                fieldPropInfoName = reportProperty.Key;
            }
            else
            {
                // List objects and full domain objects hold the same report property under
                // different members, so the member name depends on the component's runtime type.
                fieldPropInfoName = component is IListObject ? ci.GetReportProperty(_reportPropertyName)?.FieldPropInfoListObject.Name : ci.GetReportProperty(_reportPropertyName)?.FieldPropInfo.Name;
            }
            if (fieldPropInfoName == null) return null;
            object? value = component.GetPropertyValue<object>(fieldPropInfoName);
            
            //this is needed to show the full value somehow, for all the other significant digits >= G17 will be shown
            //since i dont know if the Round would mess up somethings.
            if (value is double doubleValue)
            {
                // For example 0.1 + 0.2 is 0.30000000000000004; formatting with G15 gives "0.3",
                // which parses back to 0.3.
                return double.Parse(doubleValue.ToString("G15"));
            }

            return value;
        }

        public override bool IsReadOnly => false;
        public override Type PropertyType => _propertyType;

        public override void ResetValue(object component)
        {
            SetValue(component, null);
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }
    }
}
