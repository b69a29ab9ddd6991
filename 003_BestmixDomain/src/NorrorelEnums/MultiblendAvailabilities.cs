namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;

    /// <summary>
    /// Has no translate token and no default texts, so these values are looked up by name only.
    /// </summary>
    public class MultiblendAvailabilities : NorrorelEnum
    {
        public static MultiblendAvailabilities Market;

        public static MultiblendAvailabilities Consumption;

        public static MultiblendAvailabilities ConsumptionIncludes;

        /// <summary> Returns the MultiblendAvailabilities which has the specified name as its name. </summary>
        public static MultiblendAvailabilities GetByName(string name)
        {
            // Resolves a stored name to its field, so renaming a field breaks lookups.
            return GetByName<MultiblendAvailabilities>(name);
        }
    }
}
