/*
 * Two-valued choice of whether material replacement is relative or absolute, with typed GetByName
 * and GetAll wrappers over the base class's generic lookups and the settable TranslateToken that
 * IHasTranslateToken requires.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixMaterialsToReplaceType : NorrorelEnum, IHasTranslateToken
    {
        #region properties

        [DefaultTranslation("Relative")]
        public static BestmixMaterialsToReplaceType Relative;

        [DefaultTranslation("Absolute")]
        public static BestmixMaterialsToReplaceType Absolute;

        #endregion properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixMaterialsToReplaceType GetByName(string name) => GetByName<BestmixMaterialsToReplaceType>(name);

        public static List<BestmixMaterialsToReplaceType> GetAll() => GetAll<BestmixMaterialsToReplaceType>();
        
    }
}
