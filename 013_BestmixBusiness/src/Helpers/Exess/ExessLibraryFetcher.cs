/*
 * Pulls statement list items from the ExESS service for each mapped language and for each library
 * type that has an ExESS field identifier. It merges them into Library entities that carry one
 * multi-language description per item. The constructor fixes the client, the folder id and the
 * data language used on every new Library. Descriptions pass through CustomizeDescription, which
 * strips markup pieces before they are stored.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;
using Bestmix.Business.ExessApiClient.Adapter.Helpers;
using Bestmix.Business.ExessApiClient.ServiceClient;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Calnobex.Exess.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Bestmix.Business.Helpers.Exess{
    public class ExessLibraryFetcher
    {
        private IExessServiceClient _exessClient;
        private int _exessConnectorFolderId;
        private int _dataLanguageId;

        public ExessLibraryFetcher(IExessServiceClient exessServiceClient, int exessConnectorFolderId, int dataLanguageId)
        {
            _exessClient = exessServiceClient;
            _exessConnectorFolderId = exessConnectorFolderId;
            _dataLanguageId = dataLanguageId;
        }

        public ICollection<Language> GetExessLanguage()
        {
            var languageParams = new GetLanguagesParams();
            return _exessClient.GetLanguages(languageParams);
        }

        /// <summary>
        /// Makes one GetStatementsList call per language mapping and qualifying text type, so two
        /// languages and three types mean six calls. Items are matched on Identifier and text type.
        /// The same item seen in a second language adds a translation instead of a second Library,
        /// and the first language seen supplies CodeText.
        /// </summary>
        public ICollection<Library> FetchLibraries(IEnumerable<CrossReferenceTableMappingValue> languagesCollection)
        {
            Collection<Library> libraries = new Collection<Library>();
            Dictionary<BestmixLibraryType, string> exessIdentifiersByTextType = ExessIdentifierHelper.GetJaldatiaIdentifier();


            foreach (var languageMapping in languagesCollection)
            {
                // Only types present in the identifier dictionary are queried, and the dictionary
                // also supplies the field identifier for each one.
                foreach (var textType in BestmixLibraryType.GetAll().Where(x => exessIdentifiersByTextType.ContainsKey(x)))
                {
                    var searchListItemsParams = new SearchListItemsParams
                    {
                        EntityTypeIdentifier = "_PRODUCT",
                        FieldIdentifier = exessIdentifiersByTextType[textType],
                        LanguageIdentifier = languageMapping.RelationCode,
                        IncludeHiddenListItems = true
                    };

                    var searchListItemsResult = _exessClient.GetStatementsList(searchListItemsParams);

                    // A null result skips this type and language without error.
                    if (searchListItemsResult is not null)
                    {
                        foreach (var item in searchListItemsResult)
                        {
                            var tmpLibrary = libraries.FirstOrDefault(x => x.Identifier == item.Identifier && x.DomainSubType == textType);
                            string filteredDescription = CustomizeDescription(item.Description);
                            if (tmpLibrary is not null)
                            {
                                //If language and textType exists, simply add translation.
                                tmpLibrary.Description.SetText(languageMapping.EntityId, filteredDescription, false);
                            }
                            else
                            {
                                //If textType not exists, add new entity
                                libraries.Add(new Library()
                                {
                                    Identifier = item.Identifier,
                                    CodeText = item.Code,
                                    LanguageId = this._dataLanguageId,
                                    Description = new MultiLanguageText(new[] { new LocaleValue(languageMapping.EntityId, filteredDescription) }),
                                    DomainSubTypeName = textType.Name,
                                    CreatedOn = DateTime.Now,
                                    FolderId = this._exessConnectorFolderId
                                });
                            }
                        }
                    }


                }
            }


            return libraries;
        }


        /// <summary>
        /// Splits on the brace, default= and pipe markers, and text without any marker comes back
        /// unchanged. Otherwise it drops pieces containing message, filter or add space, empty
        /// pieces, and pieces that parse as an integer, then joins the rest with no separator. For
        /// example, "Contains {filter|1} solvent" splits into "Contains ", "filter", "1", "
        /// solvent" and becomes "Contains  solvent". A null description throws on Split.
        /// </summary>
        private string CustomizeDescription(string description)
        {

            List<string> result = new List<string>();
            List<string> separatedTexts = new List<string>(description.Split(new string[] { "{", "default=", "}", "|" }, StringSplitOptions.None));

            if (separatedTexts.Count == 1)
            {
                return description;
            }

            var filteredTexts = separatedTexts.Where(x=> !x.Contains("message") && !x.Contains("filter") && !x.Contains("add space") && !string.IsNullOrEmpty(x));

            foreach (var item in filteredTexts)
            {
                // int.TryParse also accepts surrounding whitespace, so a piece such as " 2 " is
                // dropped too.
                if (!int.TryParse(item, out int value))
                {
                    result.Add(item);
                }
            }


            return String.Join("", result);
        }


    }
}
