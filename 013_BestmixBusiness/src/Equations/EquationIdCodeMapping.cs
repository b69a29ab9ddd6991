using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Session;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Jaldatia.EquationKeywordParser.Enums;
using Jaldatia.EquationKeywordParser.Helpers;
using Jaldatia.EquationKeywordParser.Interfaces;

namespace Bestmix.Business.Equations;

/// <summary>
/// Builds one lookup table per domain type name for the keyword parser, optionally limited to a
/// chosen subset of domain types.
/// </summary>
public class EquationIdCodeMapping : IIdCodeMapping
{
    private readonly Norrorel.Framework.SharedFunctions.ISharedBusinessServices _businessServices;
    private readonly List<string> _selectedDomainTypesOnly;

    public EquationIdCodeMapping(Norrorel.Framework.SharedFunctions.ISharedBusinessServices businessServices, List<string> selectedOnlyDomainTypeNames = null)
    {
        _businessServices = businessServices;
        _selectedDomainTypesOnly = selectedOnlyDomainTypeNames;
    }

    public async Task<Dictionary<string, Dictionary<string, string>>> CreateIdCodeMapping(IdCodeMappingModel mappingModel)
    {
        var idCodeMapping = new Dictionary<string, Dictionary<string, string>>();
        
        // A null or empty selection list means no restriction, so every domain type in the model
        // is mapped.
        if (_selectedDomainTypesOnly is not null && _selectedDomainTypesOnly.Any())
        {
            // Get domain types from which we will generate ID to code
            await CreateIdCodeMappingForSelectedDomainsOnly(mappingModel, idCodeMapping);
        }
        else
        {
            // Get domain types from which we will generate ID to code
            await CreateIdCodeMappingForDomains(mappingModel, idCodeMapping);
        }
        
        return idCodeMapping;
    }

    private async Task CreateIdCodeMappingForSelectedDomainsOnly(IdCodeMappingModel mappingModel,
        Dictionary<string, Dictionary<string, string>> idCodeMapping)
    {
        // Filter to list of domain types that we want to generate mapping for
        var selectedDomainTypeNames = mappingModel.DomainTypeNames.Where(x => _selectedDomainTypesOnly.Contains(x)).ToList();
        // Copies every model setting except the domain type list, so the restricted run maps
        // exactly like a full run for the chosen types.
        var selectedOnlyMappingModel = new IdCodeMappingModel(
            selectedDomainTypeNames,
            mappingModel.ForDomainTypeName,
            mappingModel.FoldersDomainTypeNameOverride,
            mappingModel.CodeMappingDirection,
            mappingModel.UseEquationCode
        );
                
        // Get a code mapping for the relevant domains
        await CreateIdCodeMappingForDomains(selectedOnlyMappingModel, idCodeMapping);

        // For the irrelevant types, insert empty dictionaries instead
        var irrelevantDomainTypes = mappingModel.DomainTypeNames.Except(selectedDomainTypeNames);
        // Types outside the selection still get an empty table, so every requested type has an
        // entry and lookups for it find nothing rather than a missing key.
        foreach (var domainTypeName in irrelevantDomainTypes)
        {
            idCodeMapping[domainTypeName] = new Dictionary<string, string>();
        }
    }

    private async Task CreateIdCodeMappingForDomains(IdCodeMappingModel mappingModel,
        Dictionary<string, Dictionary<string, string>> idCodeMapping)
    {
        foreach (var domainTypeName in mappingModel.DomainTypeNames)
        {
            // Get Relevant objects to create ID to Code map
            // That is, the data from which IDtoCode or IDtoEqCode will be derived
            var listObjects = await GetListObjects(domainTypeName);

            // For equations, only return Equations for the applicable domain type in which the equation is to be used
            if (domainTypeName == BestmixDomainType.Equation.Name)
            {
                // An equation's sub type is converted to the domain type it runs for; only
                // equations for the target domain type can be referenced.
                listObjects = listObjects.Cast<ListEquation>()
                    .Where(x => ((BestmixEquationType)x.DomainSubType).ConvertToDomainType().Name == mappingModel.ForDomainTypeName);
            }

            // For folders, only return folders associated with domain type in which the equation is to be used
            if (domainTypeName == BestmixDomainType.Folder.Name)
            {
                // The override lets folders of another domain type be mapped; when it is null the
                // target domain type is used.
                listObjects = listObjects.Cast<ListFolder>()
                    .Where(x => x.DomainTypeName == (mappingModel.FoldersDomainTypeNameOverride ?? mappingModel.ForDomainTypeName));
            }
            
            CreateIdCodeMapForEntity(mappingModel.CodeMappingDirection, mappingModel.UseEquationCode,
                idCodeMapping, domainTypeName, listObjects);
        }
    }
    
