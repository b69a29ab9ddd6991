using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ration.Enums
{
    /// <summary>
    /// Names which composition of a ration a query looks at.
    /// </summary>
    public class RationCompositionType : NorrorelEnum
    {
        public static RationCompositionType Composition;

        public static RationCompositionType CompositionBasis;

        public static RationCompositionType CompositionConcentrate;

        #region Constructors
        /// <summary>
        /// Parameterless constructor kept public for the NorrorelEnum base to create the members.
        /// </summary>
        public RationCompositionType()
        {
        }
        #endregion
    }
}
