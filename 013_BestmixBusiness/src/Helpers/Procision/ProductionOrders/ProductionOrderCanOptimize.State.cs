namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    using System.Collections.Generic;
    using Norrorel.Framework.Core;
    using Bestmix.Business.Helpers.Procision.Lots;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.DomainObjects.Procision;
    using Bestmix.Domain.Dtos.Solver;

    /// <summary>
    /// The state the constructor fills and the production order optimizer reads and sets while it
    /// builds and solves the model.
    /// </summary>
    public partial class ProductionOrderCanOptimize : IDeclarationMainFormula
    {
        public ProductionOrder ProductionOrder { get; set; }

        public Product Product { get; }

        public NorrorelTypedId TypedId { get; set; }

        public int? IngredientPricelistId { get; }

        public BestmixFormulaOptimizationType OptimizationType { get; }

        public double? AllowedDeviation { get; }

        public List<ICanOptimize> Includes { get; set; }

        IEnumerable<ICanOptimize> ICanOptimize.Includes => this.Includes;

        public CompositionValueCollection Composition { get; set; }

        public MaterialConstraintCollection MaterialConstraints { get; }

        public MainMaterialConstraintCollection MainMaterialConstraints { get; }

        public InternalMaterialConstraintCollection InternalMaterialConstraints { get; }

        public ExternalMaterialConstraintCollection ExternalMaterialConstraints { get; }

        public List<DeclarationConstraintSet> DeclarationConstraintSets { get; set; }

        public Dictionary<int, IEnumerable<UnloadingHelper.LotPart>> LotPartsPerStorageBinId { get; }

        public int CloneFromId { get; set; }

        /// <summary>
        /// The quantity the optimizer works with; it sets and restores it around its steps.
        /// </summary>
        public double? TotalWeight { get; set; }

        public bool HasTotalOnSub { get; set; }

        /// <summary>
        /// The include's quantity relative to its parent order, in percent.
        /// </summary>
        public double? RelativeQuantity { get; set; }

        public double? VisualOverlayPriceOverride { get; set; }
    }
}
