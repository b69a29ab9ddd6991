/*
 * Defines the two ration sub-types, absolute and percentual. Each has a singular and a plural
 * default text. The class is exposed to COM and linked by ScriptTypeName to the script-side name
 * "RationType" and the RationType enum. The typed lookups are hidden from IntelliSense with
 * EditorBrowsable(Never), but they are still public and can be called.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Scripting.Common.Enums;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// ComVisible and ScriptTypeName together make this type reachable from COM and scripting under
    /// the name RationType, not under its class name.
    /// </summary>
    [ComVisible(true)]
    [ScriptTypeName("RationType", typeof(RationType))]
    public class BestmixRationSubType : NorrorelDomainSubType
    {
        #region Variables

        [DefaultTranslation("Absolute ration")]
        [DefaultTranslationPlural("Absolute rations")]
        public static BestmixRationSubType AbsoluteRation;

        [DefaultTranslation("Percentual ration")]
        [DefaultTranslationPlural("Percentual rations")]
        public static BestmixRationSubType PercentualRation;

        #endregion

        #region NorrorelEnum Members

        /// <summary>
        /// EditorBrowsable(Never) only hides this member from editor completion. It does not
        /// restrict callers at compile time or at run time.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixRationSubType GetByName(string name)
        {
            return (BestmixRationSubType)GetByName<BestmixRationSubType>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static List<BestmixRationSubType> GetAll()
        {
            return GetAll<BestmixRationSubType>();
        }

        #endregion
    }
}
