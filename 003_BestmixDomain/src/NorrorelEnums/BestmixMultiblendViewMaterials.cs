/*
 * Defines the material filter choices of a multiblend view, such as materials with consumption,
 * rejected, constrained or limited by swing, each with a default display text. It is COM visible,
 * and its members are hidden from editor completion. Besides the typed lookups, it offers
 * GetAllExceptSwing, which returns every choice except LimitedBySwing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    [ComVisible(true)]
    public class BestmixMultiblendViewMaterials : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static BestmixMultiblendViewMaterials All;
        [DefaultTranslation("With consumption")]
        public static BestmixMultiblendViewMaterials WithConsumption;
        [DefaultTranslation("Rejected")]
        public static BestmixMultiblendViewMaterials Rejected;
        [DefaultTranslation("With constraints")]
        public static BestmixMultiblendViewMaterials WithConstraints;
        [DefaultTranslation("Limited by swing")]
        public static BestmixMultiblendViewMaterials LimitedBySwing;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Typed wrapper that hides the base GetByName.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new BestmixMultiblendViewMaterials GetByName(string name)
        {
            return GetByName<BestmixMultiblendViewMaterials>(name);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new List<BestmixMultiblendViewMaterials> GetAll()
        {
            return GetAll<BestmixMultiblendViewMaterials>();
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixMultiblendViewMaterials> GetAllExceptSwing()
        {
            // Except keeps the order of GetAll and also drops duplicates. Example: if GetAll
            // returns the five declared values in order, the result is All, WithConsumption,
            // Rejected and WithConstraints.
            return GetAll<BestmixMultiblendViewMaterials>().Except(new List<BestmixMultiblendViewMaterials> { LimitedBySwing }).ToList();
        }
    }
}
