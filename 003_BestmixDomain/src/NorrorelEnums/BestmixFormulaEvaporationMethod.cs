using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
	/// <summary>
	/// This enum contains all possible evaporation methods
	/// </summary>
	public class BestmixFormulaEvaporationMethod : NorrorelEnum, IHasTranslateToken
	{
		/// <summary>
		/// No evaporation 
		/// </summary>
		[DefaultTranslation("No evaporation", "No evaporation")]
		public static BestmixFormulaEvaporationMethod NoEvaporation;
        /// <summary>
        /// A percentage value evaporation
        /// </summary>
        [DefaultTranslation("% evaporation", "% evaporation")]
        public static BestmixFormulaEvaporationMethod Evaporation;
        /// <summary>
        /// A value evaporation till
        /// </summary>
        [DefaultTranslation("Evaporation till", "Evaporation till")]
        public static BestmixFormulaEvaporationMethod EvaporationTill;
        /// <summary>
        /// A percentual evaporation based on how much the main recipe evaporated
        /// </summary>
        [DefaultTranslation("Evaporate via main recipe", "Evaporate via main recipe")]
		public static BestmixFormulaEvaporationMethod MainRecipeEvaporation;
        /// <summary>
        /// A percentual evaporation based on how much the main recipe evaporated primed with a addition percentual evaporation
        /// </summary>
        [DefaultTranslation("% evaporation and main recipe evaporation", "% evaporation and main recipe evaporation")]
        public static BestmixFormulaEvaporationMethod MainRecipeEvaporationAndEvaporation;
        /// <summary>
        /// A percentual evaporation based on how much the main recipe evaporated primed with a addition value evaporation till
        /// </summary>
        [DefaultTranslation("Evaporation till and main recipe evaporation", "Evaporation till and main recipe evaporation")]
        public static BestmixFormulaEvaporationMethod MainRecipeEvaporationAndEvaporationTill;
		

		/// <summary>
		/// Translate token
		/// </summary>
		public NorrorelTranslateToken TranslateToken { get; set; }

		/// <summary>
		/// Returns an instance of BestmixFormulaEvaporationMethod
		/// </summary>
		/// <param name="name">parameter to filter with</param>
		/// <returns>an instance of BestmixFormulaEvaporationMethod</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static BestmixFormulaEvaporationMethod GetByName(string name)
		{
			return GetByName<BestmixFormulaEvaporationMethod>(name);
		}
		/// <summary>
		/// Returns the list with all all possible values for this enum.
		/// </summary>
		/// <returns>list of all values of this enum.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static List<BestmixFormulaEvaporationMethod> GetAll()
		{
			return GetAll<BestmixFormulaEvaporationMethod>();
		}

        /// <summary>
        /// Returns the a list of all evaporation methods in the dropdown
        /// </summary>
        /// <returns>list of the values shown in the dropdown.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static List<BestmixFormulaEvaporationMethod> GetAllForDropdown()
        {
            // The dropdown leaves out the two combined main-recipe methods, although GetByName and
            // GetAll still return them.
            return new List<BestmixFormulaEvaporationMethod>()
            {
                NoEvaporation,
                Evaporation,
                EvaporationTill,
                MainRecipeEvaporation,
            };
        }

        /// <summary>
        /// True only for a non-null name that is not NoEvaporation or one of the three main-recipe
        /// methods. That leaves Evaporation, EvaporationTill and any unknown name.
        /// </summary>
        public static bool Evaporate(string evaporationMethodName)
		{
			// A null name gives false before any comparison is made.
			return evaporationMethodName != null && (evaporationMethodName != NoEvaporation.Name &&
			                                         evaporationMethodName != MainRecipeEvaporation.Name &&
			                                         evaporationMethodName !=
			                                         MainRecipeEvaporationAndEvaporation.Name &&
			                                         evaporationMethodName !=
			                                         MainRecipeEvaporationAndEvaporationTill.Name);
		}
	}
}
