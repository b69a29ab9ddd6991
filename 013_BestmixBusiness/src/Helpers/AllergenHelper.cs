/*
 * Keeps an item's allergen collection complete and sorted against a reference list of allergens.
 * It also converts each allergen value between a single status name and a pair of present and
 * cross-contamination names. The constructor stores the reference list, and only
 * FillMissingAllergens reads it. FillMissingAllergensInOrder adds placeholders first and then
 * sorts by allergen code. The two static transforms mirror each other: one reads the status and
 * writes the present/CC pair, clearing the status fields, and the other writes the status and
 * clears the pair.
 */
using Norrorel.Framework.Cloning;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.Helpers
{
    public class AllergenHelper
    {
        private readonly IEnumerable<ListAllergen> _allAllergens;

        public AllergenHelper(IEnumerable<ListAllergen> allAllergens)
        {
            _allAllergens = allAllergens;
        }

        public void OrderByCode(AllergensCollection? allergens)
        {
            if (allergens is null)
            {
                return;
            }

            // The sorted copy is materialized with ToList before Clear; a deferred query over the
            // same collection would yield nothing once it has been cleared.
            var sortedGeneralExcludedAminoAcids = allergens
                .OrderBy(x => x.Allergen.Code)
                .ToList();

            allergens.Clear();
            allergens.AddRange(sortedGeneralExcludedAminoAcids);
        }

        public void FillMissingAllergens(AllergensCollection? allergens, bool initializeStatuses)
        {
            if (allergens is null)
            {
                return;
            }

            // The set is seeded with the ids already held, and Add returns false for any id seen
            // before. Example: holding ids {1, 3} with reference ids 1, 2, 3 adds only 2. A
            // duplicate id in the reference list is also added once.
            var existingAllergenIds = new HashSet<int>(
                allergens.Select(x => x.AllergenId));

            foreach (var allergen in _allAllergens)
            {
                if (existingAllergenIds.Add(allergen.Id))
                {
                    var newAllergen = new AllergenValue
                    {
                        AllergenId = allergen.Id
                    };

                    // When false, this code leaves Present and CrossContamination unset on the new
                    // entry.
                    if (initializeStatuses)
                    {
                        newAllergen.Present = AllergenPresent.Unknown;
                        newAllergen.CrossContamination = AllergenCrossContamination.Unknown;
                    }

                    allergens.Add(newAllergen);
                }
            }
        }

        public void FillMissingAllergensInOrder(AllergensCollection allergenValues, bool initializeStatuses = false)
        {
            FillMissingAllergens(allergenValues, initializeStatuses);
            // Filling comes first so the new placeholder entries are sorted along with the
            // existing ones.
            OrderByCode(allergenValues);
        }

        public static void TransformStatusToPresentAndCC(AllergenValue allergen)
        {
            // A declaration status wins over a calculated one, which wins over the stored status.
            // Example: declaration null and calculated "Present" gives "Present" even if
            // StatusName is "Absent".
            string? allergenStatusName = GetAllergenStatusName(allergen);

            // If the name matches none of the four statuses, including null, PresentName and
            // CrossContaminationName keep their earlier values, but the clearing below still runs.
            if (allergenStatusName == BestmixAllergenStatus.Present.Name)
            {
                allergen.PresentName = AllergenPresent.Yes.Name;
                allergen.CrossContaminationName = AllergenCrossContamination.No.Name;
            }
            else if (allergenStatusName == BestmixAllergenStatus.CrossContamination.Name)
            {
                allergen.PresentName = AllergenPresent.Unknown.Name;
                allergen.CrossContaminationName = AllergenCrossContamination.Yes.Name;
            }
            else if (allergenStatusName == BestmixAllergenStatus.Unknown.Name)
            {
                allergen.PresentName = AllergenPresent.Unknown.Name;
                allergen.CrossContaminationName = AllergenCrossContamination.Unknown.Name;
            }
            else if (allergenStatusName == BestmixAllergenStatus.Absent.Name)
            {
                allergen.PresentName = AllergenPresent.No.Name;
                allergen.CrossContaminationName = AllergenCrossContamination.No.Name;
            }

            // clear fields irrelevant for the status
            if (allergen.PresentName != AllergenPresent.Yes.Name)
            {
                // Example: the CrossContamination status sets Present to Unknown, so Value is
                // dropped and MaxCcValue is kept.
                allergen.Value = null;
            }

            if (allergen.CrossContaminationName != AllergenCrossContamination.Yes.Name)
            {
                allergen.MaxCcValue = null;
            }

            // All three status sources are cleared, so afterwards the allergen is described only
            // by the present/CC pair.
            allergen.StatusName = null;
            allergen.CalculatedStatusNameFromEquation = null;
            allergen.DeclarationStatusName = null;
        }

        private static string? GetAllergenStatusName(AllergenValue allergen)
            => allergen.DeclarationStatusName ?? allergen.CalculatedStatusNameFromEquation ?? allergen.StatusName;

        public static void TransformPresentAndCCToStatus(AllergenValue allergen)
        {
            // only fill in status if is empty
            if (!string.IsNullOrEmpty(allergen.StatusName))
            {
                return;
            }

            // Present Yes outranks CC Yes. Unknown applies only when neither field is Yes.
            // Example: Present No with CC Unknown gives Unknown. Any other combination, null names
            // included, gives Absent.
            if (allergen.PresentName == AllergenPresent.Yes.Name)
            {
                allergen.StatusName = BestmixAllergenStatus.Present.Name;
            }
            else if (allergen.CrossContaminationName == AllergenCrossContamination.Yes.Name)
            {
                allergen.StatusName = BestmixAllergenStatus.CrossContamination.Name;
            }
            else if (allergen.PresentName == AllergenPresent.Unknown.Name || allergen.CrossContaminationName == AllergenCrossContamination.Unknown.Name)
            {
                allergen.StatusName = BestmixAllergenStatus.Unknown.Name;
            }
            else
            {
                allergen.StatusName = BestmixAllergenStatus.Absent.Name;
            }

            // clear fields irrelevant for the status
            allergen.PresentName = null;
            allergen.CrossContaminationName = null;
        }
    }
}
