/*
 * Defines a contravariant predicate delegate that returns QueryDefinitionPredicateResult rather
 * than bool.
 */
namespace Bestmix.Business.Helpers.QueryDefinitions;

public delegate QueryDefinitionPredicateResult QueryDefinitionPredicate<in T>(T obj);
