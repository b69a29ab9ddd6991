/*
 * Links a dimension to a ration project by the project's id. The domain key combines the dimension
 * id with that project id, and the security key is a fixed constant. The project type is stored as
 * a name string and is written to JSON under the short key FPTN. The typed project view is
 * obtained by casting the base class's FormulaProject.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public sealed class RationProjectDimension : FormulaProjectDimension
    {
        private int _FormulaProjectId;
        private string _FormulaProjectTypeName;

        public RationProjectDimension()
        {
            InitializeFormulaProjectDimension();
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(DimensionId, FormulaProjectId);

        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;

        [ProtectedField]
        [DomainKeyField(2)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_RationProject")]
        public override int FormulaProjectId
        {
            get => _FormulaProjectId;
            set
            {
                if (_FormulaProjectId == value)
                {
                    return;
                }

                _FormulaProjectId = value;
                // The domain key is built from this id, so it is notified whenever the id changes.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(FormulaProjectId));
            }
        }

        [JsonIgnore]
        public ListRationProject RationProject => FormulaProject as ListRationProject;

        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [JsonProperty(PropertyName = "FPTN")]
        [EnumNameField(nameof(FormulaProjectType))]
        public override string FormulaProjectTypeName
        {
            get => _FormulaProjectTypeName;
            set
            {
                // The comparison ignores case, so a change in letter case alone is not stored and
                // raises no notification.
                if (string.Equals(_FormulaProjectTypeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _FormulaProjectTypeName = value;
                NotifyOfPropertyChange(nameof(FormulaProjectTypeName));
            }
        }
    }
}
