/*
 * Finds which name systems already use a given ingredient overlay code, so that a new or changed
 * code can be rejected with a translated error listing them. Init must be awaited before
 * GetConflictingNameSystemCodes. It loads all NameSystem objects from the domain object cache and
 * builds per-system code sets plus one combined set, all compared case-insensitively with the
 * invariant culture. GetParametrizedErrorToken then turns the conflicts into an error token.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Helpers
{
    public class NameSystemUnicityHelper
    {
        private readonly ISharedBusinessServices _businessServices;
        private bool _isInitialized;
        private Dictionary<int, NameSystem> _nameSystemsById;
        private Dictionary<int, HashSet<string>> _nameSystemOverlayCodesByNameSystemId;
        private HashSet<string> _allNameSystemCodes;

        public NameSystemUnicityHelper(ISharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
            _isInitialized = false;
        }

        /// <summary>
        /// Returns the helper itself so construction and loading can be chained in one await. Blank
        /// overlay codes are left out, and two name systems with the same Id would make
        /// ToDictionary throw.
        /// </summary>
        public async Task<NameSystemUnicityHelper> Init()
        {
            _isInitialized = true;
            var nameSystems = await _businessServices.DomainObjectCache.Cache<NameSystem>(true);
            _nameSystemsById = nameSystems.ToDictionary(x => x.Id);
            _nameSystemOverlayCodesByNameSystemId = nameSystems.ToDictionary(
                                                                             keySelector: x => x.Id,
                                                                             elementSelector: x => x.IngredientOverlays
                                                                                                    .Where(a => !string.IsNullOrWhiteSpace(a.NameSystemCode))
                                                                                                    .Select(c => c.NameSystemCode).ToHashSet(System.StringComparer.InvariantCultureIgnoreCase));
            _allNameSystemCodes = _nameSystemOverlayCodesByNameSystemId.SelectMany(x => x.Value).ToHashSet(System.StringComparer.InvariantCultureIgnoreCase);
            return this;
        }

        public IEnumerable<string> GetConflictingNameSystemCodes(string newCode, int existingIngredientId = 0)
        {
            if (!_isInitialized)
                throw new NorrorelException(null, "Helper has not been initialized");

            // The combined set lets a code used nowhere return an empty result without scanning
            // each name system.
            if (!_allNameSystemCodes.Contains(newCode))
                return [];

            // With no existing ingredient (id 0), every name system containing the code is a
            // conflict.
            if (existingIngredientId == 0)
            {
                return _nameSystemOverlayCodesByNameSystemId
                       .Where(x => x.Value.Contains(newCode))
                       .Select(x => _nameSystemsById[x.Key].Code).ToList();
            }

            var conflictingCodes = new List<string>();
            // For an existing ingredient, a name system is skipped only when that ingredient's own
            // overlay there already holds the same code, ignoring case. Example: code "AB" is
            // present in systems S1 and S2, and ingredient 7 has "ab" in S1 only, so just S2's
            // code is returned.
            foreach (var (nameSystemId, nameSystemCodes) in _nameSystemOverlayCodesByNameSystemId)
            {
                if (nameSystemCodes.Contains(newCode))
                {
                    var overlay = _nameSystemsById[nameSystemId].IngredientOverlays.FirstOrDefault(x => x.IngredientId == existingIngredientId);

                    // if ingredient already has this code assigned, it is not conflicting, otherwise it is conflicting
                    if (overlay == null || overlay.NameSystemCode.IsNullOrEmpty() || !overlay.NameSystemCode.IsEqualTo(newCode, System.StringComparison.InvariantCultureIgnoreCase))
                        conflictingCodes.Add(_nameSystemsById[nameSystemId].Code);
                }
            }

            return conflictingCodes;
        }

        /// <summary>
        /// Joins the conflicting name system codes with ", ". errorWithCode selects the token that
        /// also carries the new code as its first parameter; the other token takes only the list.
        /// </summary>
        public TokenWithParameters GetParametrizedErrorToken(string newCode, bool errorWithCode, IEnumerable<string> conflictingNameSystemCodes)
        {
            var conflictingNameSystemsString = string.Join(", ", conflictingNameSystemCodes);

            return errorWithCode
                       ? new TokenWithParameters(NorrorelTranslateToken.CodeAlreadyExistsInNameSystems).WithParameter(newCode).WithParameter(conflictingNameSystemsString)
                       : new TokenWithParameters(NorrorelTranslateToken.NotUniqueExistsInNameSystems).WithParameter(conflictingNameSystemsString);
        }
    }
}
