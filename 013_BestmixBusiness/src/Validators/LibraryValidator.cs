/*
 * Validates Library entities. Every library needs a folder id, pictogram libraries need a picture
 * with an image, and image-type field lists need a picture on each list value. Rules return null
 * when they pass and RequiredValue when they fail.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators
{
    public class LibraryValidator : Validator<Library>
    {
        public LibraryValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
        {
            AddDefaultRules(true);

            AddRule(x => x.FolderId, ValidateTextFolder);
            AddRule(x => x.PictureId, ValidatePictogramUrl);
            AddRule(x => x.ListValues, ValidateFieldListPictogramUrls);
        }

        /// <summary>
        /// Null and 0 both fail, since GetValueOrDefault maps null to 0.
        /// </summary>
        private TokenWithParameters ValidateRequiredId(int? id)
        {
            if (id.GetValueOrDefault() != 0)
            {
                return null;
            }

            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        /// <summary>
        /// The folder is required for every subtype, not only for text libraries.
        /// </summary>
        private TokenWithParameters ValidateTextFolder(Library entity)
        {
            return ValidateRequiredId(entity.FolderId);
        }

        /// <summary>
        /// Applies only to the Pictogram subtype; a null Picture and a Picture with a null Image
        /// both fail.
        /// </summary>
        private TokenWithParameters ValidatePictogramUrl(Library entity)
        {
            if (entity.DomainSubTypeName != BestmixLibraryType.Pictogram.Name)
            {
                return null;
            }

            if (entity.Picture?.Image == null)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Applies only to ImageTypeFieldList; it stops at the first list value without a picture,
        /// and an empty list passes.
        /// </summary>
        private TokenWithParameters ValidateFieldListPictogramUrls(Library entity)
        {
            if (entity.DomainSubTypeName != BestmixLibraryType.ImageTypeFieldList.Name)
            {
                return null;
            }

            foreach (var value in entity.ListValues)
            {
                if (value.Picture is null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }
    }
}
