/*
 * Pairs a formula, given by domain type name and id, with a message token and its parameters.
 * FormulaType, FormulaTypedId, Formula and Token are computed on each read and kept out of JSON,
 * so each setter notifies the computed properties that depend on it. Setters skip notification
 * when the value has not changed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos {

    public class FormulaMessageRow : OverwritableObjectWithListObjects {
        private int _id;
        
        private string _formulaTypeName;

        private TokenWithParameters _tokenWithParameters;

        public FormulaMessageRow() { }

        /// <summary>
        /// Takes the type name and id from the typed id; the setters fire their notifications
        /// during construction.
        /// </summary>
        public FormulaMessageRow(NorrorelTypedId formulaTypedId, TokenWithParameters tokenWithParameters) {
            FormulaTypeName = formulaTypedId.DomainTypeName;
            Id = formulaTypedId.Id;
            TokenWithParameters = tokenWithParameters;
        }

        public int Id {
            get => _id;
            set {
                if (_id == value)
                    return;

                _id = value;
                NotifyOfPropertyChange("FormulaTypedId");
                NotifyOfPropertyChange("Formula");
                NotifyOfPropertyChange("Id");
            }
        }
        
        [EnumNameField("FormulaType")]
        public string FormulaTypeName {
            get => _formulaTypeName;
            set {
                if (string.Equals(_formulaTypeName, value))
                    return;

                _formulaTypeName = value;
                NotifyOfPropertyChange("FormulaType");
                NotifyOfPropertyChange("Formula");
                NotifyOfPropertyChange("FormulaTypedId");
                NotifyOfPropertyChange("FormulaTypeName");
            }
        }
        
        [JsonIgnore]
        public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);
        
        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, Id);

        /// <summary>
        /// Looked up by the list-object type of FormulaType and this Id; the as-cast yields null
        /// when the object found is not an IListFormula.
        /// </summary>
        [JsonIgnore]
        public IListFormula? Formula => GetListObject(FormulaType.ListObjectType, this.Id) as IListFormula;

        public TokenWithParameters TokenWithParameters {
            get => _tokenWithParameters;
            set {
                // object.Equals defers to the token type's own Equals, falling back to reference
                // comparison if it defines none.
                if (object.Equals(_tokenWithParameters, value))
                    return;

                _tokenWithParameters = value;
                NotifyOfPropertyChange("Token");
                NotifyOfPropertyChange("TokenWithParameters");
            }
        }

        /// <summary>
        /// Requires TokenWithParameters to be set; Token is rebuilt from it on every read.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken Token => TokenWithParameters.ToTranslateToken();
    }
}
