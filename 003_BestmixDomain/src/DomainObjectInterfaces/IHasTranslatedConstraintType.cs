using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    /// <summary>
    /// TEnum must derive from NorrorelEnum.
    /// </summary>
    public interface IHasTranslatedConstraintType<TEnum> where TEnum:NorrorelEnum
    {
         
        /// <summary>
        /// Holds the constraint type as a translated enum value.
        /// </summary>
        TEnum TranslatedConstraintType { get; set; }
    }
}
