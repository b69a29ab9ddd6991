/*
 * Holds one formula row of a project's parameters grid: a formula identified by domain type name
 * and Id, its parameter values, and a sort position. The formula object is resolved from the
 * list-object store each time it is read. Changing Id or FormulaTypeName raises notifications for
 * the typed id and the formula derived from them. IHasDisplaySequence lets the row be ordered by
 * DisplaySequence.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Projects
{
    public class FormulaProjectParametersRow
        : OverwritableObjectWithListObjects,
          IHasDisplaySequence
    {
        public FormulaProjectParametersRow()
        {
        }

        /// <summary>
        /// Unlike the parameterless constructor, which leaves ParameterValues null, this one starts
        /// the row with an empty value collection ready to be filled.
        /// </summary>
        public FormulaProjectParametersRow(NorrorelTypedId formulaTypedId)
        {
            FormulaTypeName = formulaTypedId.DomainTypeName;
            Id = formulaTypedId.Id;

            ParameterValues = new ParameterValueCollection();
        }

        private int _id;

        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                    return;
                _id = value;
                NotifyOfPropertyChange(nameof(FormulaTypedId));
                NotifyOfPropertyChange(nameof(Formula));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        private string _formulaTypeName;

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [EnumNameField(nameof(FormulaType))]
        public string FormulaTypeName
        {
            get { return _formulaTypeName; }
            set
            {
                // The comparison is ordinal, so a value that differs only in casing counts as a
                // change and notifies.
                if (
                    string.Equals(_formulaTypeName, value, System.StringComparison.Ordinal)
                )
                    return;
                _formulaTypeName = value;
                NotifyOfPropertyChange(nameof(FormulaType));
                NotifyOfPropertyChange(nameof(Formula));
                NotifyOfPropertyChange(nameof(FormulaTypedId));
                NotifyOfPropertyChange(nameof(FormulaTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);

        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId =>
            NorrorelTypedId.Create(FormulaTypeName, Id);

        /// <summary>
        /// The `as` cast yields null when the looked-up object is not an IListFormula.
        /// </summary>
        [JsonIgnore]
        public IListFormula Formula =>
            GetListObject(FormulaType.ListObjectType, Id) as IListFormula;

        private ParameterValueCollection _parameterValues;

        public ParameterValueCollection ParameterValues
        {
            get { return _parameterValues; }
            set
            {
                // This is a reference or Equals comparison of the collections, so assigning the
                // same instance does not re-notify.
                if (Equals(_parameterValues, value))
                    return;
                _parameterValues = value;
                NotifyOfPropertyChange(nameof(ParameterValues));
            }
        }

        private double? _displaySequence;

        public double? DisplaySequence
        {
            get { return _displaySequence; }
            set
            {
                // Nullable.Equals treats two nulls as equal, and a null against 1.0 as different,
                // so clearing a sequence still notifies.
                if (System.Nullable.Equals(_displaySequence, value))
                    return;
                _displaySequence = value;
                NotifyOfPropertyChange(nameof(DisplaySequence));
            }
        }
    }
}
