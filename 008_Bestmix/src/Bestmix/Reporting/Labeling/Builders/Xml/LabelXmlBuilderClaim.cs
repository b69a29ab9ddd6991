/*
 * Turns one claim set's label data into an XML element. The element holds a claim-set child with
 * the set's code and language-tagged description, followed by a claims child with one entry per
 * claim in ascending Sequence order. BuildXmlNode builds the outer structure and numbers the
 * claims; BuildClaimNode uses the component's claim layout settings to decide which description
 * and value tags each claim gets. BuildLabelString serializes BuildXmlNode with no sequence.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using System.Linq;
using System.Xml.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;

namespace Bestmix.Reporting.Labeling.Builders.Xml
{
    public class LabelXmlBuilderClaim : LabelXmlBuilderBase, ILabelBuilder
    {
        private readonly LayoutComponentClaimData _layoutComponentClaimData;

        public LabelXmlBuilderClaim(LayoutComponentClaimData layoutComponentClaimData, LayoutComponent claimsComponent)
            : base(layoutComponentClaimData.PrintSettings, claimsComponent)
        {
            _layoutComponentClaimData = layoutComponentClaimData;
        }

        public string BuildLabelString(bool soloComponent = true) => BuildXmlNode().ToString();

        public override XElement BuildXmlNode(int? sequence = null)
        {
            // Sorting fixes the output order, and the order numbers assigned below follow this
            // sorted position rather than the stored Sequence values. For example, Sequence values
            // 5, 2 and 9 produce order 1 for sequence 2, order 2 for sequence 5 and order 3 for
            // sequence 9.
            var claims = _layoutComponentClaimData.Claims.OrderBy(x => x.Sequence).ToList();

            var node = new XElement(ClaimNodeName);

            var layoutSettingsClaim = Component.LayoutSettingsClaim;

            var claimSetNode = new XElement(BestmixDomainType.ClaimSet.Name);
            claimSetNode.AddNodeWithValue(Code, _layoutComponentClaimData.ClaimSetCode);
            claimSetNode.Add(this.BuildLanguageTags("Description", _layoutComponentClaimData.ClaimSetDescription));
            node.Add(claimSetNode);

            var claimsNode = new XElement(Claims);

            // Claims are listed only for the continuous format or when at least one column is
            // shown. Otherwise the claims element is still added to the node, but it stays empty
            // and gets no sequence.
            if (layoutSettingsClaim.Format == LayoutComponentFormat.Continuous.Name || layoutSettingsClaim.IsAnyColumnShown)
            {
                var order = 1;
                foreach (var claim in claims)
                {
                    claimsNode.Add(this.BuildClaimNode(claim, order));
                    order++;
                }

                // The sequence comes straight from the caller and is null when the call comes
                // through BuildLabelString.
                this.AddSequenceToNode(claimsNode, sequence);
            }

            node.Add(claimsNode);

            return node;
        }

        private XElement BuildClaimNode(LayoutComponentClaimData.Claim claim, int order)
        {
            var layoutSettingsClaim = Component.LayoutSettingsClaim;

            var claimNode = new XElement("Claim");
            claimNode.Add(new XElement(OrderNodeName) { Value = order.ToString() });
            claimNode.Add(new XElement(Code) { Value = claim.Code});

            // The continuous format always writes the description. Only one value kind can follow,
            // chosen by PrintClaimsName, because that setting is compared against two different
            // names.
            if (layoutSettingsClaim.Format == LayoutComponentFormat.Continuous.Name)
            {
                claimNode.Add(this.BuildLanguageTags("Description", claim.Descriptions));

                if (claim.PrintValue)
                {
                    if (layoutSettingsClaim.PrintClaimsName == LayoutComponentPrintClaims.DeclarationStatus.Name && claim.DeclarationValues != null)
                    {
                        claimNode.Add(this.BuildLanguageTags(DeclarationValue, claim.DeclarationValues));
                    }
                    if (layoutSettingsClaim.PrintClaimsName == LayoutComponentPrintClaims.CalculatedStatus.Name && claim.Values != null)
                    {
                        claimNode.Add(this.BuildLanguageTags(CalculatedValue, claim.Values));
                    }
                }
            }
            else
            {
                // In column layouts each part is written only if its column is shown, and values
                // also need PrintValue and non-null data. The calculated value is always appended
                // before the declaration value, whatever the column order settings say.
                if (layoutSettingsClaim.DescriptionColumnOrder.Show) claimNode.Add(this.BuildLanguageTags("Description", claim.Descriptions));
                if (layoutSettingsClaim.ValueColumnOrder.Show && claim.PrintValue && claim.Values != null) claimNode.Add(this.BuildLanguageTags(CalculatedValue, claim.Values));
                if (layoutSettingsClaim.DeclarationValueColumnOrder.Show && claim.PrintValue && claim.DeclarationValues != null) claimNode.Add(this.BuildLanguageTags(DeclarationValue, claim.DeclarationValues));
            }

            return claimNode;
        }
    }
}
