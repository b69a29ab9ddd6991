using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Custom export product mode.
    /// </summary>
    public class BestmixCustomExportProductMode : NorrorelEnum
    {
        /// <summary>
        /// Default custom export product mode describes that all given ingredients and finalizers should be exported.
        /// </summary> 
        public static BestmixCustomExportProductMode Default;

        /// <summary>
        /// This mode describes that the product is no split and the associated ingredients exported as the selected mode.
        /// </summary> 
        public static BestmixCustomExportProductMode ProductNoSplitIngredientSplitMode;

        /// <summary>
        /// Returns the custom export product mode from the given name. If the name is null, the default value will be returned.
        /// </summary>
        /// <param name="name">The given name.</param>
        /// <returns>The custom export product mode.</returns>
        public static BestmixCustomExportProductMode GetByName(string name)
        {
            // A null or unknown name falls back to Default instead of returning null.
            return GetByName<BestmixCustomExportProductMode>(name) ?? Default;
        }

        /// <summary>
        /// Returns a list of all custom export product modes.
        /// </summary>
        /// <returns>A list of all custom export product modes.</returns>
        public static System.Collections.Generic.List<BestmixCustomExportProductMode> GetAll()
        {
            return GetAll<BestmixCustomExportProductMode>();
        }
    }
}
