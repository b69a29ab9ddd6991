/*
 * Identifies one material within a formula by its typed id, the typed id of the formula that
 * directly holds it, and a concentrate flag. It exposes the id and type name through the
 * implemented interfaces.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaMaterialArg : CustomFunctionArgument, IHasMaterialTypedId, IHasMaterialTypeName, IHasId, IHasIsConcentrate
    {
        public FormulaMaterialArg() { }

        public FormulaMaterialArg(NorrorelTypedId materialParentFormulaTypedId, NorrorelTypedId materialTypedId, bool isConcentrate)
        {
            // Rejects a null parent, and expects the root formula's typed id when the material is
            // not inside a subrecipe. The material typed id itself is not checked.
            Ensure.NotNull(materialParentFormulaTypedId, "The parentFormula typedId cannot be null. If no subrecipe, it should be the TypedId of the root formula");
            MaterialParentFormulaTypedId = materialParentFormulaTypedId;
            MaterialTypedId = materialTypedId;
            IsConcentrate = isConcentrate;
        }

        public NorrorelTypedId MaterialParentFormulaTypedId { get; set; }

        public NorrorelTypedId MaterialTypedId { get; set; }
        
        public bool IsConcentrate { get; set; }

        /// <summary>
        /// Both this and Id read through MaterialTypedId. They throw NullReferenceException while
        /// it is null, as it is after the parameterless constructor.
        /// </summary>
        public string MaterialTypeName => MaterialTypedId.DomainTypeName;

        public int Id
        {
            get => MaterialTypedId.Id;           
            // Writes into the NorrorelTypedId object itself, so anyone holding the same instance
            // sees the new id.
            set => MaterialTypedId.Id = value;
        }

    }
}
