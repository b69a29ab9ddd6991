/*
 * Defines the external-constraint filter choices of a multiblend view: All, or only items with
 * constraints, each with a default display text. Like the other view filters, it is COM visible.
 * EditorBrowsable keeps its property and typed lookups out of editor completion lists without
 * changing how they are called.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    [ComVisible(true)]
    public class BestmixMultiblendViewExternalConstraints : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static BestmixMultiblendViewExternalConstraints All;
        [DefaultTranslation("With constraints")]
        public static BestmixMultiblendViewExternalConstraints WithConstraints;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Typed wrapper that hides the base GetByName, so no cast is needed.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new BestmixMultiblendViewExternalConstraints GetByName(string name)
        {
            return GetByName<BestmixMultiblendViewExternalConstraints>(name);

        }
        /// <summary>
        /// Typed wrapper over the generic base GetAll.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new List<BestmixMultiblendViewExternalConstraints> GetAll()
        {
            return GetAll<BestmixMultiblendViewExternalConstraints>();
        }
    }
}
