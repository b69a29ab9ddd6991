/*
 * Defines a template for ration projects, keyed by its code alone and secured by its folder.
 * FolderId is overridden only so that a folder change also notifies SecurityKey, which depends on
 * it. The folder id is hidden from designers and flagged read-only for existing entities. Both
 * ForDomainType and RelatedDomainType name the ration project domain type. The composition type is
 * stored as a name and resolved on read, in the same way as on the ration project.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public sealed class RationProjectTemplate : FormulaProjectTemplate
    {
        private string _CompositionTypeName;

        public RationProjectTemplate()
        {
            InitializeFormulaProjectTemplate();
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);


        /// <summary>
        /// Browsable(false) hides this property from property-grid style editors.
        /// </summary>
        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId
        {
            get => base.FolderId;
            set
            {
                // The comparison reads through the getter, which returns base.FolderId, so it
                // always checks the value actually stored in the base class.
                if (FolderId == value)
                {
                    return;
                }

                base.FolderId = value;
                // The security key is derived from FolderId, so it is renotified after the base
                // value changes.
                NotifyOfPropertyChange(nameof(SecurityKey));
            }
        }

        [JsonIgnore]
        public override NorrorelDomainType ForDomainType => BestmixDomainType.RationProject;

        [DatabaseField]
        [AlwaysAvailableField]
        [EnumNameField(nameof(CompositionType))]
        [FieldToken("Navigation_Composition")]
        public string CompositionTypeName
        {
            get => _CompositionTypeName;
            set
            {
                // The comparison ignores case, so a name that differs only in letter case keeps
                // the old spelling and raises no notification.
                if (string.Equals(_CompositionTypeName, value, System.StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _CompositionTypeName = value;
                NotifyOfPropertyChange(nameof(CompositionType));
                NotifyOfPropertyChange(nameof(CompositionTypeName));
            }
        }

        [JsonIgnore]
        public BestmixCompositionDisplayType CompositionType
        {
            // This property is parsed from CompositionTypeName on each read. Its setter writes
            // value?.Name back through that setter, so a null value clears the name.
            get => BestmixCompositionDisplayType.GetByName(CompositionTypeName);
            set
            {
                if (Equals(CompositionType, value))
                {
                    return;
                }

                CompositionTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(CompositionType));
            }
        }

        [JsonIgnore]
        public override NorrorelDomainType RelatedDomainType => BestmixDomainType.RationProject;
    }
}
