/*
 * Computes a JSON diff patch between an original and a dirty meta-model object, and applies such a
 * patch to an object.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.JsonDiffPatch;

public interface INorrorelJsonDiffPatcher
{
  NorrorelJsonDiffPatch GetChanges<T>(T original, T dirty) where T : IMetaModelObject;
  void ApplyPatch<T>(T objectToPatch, NorrorelJsonDiffPatch diffPatch) where T : IMetaModelObject;
}
