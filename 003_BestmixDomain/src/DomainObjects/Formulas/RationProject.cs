/*
 * Describes a ration project: its template, an optional concentrate ingredient price list, a
 * concentrates flag, a composition type and a single project dimension. It is keyed by code and
 * customer, and its security key comes from folder, customer and template id. Related objects are
 * not stored. The template and price list list objects, and the composition type, are resolved
 * from their stored id or name whenever they are read. TemplateId and FormulaProjectTemplate are
 * base-class views of the same template id. FormulaProjectDimension and SetDimension give the base
 * class access to the one RationProjectDimension.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public sealed class RationProject : FormulaProject
    {
        private int _ProjectTemplateId;
        private int? _ConcentrateIngredientPricelistId;
        private bool _HasConcentrates;
        private string _CompositionTypeName;
        private RationProjectDimension _RationProjectDimension;

        public RationProject()
        {
            InitializeFormulaProject();
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, CustomerId);

        /// <summary>
        /// The template id is part of this key, which is why the ProjectTemplateId setter notifies
        /// SecurityKey.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, CustomerId, ProjectTemplateId);

        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Template")]
        public override int ProjectTemplateId
        {
            get => _ProjectTemplateId;
            set
            {
                if (_ProjectTemplateId == value)
                {
                    return;
                }

                _ProjectTemplateId = value;
                // Notifications go to every property derived from the template id, including the
                // TemplateId alias, so views bound to any of these names refresh together.
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(RationProjectTemplate));
                NotifyOfPropertyChange(nameof(FormulaProjectTemplate));
                NotifyOfPropertyChange(nameof(TemplateId));
                NotifyOfPropertyChange(nameof(ProjectTemplateId));
            }
        }

        [JsonIgnore]
        [OverviewField(13d, "DescriptionOrNoDescription")]
        [FieldToken("Field_Template")]
        public ListRationProjectTemplate RationProjectTemplate => GetListObject<ListRationProjectTemplate>(ProjectTemplateId, true);

        [JsonIgnore]
        public override IListFormulaProjectTemplate FormulaProjectTemplate => RationProjectTemplate;


        /// <summary>
        /// Pairs the template id with the RationProjectTemplate domain type, so the template can be
        /// referenced by type and id together.
        /// </summary>
        public override NorrorelTypedId GetTemplateTypedId()
            => NorrorelTypedId.Create(BestmixDomainType.RationProjectTemplate, ProjectTemplateId);

        [JsonIgnore]
        public override NorrorelDomainType ForFormulaType => BestmixDomainType.Ration;

        [JsonIgnore]
        public List<Ration> ReportRations => ReportData.ReportRations;

        /// <summary>
        /// This is null when no GetScriptFormulas delegate is set, and it is also null when the
        /// delegate returns something other than ScriptRationProjectRations, because of the as
        /// cast.
        /// </summary>
        [JsonIgnore]
        public ScriptRationProjectRations ScriptRations => GetScriptFormulas?.Invoke() as ScriptRationProjectRations;

        [JsonIgnore]
        [ProtectedField]
        public override int TemplateId
        {
            // TemplateId has no field of its own. Reads and writes go through ProjectTemplateId,
            // so the two names cannot hold different values.
            get => ProjectTemplateId;
            set
            {
                if (TemplateId == value)
                {
                    return;
                }

                ProjectTemplateId = value;
                NotifyOfPropertyChange(nameof(TemplateId));
            }
        }

        [DatabaseField]
        [FieldToken("Field_ConcentrateIngredientPricelist")]
        public int? ConcentrateIngredientPricelistId
        {
            get => _ConcentrateIngredientPricelistId;
            set
            {
                // Nullable.Equals treats null and null as equal and null and a value as different,
                // so moving from null to 5 raises notifications.
                if (Nullable.Equals(_ConcentrateIngredientPricelistId, value))
                {
                    return;
                }

                _ConcentrateIngredientPricelistId = value;
                NotifyOfPropertyChange(nameof(ConcentrateIngredientPricelist));
                NotifyOfPropertyChange(nameof(ConcentrateIngredientPricelistId));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_ConcentrateIngredientPricelist")]
        public ListIngredientPricelist ConcentrateIngredientPricelist => GetListObject<ListIngredientPricelist>(ConcentrateIngredientPricelistId, true);

        [DatabaseField]
        public override bool HasConcentrates
        {
            get => _HasConcentrates;
            set
            {
                if (_HasConcentrates == value)
                {
                    return;
                }

                _HasConcentrates = value;
                NotifyOfPropertyChange(nameof(HasConcentrates));
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [EnumNameField(nameof(CompositionType))]
        [FieldToken("Navigation_Composition")]
        public string CompositionTypeName
        {
            get => _CompositionTypeName;
            set
            {
                // The comparison ignores case, so a new name that differs only in letter case is
                // ignored and the old spelling is kept.
                if (string.Equals(_CompositionTypeName, value, StringComparison.OrdinalIgnoreCase))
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
            // The display type is parsed from the stored name on each read, so the name is the
            // only persisted state.
            get => BestmixCompositionDisplayType.GetByName(CompositionTypeName);
            set
            {
                if (Equals(CompositionType, value))
                {
                    return;
                }

                // A null value stores a null name. The assignment goes through the
                // CompositionTypeName setter, which already raises the notifications for both
                // properties.
                CompositionTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(CompositionType));
            }
        }

        public RationProjectDimension RationProjectDimension
        {
            get => _RationProjectDimension;
            set
            {
                if (Equals(_RationProjectDimension, value))
                {
                    return;
                }

                _RationProjectDimension = value;
                NotifyOfPropertyChange(nameof(FormulaProjectDimension));
                NotifyOfPropertyChange(nameof(RationProjectDimension));
            }
        }

        [JsonIgnore]
        public override FormulaProjectDimension FormulaProjectDimension => RationProjectDimension;

        /// <summary>
        /// The explicit cast throws InvalidCastException for any other FormulaProjectDimension
        /// subtype. A null argument passes the cast and clears the dimension.
        /// </summary>
        public override void SetDimension(FormulaProjectDimension formulaProjectDimension)
            => RationProjectDimension = (RationProjectDimension) formulaProjectDimension;
    }
}
