/*
 * A single settable int TemplateId, which can never be null.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasTemplate
    {
        int TemplateId { get; set; }
    }
}
