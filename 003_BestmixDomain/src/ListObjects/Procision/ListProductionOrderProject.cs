/*
 * Lists a production order project by code, description and folder, resolving its template from a
 * stored ID and its sub type from a stored name.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using System;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects.Procision
{
    public sealed class ListProductionOrderProject : ListObjectWithCodeDescFolder<ProductionOrderProject>, IHasDomainSubType<BestmixProductionOrderSubType>, IPermissionNoneAllowed, ICanBeBlockedBySecurity
    {
        private string _domainSubTypeName;
        private int _templateId;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Security rests on folder and template, so the TemplateId setter raises SecurityKey along
        /// with the template object.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, TemplateId);

        /// <summary>
        /// The ordinal comparison means a case-only change counts as new and re-raises
        /// DomainSubType.
        /// </summary>
        public string DomainSubTypeName { get => _domainSubTypeName; set { if (string.Equals(_domainSubTypeName, value, System.StringComparison.Ordinal)) { return; } _domainSubTypeName = value; NotifyOfPropertyChange(nameof(DomainSubType)); NotifyOfPropertyChange(); } }
        /// <summary>
        /// Resolved on each read through the framework's GetByName, unlike the production rule
        /// list, which resolves through its own sub type class.
        /// </summary>
        [JsonIgnore] public Norrorel.Framework.NorrorelEnums.NorrorelDomainSubType DomainSubType => Norrorel.Framework.NorrorelEnums.NorrorelDomainSubType.GetByName(DomainSubTypeName);

        public int TemplateId { get => _templateId; set { if (_templateId == value) { return; } _templateId = value; NotifyOfPropertyChange(nameof(SecurityKey)); NotifyOfPropertyChange(nameof(ProductionOrderProjectTemplate)); NotifyOfPropertyChange(); } }
        [JsonIgnore][FieldToken(nameof(BestmixToken.Field_Template))] public ListProductionOrderProjectTemplate ProductionOrderProjectTemplate => GetListObject<ListProductionOrderProjectTemplate>(TemplateId);

        /// <summary>
        /// Unlike the production order, the display text pairs the code with the description rather
        /// than the product.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => Code + " - " + DescriptionOrNoDescription;
    }
}
