/*
 * Translatable NorrorelEnum with two file write modes, Append and Overwrite. Unlike most sibling
 * enums, its GetByName and GetAll wrappers have neither the new modifier nor EditorBrowsable, so
 * they appear in IntelliSense. They still only forward to the base generic methods with this type.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixFileActionType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation(@"Append")]
        public static BestmixFileActionType Append;

        [DefaultTranslation(@"Overwrite")]
        public static BestmixFileActionType Overwrite;

        #region IHasTranslateToken Members

        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region Public methods
        public static BestmixFileActionType GetByName(string name)
        {
            return GetByName<BestmixFileActionType>(name);
        }

        public static List<BestmixFileActionType> GetAll()
        {
            return GetAll<BestmixFileActionType>();
        }
        #endregion
    }
}
