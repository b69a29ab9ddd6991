/*
 * Declares dashboard tile types that hide the base class fields with `new`, each with a default
 * translation, and builds the list of tile types users may pick, which leaves out Custom and
 * Hyperlinks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixDashboardTileType : NorrorelDashboardTileType
    {
        [DefaultTranslation("Shortcut")]
        public new static NorrorelDashboardTileType Shortcut;

        [DefaultTranslation("Task")]
        public new static NorrorelDashboardTileType Task;

        [DefaultTranslation("Query number")]
        public new static NorrorelDashboardTileType QueryNumber;

        [DefaultTranslation("Query list")]
        public new static NorrorelDashboardTileType QueryList;

        [DefaultTranslation("Custom")]
        public new static NorrorelDashboardTileType Custom;
        
        /// Type <see cref="Hyperlinks"/>.
        [DefaultTranslation("Hyperlinks")]
        public new static NorrorelDashboardTileType Hyperlinks;

        public static List<NorrorelDashboardTileType> GetUserAccessibleTileTypes()
        {
            int count = 4;
            var tileTypes = new List<NorrorelDashboardTileType>(count);

            // SetCount makes the list report four entries so the span from AsSpan can fill them in
            // place; count must cover every index written below, or the span indexing throws.
            CollectionsMarshal.SetCount(tileTypes, count);
            var span = CollectionsMarshal.AsSpan(tileTypes);

            span[0] = Shortcut;
            span[1] = Task;
            span[2] = QueryNumber;
            span[3] = QueryList;

            return tileTypes;
        }
    }
}
