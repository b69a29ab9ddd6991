namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Specifies in which order the value and units are printed on packaging.
    /// </summary>
    public class LayoutComponentValueUnitOrder : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The field name holds the print order: value, then unit.
        /// </summary>
        [DefaultTranslation("Value - Unit")]
        public static LayoutComponentValueUnitOrder ValueUnit;

        /// <summary>
        /// Reverse order: unit, then value.
        /// </summary>
        [DefaultTranslation("Unit - Value")]
        public static LayoutComponentValueUnitOrder UnitValue;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
