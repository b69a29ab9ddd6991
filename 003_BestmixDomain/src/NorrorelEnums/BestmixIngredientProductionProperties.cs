/*
 * Collects string constants that name five ingredient production properties, each equal to its own
 * identifier, plus a list of those reset during sync.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    public static class BestmixIngredientProductionProperties
    {
        #region Constants

        public const string IsAvailable = "IsAvailable";
        public const string Threshold = "Threshold";
        public const string Scale = "Scale";
        public const string RoundingFactor = "RoundingFactor";
        public const string DosingOrder = "DosingOrder";

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a new four-name list on each call; DosingOrder is the one constant not included.
        /// </summary>
        public static List<string> GetResetFieldsForSync()
        {
            return new List<string>
            {
                IsAvailable,
                Threshold,
                Scale,
                RoundingFactor
            };
        }

        #endregion
    }
}
