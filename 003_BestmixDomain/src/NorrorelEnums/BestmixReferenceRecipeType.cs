using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Named choice for how a reference recipe is kept. Members are public static fields; lookups
    /// go through GetByName and GetAll on the NorrorelEnum base, so renaming a field changes its
    /// lookup name.
    /// </summary>
    public class BestmixReferenceRecipeType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Copy reference recipe")]
        public static BestmixReferenceRecipeType Keep;

        [DefaultTranslation("Original recipe becomes reference recipe")]
        public static BestmixReferenceRecipeType Overwrite;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixReferenceRecipeType GetByName(string name) => GetByName<BestmixReferenceRecipeType>(name);

        public static List<BestmixReferenceRecipeType> GetAll() => GetAll<BestmixReferenceRecipeType>();
    }
}
