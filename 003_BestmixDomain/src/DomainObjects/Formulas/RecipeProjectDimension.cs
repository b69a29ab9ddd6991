/*
 * Represents a recipe project's dimension record: its domain key is rebuilt on each read from the
 * dimension id and project id, no security key applies, and both project setters raise change
 * notices only on real changes.
 */
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public sealed class RecipeProjectDimension : FormulaProjectDimension
    {
        private int _formulaProjectId;
        private string _formulaProjectTypeName;

        #region Construction

        public RecipeProjectDimension()
        {
            InitializeFormulaProjectDimension();
        }

        #endregion

        #region Overwritables

        [JsonIgnore]
        public override string DomainKey
        {
            // Computed on every read and never stored, so a FormulaProjectId change must also
            // announce DomainKey.
            get { return CreateDomainKey(DimensionId, FormulaProjectId); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get { return Constants.SECURITYKEYNONE; }
        }

        #endregion

        #region Formula specific properties

        [ProtectedField]
        [DomainKeyField(2)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField, FieldToken("Field_RecipeProject")]
        public override int FormulaProjectId
        {
            get { return _formulaProjectId; }
            set
            {
                // Assigning the same value returns early, so no change notices fire.
                if (_formulaProjectId == value) return;
                _formulaProjectId = value;
                // DomainKey is derived from this id, so listeners to the key are told too.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("FormulaProjectId");
            }
        }

        [RequiredField]
        [ProtectedField]
        [DatabaseField]
        [EnumNameField("FormulaProjectType"), JsonProperty("FPTN")]
        public override string FormulaProjectTypeName
        {
            get { return _formulaProjectTypeName; }
            set
            {
                // String == compares by value; null assigned over null counts as unchanged.
                if (_formulaProjectTypeName == value) return;
                _formulaProjectTypeName = value;
                NotifyOfPropertyChange("FormulaProjectTypeName");
            }
        }

        #endregion
    }
}
