/*
 * Wraps a SingleFormulaChangesTracker, created in the constructor, and exposes two flags derived
 * from its dirty state. Both flags are marked JsonIgnore and are recomputed from the tracker on
 * every read.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Trackers.Formula;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaChangeManagement : IMetaModelObject
    {
        public FormulaChangeManagement()
        {
            this.FormulaChanges = new SingleFormulaChangesTracker();
        }

        public SingleFormulaChangesTracker FormulaChanges { get; }

        [JsonIgnore]
        public bool ConstraintsChanged
        {
            get
            {
                // True as soon as any of the four constraint-related categories is dirty. A change
                // only to swing deviations leaves this false and shows up in SwingChanged instead.
                return this.FormulaChanges.IsDirty(Enums.SingleFormulaChanges.MaterialConstraints) ||
                    this.FormulaChanges.IsDirty(Enums.SingleFormulaChanges.SubRecipeMaterialConstraints) ||
                    this.FormulaChanges.IsDirty(Enums.SingleFormulaChanges.NutrientConstraints) ||
                    this.FormulaChanges.IsDirty(Enums.SingleFormulaChanges.NutrientDeviations);
            }
        }

        [JsonIgnore]
        public bool SwingChanged
        {
            get
            {
                return this.FormulaChanges.IsDirty(Enums.SingleFormulaChanges.SwingDeviations);
            }
        }
    }
}
