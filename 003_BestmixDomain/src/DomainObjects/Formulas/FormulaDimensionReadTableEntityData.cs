namespace Bestmix.Domain.DomainObjects.Formulas
{
    /// <summary>
    /// Class FormulaDimensionReadTableEntityData.
    /// </summary>
    public class FormulaDimensionReadTableEntityData
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FormulaDimensionReadTableEntityData"/> class.
        /// </summary>
        /// <param name="formula">The formula.</param>
        public FormulaDimensionReadTableEntityData(Formula formula)
        {
            // Copies the four values once, at construction. Later changes to the formula are not
            // seen by this object. A null formula throws NullReferenceException here.
            DomainSubTypeName = formula.DomainSubTypeName;
            // Stays null when the formula has no inclusion rate.
            InclusionRate = formula.InclusionRate;
            Premix = formula.Premix;
            ApplyFactor100ToComposition = formula.ApplyFactor100ToComposition;
        }
        #endregion

        #region Properties

        #region DomainSubTypeName
        /// <summary>
        /// Gets the name of the domain sub type.
        /// </summary>
        public string DomainSubTypeName { get; }
        #endregion

        #region InclusionRate
        /// <summary>
        /// Gets the inclusion rate.
        /// </summary>
        public double? InclusionRate { get; }
        #endregion

        #region Premix
        /// <summary>
        /// Gets a value indicating whether this <see cref="FormulaDimensionReadTableEntityData"/> is premix.
        /// </summary>
        public bool Premix { get; }
        #endregion

        #region ApplyFactor100ToComposition
        /// <summary>
        /// Gets a value indicating whether [apply factor100 to composition].
        /// </summary>
        public bool ApplyFactor100ToComposition { get; }
        #endregion
        #endregion

    }
}
