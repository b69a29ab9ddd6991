/*
 * Lists statuses and decides which status subtypes can be created from the overview. The offered
 * subtypes are derived from application settings and feature permissions each time
 * PossibleDomainSubTypes is read, and CreateNew falls back to the recipe subtype when none is
 * given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management
{
    [UseViewFrom(typeof(OverviewViewModel<ListStatus>))]
    public class StatusOverviewViewModel : BestmixOverviewViewModel<ListStatus>
    {
        protected override List<NorrorelDomainSubType> PossibleDomainSubTypes => this.GetPossibleDomainSubTypes();

        public override Task<IDomainObject> CreateNew(NorrorelDomainSubType subtype)
        {
            // A null subtype is replaced by RecipeStatus before the base creates the entity.
            return base.CreateNew(EnsureDomainSubType(subtype));
        }

        private static NorrorelDomainSubType EnsureDomainSubType(NorrorelDomainSubType subtype)
        {
            return subtype ?? BestmixStatusType.RecipeStatus;
        }

        private List<NorrorelDomainSubType> GetPossibleDomainSubTypes()
        {
            // Starts from every status type and removes the ones that settings or missing features
            // rule out.
            List<BestmixStatusType> allTypes = NorrorelEnum.GetAll<BestmixStatusType>();
            ApplicationSettings settings = new ApplicationSettings(ApplicationServices.ClientContext);

            // With statuses off, the feature checks below are skipped and only the recipe flag
            // decides: it gives either no subtypes or RecipeStatus alone.
            if (!settings.UseStatuses)
            {
                if (!settings.UseRecipeStatuses)
                {
                    // Nothing can be configured.
                    return [];
                }

                // Only RecipeStatus settings can be configured.
                return [BestmixStatusType.RecipeStatus];
            }

            if (!settings.EnablePackaging)
            {
                allTypes.Remove(BestmixStatusType.PackagingMaterialStatus);
            }

            // With throwExceptionIfNoPermission false, a missing feature just removes the type
            // instead of failing the lookup.
            if (!this.Permissions.HasFeature(BestmixFeature.UseProducts, throwExceptionIfNoPermission: false))
            {
                allTypes.Remove(BestmixStatusType.ProductStatus);
            }

            if (!this.Permissions.HasFeature(BestmixFeature.Feed, throwExceptionIfNoPermission: false))
            {
                allTypes.Remove(BestmixStatusType.RationStatus);
            }

            if (!this.Permissions.HasFeature(BestmixFeature.MultiblendGold, throwExceptionIfNoPermission: false))
            {
                allTypes.Remove(BestmixStatusType.ContractStatus);
            }

            // Even with statuses on, recipe statuses need their own flag.
            if (!settings.UseRecipeStatuses)
            {
                allTypes.Remove(BestmixStatusType.RecipeStatus);
            }

            // The remaining types are cast to the base subtype for the overview.
            return allTypes.Cast<NorrorelDomainSubType>().ToList();
        }
    }
}
