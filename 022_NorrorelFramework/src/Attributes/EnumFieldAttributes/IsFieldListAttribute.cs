/*
 * Field attribute that stores a data type name and resolves it with NorrorelDataType.GetByName on
 * every read of DataType, so changing DataTypeName changes the result.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class IsFieldListAttribute : Attribute, IHasDataType
{
    public string DataTypeName { get; set; }
    public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);

    public IsFieldListAttribute(string dataTypeName) : base()
    {
        DataTypeName = dataTypeName;
    }
}
