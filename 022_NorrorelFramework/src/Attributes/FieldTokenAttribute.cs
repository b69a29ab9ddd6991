/*
 * Property attribute holding a token name. FieldToken resolves it through
 * NorrorelTranslateToken.GetByName each time it is read, while FieldTokenName keeps the raw
 * string.
 */
using Norrorel.Framework.NorrorelEnums;
using System;

namespace Norrorel.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class FieldTokenAttribute : Attribute
    {
        public string FieldTokenName { get; }

        public NorrorelTranslateToken FieldToken => NorrorelTranslateToken.GetByName(FieldTokenName);

        public FieldTokenAttribute(string fieldTokenName)
        {
            FieldTokenName = fieldTokenName;
        }
    }
}
