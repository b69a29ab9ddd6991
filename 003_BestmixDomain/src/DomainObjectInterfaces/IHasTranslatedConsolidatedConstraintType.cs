using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    /// <summary>
    /// TEnum must derive from NorrorelEnum.
    /// </summary>
    public interface IHasTranslatedConsolidatedConstraintType<TEnum> where TEnum:NorrorelEnum
    {
         
        /// <summary>
        /// Holds the consolidated constraint type as a translated enum value.
        /// </summary>
        TEnum TranslatedConsolidatedConstraintType { get; set; }
    }
}
