using System;

namespace Bestmix.Domain.CodeGenerationAttributes
{
    /// <summary>
    /// The data types a generated property can have, as the code-generation attributes of the row DTOs name them
    /// (a name of their own here, apart from the framework's NorrorelDataType catalogue, whose members are not constants).
    /// </summary>
    public enum NorrorelDataType
    {
        String,
        Numeric,
        Boolean,
        MultiLanguageText,
        BlobValueCollection
    }

    /// <summary>
    /// How a row DTO's property is generated: its data type and the default value written for it. Nothing in the tree
    /// generates from it yet.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CodeGenerationAttribute : Attribute
    {
        public CodeGenerationAttribute(NorrorelDataType dataType)
        {
            DataType = dataType;
        }

        public NorrorelDataType DataType { get; }
        public string DefaultPropertyValue { get; set; }
    }
}
