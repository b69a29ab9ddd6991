/*
 * Optional article chosen by a nullable id, with a nullable read-only article.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasArticle
{
    int? ArticleId { get; set; }
    ListObjects.ListArticle? Article { get; }
}
