/*
 * Offers two ways to show the selected formula's detail, a normal detail view or a snapshot, as
 * NorrorelEnum members. Typed GetByName and GetAll forward to the base generics, so callers
 * receive this class rather than the base type.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class MultiblendSelectedFormulaDetailView : NorrorelEnum
    {
        [DefaultTranslation("Detail")]
        public static MultiblendSelectedFormulaDetailView Detail;

        [DefaultTranslation("Snapshot")]
        public static MultiblendSelectedFormulaDetailView Snapshot;

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new MultiblendSelectedFormulaDetailView GetByName(String name)
        {
            // The 'new' modifier replaces the base static lookup for calls made through this class
            // name.
            return (MultiblendSelectedFormulaDetailView)GetByName<MultiblendSelectedFormulaDetailView>(name);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new List<MultiblendSelectedFormulaDetailView> GetAll()
        {
            return GetAll<MultiblendSelectedFormulaDetailView>();
        }
    }
}
