/*
 * Records that a formula, identified by domain type name and id, has a constraint with a given
 * relax type and domain key, exposed through IHasRelaxType and IHasDomainKeyConstraint. Unlike the
 * other formula rows it resolves no formula or version: only FormulaType and FormulaTypedId are
 * computed, on each read, and kept out of JSON. Setters notify only when the value actually
 * changes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos {

    public class FormulaNoRelaxConstraint : OverwritableObjectWithListObjects, IHasRelaxType, IHasDomainKeyConstraint {
        private int _id;

        private string _formulaTypeName;

        private RelaxType _relaxType;

        private string _domainKeyConstraint;

        public FormulaNoRelaxConstraint() { }

        /// <summary>
        /// Copies the typed id's type name and number into the two stored fields before setting
        /// relax type and key.
        /// </summary>
        public FormulaNoRelaxConstraint(NorrorelTypedId formulaTypedId, RelaxType relaxType, string domainKeyConstraint) {
            FormulaTypeName = formulaTypedId.DomainTypeName;
            Id = formulaTypedId.Id;
            RelaxType = relaxType;
            DomainKeyConstraint = domainKeyConstraint;
        }

        public int Id {
            get => _id;
            // Id feeds only FormulaTypedId here, so that and Id are the only notifications.
            set {
                if (_id == value)
                    return;

                _id = value;
                NotifyOfPropertyChange("FormulaTypedId");
                NotifyOfPropertyChange("Id");
            }
        }

        [EnumNameField("FormulaType")]
        public string FormulaTypeName {
            get => _formulaTypeName;
            // The type name drives both the FormulaType lookup and FormulaTypedId, so both are
            // notified.
            set {
                if (string.Equals(_formulaTypeName, value))
                    return;

                _formulaTypeName = value;
                NotifyOfPropertyChange("FormulaType");
                NotifyOfPropertyChange("FormulaTypedId");
                NotifyOfPropertyChange("FormulaTypeName");
            }
        }
        
        [JsonIgnore]
        public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);

        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, Id);

        public RelaxType RelaxType {
            get => _relaxType;
            set {
                if (_relaxType == value)
                    return;

                _relaxType = value;
                NotifyOfPropertyChange("RelaxType");
            }
        }

        public string DomainKeyConstraint {
            get => _domainKeyConstraint;
            set {
                // Ordinal comparison with nulls treated as equal, so repeating the same key, or
                // null over null, raises nothing.
                if (string.Equals(_domainKeyConstraint, value))
                    return;

                _domainKeyConstraint = value;
                NotifyOfPropertyChange("DomainKeyConstraint");
            }
        }
    }
}
