/*
 * Three report value scopes (general, site and customer), each with a translation default and a
 * display sequence, exposed through the base's generic name and list lookups. ComVisible makes the
 * class visible to COM clients.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    [ComVisible(true)]
    public class BestmixItemReportIngredientPrintValues : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        /// <summary>
        /// Sequences start at 0 here, while the ingredient selection items start at 1. Keep the
        /// general, site, customer order when adding entries.
        /// </summary>
        [DisplaySequence(0)]
        [DefaultTranslation("General values")]
        public static BestmixItemReportIngredientPrintValues GeneralValues;

        [DisplaySequence(1)]
        [DefaultTranslation("Site values")]
        public static BestmixItemReportIngredientPrintValues SiteValues;

        [DisplaySequence(2)]
        [DefaultTranslation("Customer values")]
        public static BestmixItemReportIngredientPrintValues CustomerValues;

        /// <inheritdoc />
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <inheritdoc />
        public double? DisplaySequence { get; set; }

        /// <summary>
        /// Passes this type to GetByName&lt;T&gt;, so only these three entries are searched.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixItemReportIngredientPrintValues GetByName(string name)
        {
            return GetByName<BestmixItemReportIngredientPrintValues>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixItemReportIngredientPrintValues> GetAll()
        {
            return GetAll<BestmixItemReportIngredientPrintValues>();
        }
    }
}
