/*
 * Describes one material to be replaced in a product substitution: a typed id names the material,
 * an observable collection holds its replacements, and a replace type is stored by name. Material,
 * site, customer, version and status are resolved from the typed id on each read.
 * TryGetRecipeReplacement yields a recipe replacement only when there is exactly one replacement.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.Linq;
using static Bestmix.Domain.Dtos.BatchProcessing.BatchProcessingChangeCompositionMaterialRow;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingProductSubstitutionMaterialToReplace : OverwritableObjectWithListObjects
    {
        private NorrorelTypedId _materialTypedId;
        /// <summary>
        /// Stored as a name that starts as Relative, and ReplaceType parses it on every read
        /// through GetByName.
        /// </summary>
        private string _replaceTypeName = BestmixMaterialsToReplaceType.Relative.Name;
        private NorrorelObservableCollection<BatchProcessingProductSubstitutionReplaceWith> _replacements = new NorrorelObservableCollection<BatchProcessingProductSubstitutionReplaceWith>();


        public BatchProcessingProductSubstitutionMaterialToReplace()
        { }

        public BatchProcessingProductSubstitutionMaterialToReplace(NorrorelTypedId materialTypedId)
        {
            MaterialTypedId = materialTypedId;
        }

        public NorrorelTypedId MaterialTypedId
        {
            get { return _materialTypedId; }
            set
            {
                // MaterialTypedId is compared with ==, which is reference equality unless
                // NorrorelTypedId overloads the operator.
                if (_materialTypedId == value)
                    return;

                _materialTypedId = value;
                // Material and the four properties read through it depend on the id, so all of
                // them are raised along with it.
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(Version));
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
            }
        }

        public string ReplaceTypeName
        {
            get { return _replaceTypeName; }
            set
            {
                if (string.Equals(_replaceTypeName, value, System.StringComparison.OrdinalIgnoreCase))
                    return;

                _replaceTypeName = value;
                NotifyOfPropertyChange(nameof(ReplaceType));
                NotifyOfPropertyChange(nameof(ReplaceTypeName));
            }
        }

        public NorrorelObservableCollection<BatchProcessingProductSubstitutionReplaceWith> Replacements
        {
            get { return _replacements; }
            set
            {
                if (Equals(_replacements, value))
                    return;

                _replacements = value;
                NotifyOfPropertyChange(nameof(Replacements));
            }
        }

        /// <summary>
        /// Resolved on every access from the id's domain type and id; the explicit cast throws if
        /// the object found does not implement IListObjectWithCodeDesc.
        /// </summary>
        [JsonIgnore]
        public IListObjectWithCodeDesc Material => (IListObjectWithCodeDesc)GetListObject(MaterialTypedId.DomainType, MaterialTypedId.Id);

        /// <summary>
        /// The as cast gives null for materials without a site, and ?. carries that null through;
        /// Customer, Version and Status work the same way.
        /// </summary>
        [JsonIgnore]
        public ListSite Site => (Material as IHasSite)?.Site;

        [JsonIgnore]
        public ListCustomer Customer => (Material as IHasCustomer)?.Customer;

        [JsonIgnore]
        public int? Version => (Material as IHasVersion)?.Version;

        [JsonIgnore]
        public ListStatus Status => (Material as IHasStatus)?.Status;

        [JsonIgnore]
        public BestmixMaterialsToReplaceType ReplaceType
        {
            get { return BestmixMaterialsToReplaceType.GetByName(ReplaceTypeName); }
            set
            {
                if (Equals(ReplaceType, value))
                    return;

                // Storing value.Name needs a non-null value; the ReplaceTypeName setter already
                // raises ReplaceType as well.
                ReplaceTypeName = value.Name;
                NotifyOfPropertyChange(nameof(ReplaceType));
            }
        }


        /// <summary>
        /// Succeeds only with exactly one replacement, pairing this material with that
        /// replacement's material and leaving value and constraint null. Zero or, say, three
        /// replacements give false with a null tuple.
        /// </summary>
        public bool TryGetRecipeReplacement(out (NorrorelTypedId materialToReplace, NorrorelTypedId replacingMaterial, ChangeCompositionValue value, ChangeCompositionMaterialConstraint constraint)? recipeReplacement)
        {
            if (Replacements.Count == 1)
            {
                // Count is 1 here, so Single returns that one element without throwing.
                var replacement = Replacements.Single();
                recipeReplacement = (MaterialTypedId, replacement.MaterialTypedId, null, null);
                return true;
            }

            recipeReplacement = null;
            return false;
        }
    }
}
