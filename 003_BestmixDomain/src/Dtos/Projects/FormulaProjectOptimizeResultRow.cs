/*
 * Pairs a formula, identified by domain type name and Id, with a parameterised message token
 * produced by optimisation. The formula object is fetched from the list-object store on each read.
 * The translatable token is rebuilt from the stored parameters each time it is read. Setters raise
 * notifications for each property derived from the changed value.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Projects
{
    public class FormulaProjectOptimizeResultRow : OverwritableObjectWithListObjects
    {
        public FormulaProjectOptimizeResultRow()
        {
        }

        /// <summary>
        /// Takes the formula's type name and Id from the typed id and attaches the message
        /// describing this formula's optimisation result.
        /// </summary>
        public FormulaProjectOptimizeResultRow(
            NorrorelTypedId formulaTypedId,
            TokenWithParameters tokenWithParameters
        )
        {
            FormulaTypeName = formulaTypedId.DomainTypeName;
            Id = formulaTypedId.Id;
            TokenWithParameters = tokenWithParameters;
        }

        private int _id;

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

        [EnumNameField(nameof(FormulaType))]
        public string FormulaTypeName
        {
            get { return _formulaTypeName; }
            set
            {
                // The `==` operator on strings is an ordinal comparison, so this guard matches the
                // ordinal check used by the other row types.
                if (_formulaTypeName == value)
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
        /// Resolved through the list-object lookup for the formula's type; it is null when the
        /// object found is not an IListFormula.
        /// </summary>
        [JsonIgnore]
        public IListFormula Formula =>
            GetListObject(FormulaType.ListObjectType, Id) as IListFormula;

        private TokenWithParameters _tokenWithParameters;

        public TokenWithParameters TokenWithParameters
        {
            get { return _tokenWithParameters; }
            set
            {
                if (Equals(_tokenWithParameters, value))
                    return;
                _tokenWithParameters = value;
                // Token is derived from this value, so it is announced as changed together with
                // it.
                NotifyOfPropertyChange(nameof(Token));
                NotifyOfPropertyChange(nameof(TokenWithParameters));
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken Token => TokenWithParameters.ToTranslateToken();
    }
}
