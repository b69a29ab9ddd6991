/*
 * Translatable, COM-visible NorrorelEnum with two members, Recipes and Rations, built the same way
 * as BestmixForecastFilter. GetByName and GetAll only forward to the base generic lookups with
 * this type, so the base handles unknown names and decides what the list contains.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    [ComVisible(true)]
    public class BestmixForecastForType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Recipes")]
        public static BestmixForecastForType Recipes;

        [DefaultTranslation("Rations")]
        public static BestmixForecastForType Rations;

        #region Public Properties

        /// <summary>
        /// Hidden from IntelliSense but read and written like any auto-property; null until
        /// assigned.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken
        {
            get;
            set;
        }
        #endregion

        #region Public methods
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixForecastForType GetByName(string name)
        {
            return GetByName<BestmixForecastForType>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static System.Collections.Generic.List<BestmixForecastForType> GetAll()
        {
            return GetAll<BestmixForecastForType>();
        }
        #endregion
    }
}
