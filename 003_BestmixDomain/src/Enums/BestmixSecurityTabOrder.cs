/*
 * Security tab order from 1 (TemplateId) to 6 (Status).
 */
namespace Bestmix.Domain.Enums;

public enum BestmixSecurityTabOrder
{
	TemplateId = 1,
	SiteId,
	CustomerId,
	AnimalTypeId,
	FolderId,
	Status
}
