/*
 * Provides four version filters, All, Loaded, Optimal and Infeasible, as a NorrorelEnum-derived
 * class marked ComVisible(true), which exposes the type to COM clients. The translate token and
 * the typed GetByName and GetAll wrappers, which forward to the generic lookups, are hidden from
 * IntelliSense by EditorBrowsable Never but remain callable.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    [ComVisible(true)]
    public class JaldatiaOptimizationStatusFilter: NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The field names carry a Versions suffix that the default texts lack, so a display string
        /// such as All differs from the field name AllVersions.
        /// </summary>
        [DefaultTranslation("All")]
        public static JaldatiaOptimizationStatusFilter AllVersions;

        [DefaultTranslation("Loaded")]
        public static JaldatiaOptimizationStatusFilter LoadedVersions;

	[DefaultTranslation("Optimal")]
	public static JaldatiaOptimizationStatusFilter OptimalVersions;
	
	[DefaultTranslation("Infeasible")]
	public static JaldatiaOptimizationStatusFilter InfeasibleVersions;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static JaldatiaOptimizationStatusFilter GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaOptimizationStatusFilter>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static List<JaldatiaOptimizationStatusFilter> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaOptimizationStatusFilter>();
        }
    }
}
