/*
 * Lists the recipe composition states and builds filtered lists of them. GetAllInc drops Product,
 * and GetAllMain drops Product and Fixed. The two WithPermissions variants start from one of these
 * and also remove each state whose permission flag is false, using a private helper to build the
 * list to remove. All filtering uses LINQ Except, so results keep the order of the base GetAll and
 * contain no duplicates.
 */
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixFormulaCompositionState : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Field name Free and its text Optimizable recipe differ; the hasPermissionsForOptimizable
        /// flag is what controls this member in the filtered lists.
        /// </summary>
        [DefaultTranslation("Optimizable recipe")]
        public static BestmixFormulaCompositionState Free;

        [DefaultTranslation("Fixed recipe","Fixed recipe")]
        public static BestmixFormulaCompositionState Fixed;

        [DefaultTranslation("Manual recipe", "Manual recipe")]
        public static BestmixFormulaCompositionState Manual;

        [DefaultTranslation("Product","Product")]
        public static BestmixFormulaCompositionState Product;
        #region Public Properties
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        #region Public methods
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixFormulaCompositionState GetByName(string name)
        {
            return GetByName<BestmixFormulaCompositionState>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static System.Collections.Generic.List<BestmixFormulaCompositionState> GetAllInc()
        {
            // Except uses the type's default equality, so Product is removed only if the base list
            // holds that instance or one equal to it.
            return GetAll<BestmixFormulaCompositionState>().Except(new System.Collections.Generic.List<BestmixFormulaCompositionState> { Product }).ToList();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static System.Collections.Generic.List<BestmixFormulaCompositionState> GetAllMain()
        {
            return GetAll<BestmixFormulaCompositionState>().Except(new System.Collections.Generic.List<BestmixFormulaCompositionState> { Product, Fixed }).ToList();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static System.Collections.Generic.List<BestmixFormulaCompositionState> GetAllMainWithPermissions(bool hasPermissionsForOptimizable, bool hasPermissionsForManual, bool hasPermissionsForFixed)
        {
            // Example: flags (true, false, true) give a remove list holding only Manual;
            // GetAllMain already lacks Fixed, so Free is what remains of the declared members. The
            // Fixed flag has no effect on this path.
            return GetAllMain().Except(GetExceptList(hasPermissionsForOptimizable, hasPermissionsForManual, hasPermissionsForFixed)).ToList();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static System.Collections.Generic.List<BestmixFormulaCompositionState> GetAllIncWithPermissions(bool hasPermissionsForOptimizable, bool hasPermissionsForManual, bool hasPermissionsForFixed)
        {
            // Here the Fixed flag does matter, because GetAllInc keeps Fixed. With all three flags
            // false, Free, Manual and Fixed are removed and Product is already gone, so no
            // declared member is left.
            return GetAllInc().Except(GetExceptList(hasPermissionsForOptimizable, hasPermissionsForManual, hasPermissionsForFixed)).ToList();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        private static System.Collections.Generic.IEnumerable<BestmixFormulaCompositionState> GetExceptList(bool hasPermissionsForOptimizable, bool hasPermissionsForManual, bool hasPermissionsForFixed)
        {
            // The order of additions does not matter because the list only serves as an Except
            // argument; with all flags true it stays empty and the input passes through unchanged.
            var exceptionList = new System.Collections.Generic.List<BestmixFormulaCompositionState>();

            if (!hasPermissionsForManual)
            {
                exceptionList.Add(Manual);
            }

            if (!hasPermissionsForOptimizable)
            {
                exceptionList.Add(Free);
            }

            if (!hasPermissionsForFixed)
            {
                exceptionList.Add(Fixed);
            }

            return exceptionList;
        }
        #endregion
    }
}
