/*
 * Declares two concentrated ration types, Concentrate and Basis, as typed NorrorelEnum values with
 * DefaultTranslation texts and a settable TranslateToken. Both static lookups forward to the
 * generic base methods with this class as the type argument.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixConcentratedRationType : NorrorelEnum, IHasTranslateToken
    {

        [DefaultTranslation("Concentrate")]
        public static BestmixConcentratedRationType Concentrate;

        [DefaultTranslation("Basis")]
        public static BestmixConcentratedRationType Basis;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// EditorBrowsable Never hides GetByName and GetAll from IntelliSense member lists, but
        /// both stay public and callable as usual.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixConcentratedRationType GetByName(string name)
        {
            return GetByName<BestmixConcentratedRationType>(name);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixConcentratedRationType> GetAll()
        {
            return GetAll<BestmixConcentratedRationType>();
        }

    }
}
