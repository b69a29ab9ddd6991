/*
 * Overview list for product master templates whose create action never passes a null subtype to
 * the base. When the caller supplies none, the product subtype is used before the base creation
 * runs.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Jaldatia.Shared.Environment;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management
{
  [UseViewFromAttribute(typeof(OverviewViewModel<ListProductMasterTemplate>))]
  public class ProductMasterTemplateOverviewViewModel : BestmixOverviewViewModel<ListProductMasterTemplate>
  {
    public override Task<IDomainObject> CreateNew(NorrorelDomainSubType subtype)
    {
      return base.CreateNew(EnsureDomainSubType(subtype));
    }
    private static NorrorelDomainSubType EnsureDomainSubType(NorrorelDomainSubType subtype)
    {
      // A supplied subtype passes through unchanged whatever its value; only null is replaced by
      // Product.
      return subtype ?? BestmixProductMasterSubType.Product;
    }
  }
}
