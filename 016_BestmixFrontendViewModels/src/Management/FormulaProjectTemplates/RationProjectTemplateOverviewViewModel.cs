/*
 * Lists ration project templates using the generic overview view. Batch project is the only
 * subtype offered, and CreateNew substitutes it when no subtype is given.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management.FormulaProjectTemplates
{
	[UseViewFrom(typeof(OverviewViewModel<ListRationProjectTemplate>))]
	public class RationProjectTemplateOverviewViewModel : BestmixOverviewViewModel<ListRationProjectTemplate>
	{
        protected override List<NorrorelDomainSubType> PossibleDomainSubTypes => [BestmixFormulaProjectType.BatchProject];

        public override Task<IDomainObject> CreateNew(NorrorelDomainSubType? subtype)
		{
			return base.CreateNew(EnsureDomainSubType(subtype));
		}

		private static NorrorelDomainSubType EnsureDomainSubType(NorrorelDomainSubType? subtype)
		{
			// A null subtype becomes BatchProject, and any non-null subtype passes through
			// unchanged.
			return subtype ?? BestmixFormulaProjectType.BatchProject;
		}
	}
}
