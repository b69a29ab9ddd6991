/*
 * Stores a blob data type; with no AttributeUsage it can mark any target.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

public class BlobDataTypeAttribute(Type blobDataType) : Attribute
{
    public Type BlobDataType { get; set; } = blobDataType;
}