    /// <summary>
    /// Gets a List of the IListObject type, for the given domainTypeName.
    /// </summary>
    /// <param name="domainTypeName">The DomainTypeName.</param>
    /// <returns>IListObject[]</returns>
    private async Task<IEnumerable<IListObject>> GetListObjects(string domainTypeName)
    {
        if (NorrorelSession.RunningServerSide)
        {
            // On the server the cache is filled first so the read below has data; elsewhere the
            // cache is read as it stands.
            await _businessServices.ListObjectCache.CacheListObjects(NorrorelDomainType.GetByName(domainTypeName).ListObjectType);
        }

        return _businessServices.ListObjectCache.Get(NorrorelDomainType.GetByName(domainTypeName).ListObjectType);
    }
    
    /// <summary>
    /// Sets the ID -> Code or ID -> EqCode dictionary, for the given DomainTypeName.
    /// </summary>
    /// <param name="direction">The CodeMappingDirection.</param>
    /// <param name="useEquationCode">Whether we will be using Equation Code and not Code.</param>
    /// <param name="idCodeMapping">Existing ID -> Code Dictionary</param>
    /// <param name="domainTypeName">The DomainTypeName.</param>
    /// <param name="listObjects">The ListObjectType.</param>
    private static void CreateIdCodeMapForEntity(CodeMappingDirection direction, bool useEquationCode,
        Dictionary<string, Dictionary<string, string>> idCodeMapping,
        string domainTypeName,
        IEnumerable<IListObject> listObjects)
    {
        // Components and LPs expose only an equation code, while recipes, rations and prices
        // expose both a code and an equation code.
        Dictionary<string, string> map = new Dictionary<string, string>();
        
        // Components and LPs only have EquationCode
        // Recipes, Rations and Prices have both Code and Equation Code
        
        switch (direction)
        {
            // Direction By ID: We will be translating all Codes found in the keyword in the server-side equation to IDs
            // We prefer an Equation Code over a regular Code, because the equation Code is unique, whereas the regular
            // Code may not be
            //
            // !!b->code|c|p|r|h|co|l|f{Name1}$ > _Crystal_p_
            case CodeMappingDirection.FromIdToCode:
                // Objects in this list will always be all the same type so checking the first object here is fine
                if (listObjects.FirstOrDefault() is IHasEquationCode && useEquationCode)
                {
                    // Use Equation Code
                    map = listObjects.ToDictionary(x => ((IHasId)x).Id.ToString(), x => ((IHasEquationCode)x).EquationCode);
                }
                else
                {
                    // Use Code
                    map = listObjects.ToDictionary(x => ((IHasId)x).Id.ToString(), x => ((IHasCode)x).Code);
                }
                // Keys are IDs here, so duplicate codes cannot clash, but an object lacking the
                // checked interface makes the cast throw.
                break;

            // Direction By Code: We will be translating all IDs found in the keyword in the Client Governed equation to Codes
            // It is possible that there will be duplicate Codes for IDs, in this case we want to preserve the original
            // string as far as possible and prefer an Equation Code to an invalid symbol conversion from the original code
            //
            // Direction By Code: name -> p41e_18_69nkf
            // Error: name -> p41f|c4969806$_18_69nkf
            default:
            {
                // Codes are matched regardless of case, so "ABC" and "abc" resolve to the same ID.
                map = new CaseInsensitiveDictionary<string>();
                
                // Objects in this list will always be all the same type so checking the first object here is fine
                if (listObjects.FirstOrDefault() is IHasEquationCode && useEquationCode)
                {
                    // ToDictionary throws on a repeated code before AddRange runs, so each code
                    // must occur once within the type, compared case-sensitively at this step.
                    map.AddRange(listObjects.ToDictionary(x => ((IHasEquationCode)x).EquationCode, x => ((IHasId)x).Id.ToString()));
                }
                else
                {
                    // Types without an equation code, or runs with useEquationCode off, are keyed
                    // by plain code, which may repeat and then makes ToDictionary throw.
                    map.AddRange(listObjects.ToDictionary(x => ((IHasCode)x).Code, x => ((IHasId)x).Id.ToString()));
                }
                break;
            }
        }
            
        // Assigning by indexer replaces any table already stored for this type instead of throwing
        // on a duplicate key.
        idCodeMapping[domainTypeName] = map;
    }
}
