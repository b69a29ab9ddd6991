/*
 * Mutable data holder for a stored push-pull command. It records who created the command and when,
 * the framework formula, the target formula ids, an optional dimension, flags choosing whether
 * composition min/max and limits are set, and collections of material constraints, nutrient
 * constraints and parameter values. Every property is marked as a database field and raises no
 * change notifications.
 */
using Norrorel.Framework.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
    public class PushPullCommand
    {
        [DatabaseField]
        public int Id { get; set; }

        [DatabaseField]
        public DateTime CreatedOn { get; set; }

        [DatabaseField]
        public string CreatedBy { get; set; }

        [DatabaseField]
        public int? DimensionId { get; set; }

        /// <summary>
        /// The formula's domain type is kept as a name string rather than as a type.
        /// </summary>
        [DatabaseField]
        public string FormulaDomainTypeName { get; set; }

        [DatabaseField]
        public int FrameworkFormulaId { get; set; }

        /// <summary>
        /// The whole list of target formula ids is marked as a single database field.
        /// </summary>
        [DatabaseField]
        public List<int> TargetFormulaIds { get; set; }

        /// <summary>
        /// These two flags are independent, so a command can set min/max, limits, both or neither.
        /// </summary>
        [DatabaseField]
        public bool SetCompositionMinMax { get; set; }

        [DatabaseField]
        public bool SetCompositionLimits { get; set; }

        [DatabaseField]
        public MaterialConstraintCollection MaterialConstraints { get; set; }

        [DatabaseField]
        public ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints { get; set; }

        [DatabaseField]
        public InternalMaterialConstraintCollection InternalMaterialConstraints { get; set; }

        [DatabaseField]
        public ExternalMaterialConstraintCollection ExternalMaterialConstraints { get; set; }

        [DatabaseField]
        public NutrientConstraintCollection NutrientConstraints { get; set; }

        [DatabaseField]
        public ParameterValueCollection ParameterValues { get; set; }
    }
}
