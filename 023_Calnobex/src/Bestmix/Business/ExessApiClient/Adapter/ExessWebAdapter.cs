/*
 * Wraps an IExessServiceClient to push Bestmix product data into Exess and read results back.
 * Product master data and default compositions are written through CreateOrUpdateEntities, while
 * lookups, UFI details and CLP statements are read through SearchEntities. Most public methods
 * build one request, make one service call and then require exactly one matching id or result,
 * throwing on none or many. GetProductIdFromExess instead returns -1 for no match, and
 * GetProductClpStatementIdentifiers returns an empty list. The UFI methods are built to chain: the
 * id from CreateOrUpdateUfiEntity feeds GetOrganisationIdAndFormulationNumber, whose two numbers
 * feed CalculateAndGetUfi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Norrorel.Framework.Extensions;
using Bestmix.Business.ExessApiClient.Adapter.Dto;
using Bestmix.Business.ExessApiClient.Adapter.Helpers;
using Bestmix.Business.ExessApiClient.ServiceClient;
using Bestmix.Domain.NorrorelEnums;
using Calnobex.Exess.Services;
using ValueType = Calnobex.Exess.Services.ValueType;
using KeyValuePair = Calnobex.Exess.Services.KeyValuePair;

namespace Bestmix.Business.ExessApiClient.Adapter
{
    /// <summary>
    /// Holds nothing but the readonly client, so every call goes straight to the service with no
    /// caching or retry.
    /// </summary>
    public class ExessWebAdapter
    {
        private readonly IExessServiceClient _exessServiceClient;

        public ExessWebAdapter(IExessServiceClient exessServiceClient)
        {
            _exessServiceClient = exessServiceClient;
        }

        /// <summary>
        /// Looks up the Exess id by product code first, so an existing product with the same code
        /// is updated rather than duplicated, and the -1 returned when nothing matches makes the
        /// overload below create one. A null or empty code, or several matches, throws before
        /// anything is sent.
        /// </summary>
        public int SendProductToExess(ExessProduct product)
        {
            var exessProductId = GetProductIdFromExess(product.ProductCode);
            return SendProductToExess(exessProductId, product);
        }

         /// <param name="exessProductId">
        /// Id of exesss product to update.
        /// Use GetProductIdFromExess to ensure updating existing product. If exessProductId is -1 a new product will be created in exess.
        /// </param>
        /// <returns>The id of the product in exess</returns>
        public int SendProductToExess(int exessProductId, ExessProduct product)
        {
            // Each state selects two Exess list-item ids: Gas takes 4565 and 4730, Liquid 4566 and
            // 3932, Solid 4567 and 3932, so Liquid and Solid share one may-generate entry. These
            // ids must stay in step with the cases in ExessIdentifierHelper, which turns them into
            // identifier strings. Any other state throws before a request is built.
            int physicalInt;
            int mayGenerateInt;
            switch (product.PhysicalState)
            {
                case ExessPhysicalState.Gas:
                    physicalInt = 4565;
                    mayGenerateInt = 4730;
                    break;
                case ExessPhysicalState.Liquid:
                    physicalInt = 4566;
                    mayGenerateInt = 3932;
                    break;
                case ExessPhysicalState.Solid:
                    physicalInt = 4567;
                    mayGenerateInt = 3932;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("PhysicalState", product.PhysicalState,
                        "Product PhysicalState has unexpected value.");
            }

            // Through the helper, 3932 resolves to the DustMist identifier and 4730 to Gas, so a
            // gas product reports Gas for may-generate as well as for its state.
            var mayGenerateString = ExessIdentifierHelper.GetMayGenerateIdentifier(mayGenerateInt);
            // Only mixtures get a product form, 4137, which the helper resolves to Preparation;
            // the 0 for other products is never sent because the ProdForm value is built only when
            // IsMixture is true.
            var productFormInt = product.IsMixture ? 4137 : 0;

            // Product code, EC number and EC index number go as English-tagged strings, while
            // state, may-generate and form go as single-element list-item lists that carry both
            // the Identifier and the Id.
            var entityDataItems = new List<EntityDataItemValue>()
            {
                new()
                {
                    EntityProperty = EntityProperty.None,
                    Name = ExessIdentifiers.ProductCode,
                    FieldIdentifier = ExessIdentifiers.ProductCode,
                    LanguageIdentifier = ExessIdentifiers.English,
                    Type = ValueType.String,
                    Value = new StringValue() { Value = product.ProductCode }
                },
                new()
                {
                    EntityProperty = EntityProperty.None,
                    Name = ExessIdentifiers.EcNumber,
                    FieldIdentifier = ExessIdentifiers.EcNumber,
                    LanguageIdentifier = ExessIdentifiers.English,
                    Type = ValueType.String,
                    Value = new StringValue() { Value = product.EcNumber }
                },
                new()
                {
                    EntityProperty = EntityProperty.None,
                    Name = ExessIdentifiers.EcIndexNumber,
                    FieldIdentifier = ExessIdentifiers.EcIndexNumber,
                    LanguageIdentifier = ExessIdentifiers.English,
                    Type = ValueType.String,
                    Value = new StringValue() { Value = product.EcIndexNumber }
                },
                new()
                {
                    EntityProperty = EntityProperty.None,
                    FieldIdentifier = ExessIdentifiers.StateOfAggr,
                    Name = "ProdState",
                    Type = ValueType.ListItemList,
                    Value = new ListItemListValue()
                    {
                        Value = new[]
                        {
                                  new ListItem()
                                  {
                                      // All three possible physicalInt values are cases in the
                                      // helper, so this identifier is never null here.
                                      Identifier = ExessIdentifierHelper.GetPhysicalStateIdentifier(physicalInt),
                                      Id = physicalInt
                                  } 
                        }
                    }
                },

                new()
                {
                    EntityProperty = EntityProperty.None,
                    FieldIdentifier = ExessIdentifiers.MayGenerate,
                    Name = "ProdMayGenerate",
                    Type = ValueType.ListItemList,
                    Value = new ListItemListValue()
                    {
                        Value = new[]
                        {
                                  new ListItem()
                                  {
                                      Identifier = mayGenerateString,
                                      Id = mayGenerateInt
                                  } 
                        }
                    }
                },
                new()
                {
                    EntityProperty = EntityProperty.None,
                    FieldIdentifier = ExessIdentifiers.ReachType,
                    Name = "ProdForm",
                    Type = ValueType.ListItemList,
                    Value = product.IsMixture ? new ListItemListValue()
                    {
                        Value = new[]
                        {
                                  new ListItem()
                                  {
                                      // For non-mixtures the whole ProdForm value is null, but the
                                      // item itself is still included in the request.
                                      Identifier = ExessIdentifierHelper.GetProductFormIdentifier(productFormInt),
                                      Id = productFormInt
                                  } 
                        }
                    } : null
                },
            };

            // The CAS number is written only when the product is not a mixture; for mixtures the
            // field is left out of the request entirely.
            if (!product.IsMixture)
            {
                entityDataItems.Add(new()
                {
                    EntityProperty = EntityProperty.None,
                    Name = ExessIdentifiers.CasNumber,
                    FieldIdentifier = ExessIdentifiers.CasNumber,
                    LanguageIdentifier = ExessIdentifiers.English,
                    Type = ValueType.String,
                    Value = new StringValue() { Value = product.CasNumber }
                });
            }

            // One Name item is added per description that has a language. Descriptions with a null
            // or empty LanguageIdentifier are dropped without error, and two descriptions with the
            // same language both go out as separate items.
            foreach (var description in product.Descriptions.Where(d => !string.IsNullOrEmpty(d.LanguageIdentifier)))
            {
                entityDataItems.Add(new()
                {
                    EntityProperty = EntityProperty.None,
                    Name =  ExessIdentifiers.Name,
                    FieldIdentifier = ExessIdentifiers.Name,
                    LanguageIdentifier = description.LanguageIdentifier,
                    Type = ValueType.String,
                    Value = new StringValue() { Value = description.Name }
                });
            }

            // The request holds a single Product entity; with exessProductId -1 it asks for
            // creation, otherwise it targets that id.
            var param = new CreateOrUpdateEntitiesParams()
            {
                Entities = new Entity[]
                {
                    new()
                    {
                        EntityTypeIdentifier = ExessIdentifiers.Product,
                        Id = exessProductId,
                        EntityData = entityDataItems.ToArray(),
                    },
                }
            };

            // All fields travel in this one round trip; nothing reaches the service until the full
            // list is built.
            var resultData = _exessServiceClient.CreateOrUpdateEntities(param);
            if (resultData != null)
            {
                // Updated ids are checked before created ids, so if the service reported both, the
                // updated id is returned. Either list must hold exactly one id; a second id throws
                // instead of picking one.
                if (resultData.UpdatedEntityIds != null && resultData.UpdatedEntityIds.Any())
                {
                    if (resultData.UpdatedEntityIds.Length > 1)
                        throw new Exception(
                            $"SendProductToExess updated too many entities for product code '{product.ProductCode}'");

                    return resultData.UpdatedEntityIds[0];
                }

                if (resultData.CreatedEntityIds != null && resultData.CreatedEntityIds.Any())
                {
                    if (resultData.CreatedEntityIds.Length > 1)
                        throw new Exception(
                            $"SendProductToExess created too many entities for product code '{product.ProductCode}'");

                    return resultData.CreatedEntityIds[0];
                }
            }

            // Reached when the result is null or neither list holds an id.
            throw new Exception($"SendProductToExess failed for product code '{product.ProductCode}'");
        }

        /// <summary>
        /// Writes the given components as the product's default composition. Unlike
        /// SendProductToExess, only UpdatedEntityIds count, so the product must already exist, and
        /// the single updated id must equal productId.
        /// </summary>
        public void SendCompositionToExess(int productId,
            IEnumerable<(int ExessMaterialId, double Concentration)> exessComposition)
        {
            var entity = CreateEntityForCompositionUpdate(productId, exessComposition);
            var param = new CreateOrUpdateEntitiesParams
            {
                Entities = new[] { entity },
            };

            var resultData = _exessServiceClient.CreateOrUpdateEntities(param);

            // A null result, a missing list or an empty list all mean failure here;
            // CreatedEntityIds are not looked at.
            if (resultData == null || resultData.UpdatedEntityIds == null || !resultData.UpdatedEntityIds.Any())
                throw new Exception($"SendCompositionToExess failed for product id '{productId}'");

            if (resultData.UpdatedEntityIds.Length > 1)
                throw new Exception($"SendCompositionToExess updated too many entities for product id '{productId}'");

            // Throws if the service reports the composition written onto another entity than the
            // one requested.
            if (productId != resultData.UpdatedEntityIds[0])
                throw new Exception(
                    $"SendCompositionToExess tried to update composition for product with id {productId}, but entity with id {resultData.UpdatedEntityIds[0]} was updated.'");
        }

        /// <summary>
        /// Finds the Exess product id by exact product-code match. No match, a null result or null
        /// entities all give -1, the value the two-argument SendProductToExess treats as create;
        /// more than one match throws because the code cannot be tied to one product.
        /// </summary>
        public int GetProductIdFromExess(string exessProductCode)
        {
            if (string.IsNullOrEmpty(exessProductCode))
                throw new ArgumentException("Product code cannot be null or empty.", nameof(exessProductCode));

            var param = new SearchEntitiesParams
            {
                EntityTypeIdentifier = ExessIdentifiers.Product,
                EntityFilter =
                [
                    new()
                    {
                        Name = "ProductCodeFilter",
                        FieldIdentifier = ExessIdentifiers.ProductCode,
                        Type = ValueType.String,
                        FilterCondition = FilterCondition.EqualsCondition,
                        Value = new StringValue() { Value = exessProductCode },
                    }
                ]
            };

            var resultData = _exessServiceClient.SearchEntities(param);

            // Absence is not an error here, unlike the other lookups in this class.
            if (resultData == null || resultData.Entities == null || resultData.Entities.Length == 0)
                return -1;

            if (resultData.Entities.Length > 1)
                throw new Exception($"Multiple products found for code {exessProductCode}");

            return resultData.Entities[0].Id;
        }

        /// <summary>
        /// Asks Exess to compute the GHS classification of an existing product, with
        /// RecalculateComponents and AllowSwitchOffInheritance both on. Unlike the other calls, the
        /// result is not checked and is passed back as the client returned it.
        /// </summary>
        public CalculateGhsClassificationResult CalculateGhsClassification(int exessProductId, BestmixGhsVersion ghsVersion)
        {
            // MapGhsVersion throws for any version other than CLP and Canada, before the service
            // is called.
            var param = new CalculateGhsClassificationParams
            {
                ProductId = exessProductId,
                RecalculateComponents = true,
                AllowSwitchOffInheritance = true,
                GhsVersion = MapGhsVersion(ghsVersion)
            };
            
            CalculateGhsClassificationResult resultData;

            try
            {
                resultData = _exessServiceClient.CalculateGhsClassification(param);
            }
            catch (Exception e)
            {
                // Any failure of the call, including an existing FaultException, is rethrown as a
                // new FaultException carrying only the message; the original type, inner exception
                // and stack trace are not kept.
                throw new FaultException(e.Message);
            }

            return resultData;
        }

        /// <summary>
        /// Creates a UFI entity linked to the product through an outgoing UfiProduct relationship
        /// and returns its new id. The entity has no Id set and only CreatedEntityIds are accepted,
        /// so a result that reports only updated ids throws.
        /// </summary>
        public int CreateOrUpdateUfiEntity(int productId)
        {
            var param = new CreateOrUpdateEntitiesParams()
            {
                Entities = new[]
                {
                    new Entity
                    {
                        EntityTypeIdentifier = ExessIdentifiers.Ufi,

                        RelationshipData = new[]
                        {
                            new RelationshipDataItemValue
                            {
                                Name = "UfiProduct",
                                RelationshipIdentifier = ExessIdentifiers.UfiProduct,
                                RelationshipSide = RelationshipSide.Outgoing,
                                RelatedEntities = new[]
                                {
                                    new Entity() { Id = productId },
                                },
                            }
                        },

                    },
                },
            };

            var resultData = _exessServiceClient.CreateOrUpdateEntities(param);

            if (resultData?.CreatedEntityIds == null || resultData.CreatedEntityIds.Length == 0)
                throw new Exception("CreateOrUpdateEntities for UFI returned no result");

            if (resultData.CreatedEntityIds.Length > 1)
                throw new Exception("CreateOrUpdateEntities for UFI returned multiple results");

            return resultData.CreatedEntityIds[0];
        }

        /// <summary>
        /// Reads the formulation number and organisation id for one UFI entity in a single search.
        /// The filter matches the entity Id, RequestedEntityData asks for the FormulationNo field,
        /// and RequestedRelationshipData follows UfiOrganisation to fetch the related entity's Id.
        /// The response is walked level by level, and each level must hold exactly one element,
        /// otherwise an exception names the level that failed.
        /// </summary>
        public (int FormulationNumber, int OrganisationId) GetOrganisationIdAndFormulationNumber(int ufiEntityId)
        {
            var param = new SearchEntitiesParams
            {
                EntityTypeIdentifier = ExessIdentifiers.Ufi,
                EntityFilter = new[]
                {
                    new FilterItem
                    {
                        Name = "Filter",
                        EntityProperty = EntityProperty.Id,
                        FilterCondition = FilterCondition.EqualsCondition,
                        Type = ValueType.Integer,
                        Value = new IntValue() { Value = ufiEntityId },
                    },
                },

                RequestedEntityData = new[]
                {
                    new EntityDataItem
                    {
                        Name = "FormulationNumber",
                        FieldIdentifier = ExessIdentifiers.FormulationNo,
                        Type = ValueType.String,
                    },
                },

                RequestedRelationshipData = new[]
                {
                    new RelationshipDataItem
                    {
                        Name = "UfiOrganisation",
                        RelationshipIdentifier = ExessIdentifiers.UfiOrganisation,
                        RelationshipSide = RelationshipSide.Outgoing,
                        RequestedEntityData = new[]
                        {
                            new EntityDataItem
                            {
                                Name = "Id",
                                EntityProperty = EntityProperty.Id,
                            },
                        },
                    },
                },
            };

            var resultData = _exessServiceClient.SearchEntities(param);

            if (resultData?.Entities == null || resultData.Entities.Length == 0)
                throw new Exception(
                    $"SearchEntities for formulationNb and organisationId returned no result");

            if (resultData.Entities.Length > 1)
                throw new Exception(
                    $"SearchEntities for formulationNb and organisationId returned multiple results");

            var ufiEntity = resultData.Entities[0];

            if (ufiEntity?.EntityData == null || ufiEntity.EntityData.Length == 0)
                throw new Exception(
                    $"SearchEntities for formulationNb and organisationId returned ufiEntity with no EntityData");

            if (ufiEntity.EntityData.Length > 1)
                throw new Exception(
                    $"SearchEntities for formulationNb and organisationId returned ufiEntity with multiple EntityData's");

            // Index 0 is the formulation number because it is the only entity data item requested,
            // and the checks above confirmed a single one.
            var formulationNumberDiv = ufiEntity.EntityData[0];

            if (formulationNumberDiv?.Value == null)
                throw new Exception($"formulationNumberDiv has no value");

            // The value is cast to StringValue; any other value type throws InvalidCastException.
            var formulationNbStringValue = ((StringValue)formulationNumberDiv.Value).Value;

            // For example "1024" parses to 1024, while an empty string, whitespace or "12a"
            // throws.
            if (formulationNbStringValue.IsNullOrWhiteSpace() || !int.TryParse(formulationNbStringValue, out var formulationNb))
            {
                throw new Exception(
                    $"formulationNbStringValue value cannot be parsed to an int. StringValue='{formulationNbStringValue}'");
            }

            // The only relationship requested is UfiOrganisation, so exactly one relationship item
            // is expected.
            if (ufiEntity?.RelationshipData == null || ufiEntity.RelationshipData.Length == 0)
                throw new Exception(
                    $"SearchEntities for formulationNb and organisationId returned ufiEntity with no RelationshipData");

            if (ufiEntity.RelationshipData.Length > 1)
                throw new Exception(
                    $"SearchEntities for formulationNb and organisationId returned ufiEntity with multiple RelationshipData's");

            var organisationRDiv = ufiEntity.RelationshipData[0];

            if (organisationRDiv?.RelatedEntities == null || organisationRDiv.RelatedEntities.Length == 0)
                throw new Exception(
                    $"SearchEntities for formulationNb and organisationId returned ufiEntity with no organisationRDiv.RelatedEntities");

            if (organisationRDiv.RelatedEntities.Length > 1)
                throw new Exception(
                    $"SearchEntities for formulationNb and organisationId returned ufiEntity with multiple organisationRDiv.RelatedEntities");

            var organisationEntity = organisationRDiv.RelatedEntities[0];

            if (organisationEntity?.EntityData == null || organisationEntity.EntityData.Length == 0)
                throw new Exception(
                    $"SearchEntities for formulationNb and organisationId returned ufiEntity with no organisationEntity.EntityData");

            if (organisationEntity.EntityData.Length > 1)
                throw new Exception(
                    $"SearchEntities for formulationNb and organisationId returned ufiEntity with multiple organisationEntity.EntityData's");

            // Although requested as EntityProperty.Id, the organisation id is read as a
            // StringValue and parsed the same way as the formulation number.
            var organisationDiv = organisationEntity.EntityData[0];

            if (organisationDiv?.Value == null)
                throw new Exception($"organisationDiv has no value");

            var organisationIdStringValue = ((StringValue)organisationDiv.Value).Value;

            if (organisationIdStringValue.IsNullOrWhiteSpace() || !int.TryParse(organisationIdStringValue, out var organisationId))
            {
                throw new Exception(
                    $"organisationIdStringValue value cannot be parsed to an int. StringValue='{organisationIdStringValue}'");
            }

            // Callers should use the element names: FormulationNumber comes first, opposite to the
            // order in the method name.
            return (FormulationNumber: formulationNb, OrganisationId: organisationId);
        }

        /// <summary>
        /// Requests the UFI for one product with one formulation number and organisation id pair,
        /// the values GetOrganisationIdAndFormulationNumber returns, and requires exactly one
        /// UfiResult back.
        /// </summary>
        public UfiResult CalculateAndGetUfi(int productId, int formulationNb, int organisationId)
        {
            var param = new GetProductUfiParams()
            {
                ProductId = productId,
                UfiInfos = new[]
                {
                    new UfiInfo
                    {
                        FormulationNb = formulationNb,
                        OrganisationId = organisationId,
                    },
                },
            };

            var resultData = _exessServiceClient.GetProductUfi(param);

            if (resultData?.UfiResults == null || resultData.UfiResults.Length == 0)
                throw new Exception("GetProductUfi returned no result");

            if (resultData.UfiResults.Length > 1)
                throw new Exception("GetProductUfi returned multiple results");

            return resultData.UfiResults[0];
        }

        /// <summary>
        /// Collects the list-item identifiers of every GHS text field of one product. One field is
        /// requested per type BestmixLibraryType.GetGhs returns, each mapped by
        /// MapGhsTextTypeToExessIdentifier, which throws for a type it does not know. The flattened
        /// list keeps the service's order and any duplicates, and does not record which field an
        /// identifier came from.
        /// </summary>
        public List<string> GetProductClpStatementIdentifiers(int exessProductId)
        {
            var entityDataItems = new List<EntityDataItem>();

            foreach (var libType in BestmixLibraryType.GetGhs())
            {
                var entity = new EntityDataItem
                {
                    EntityProperty = EntityProperty.None,
                    FieldIdentifier = ExessIdentifierHelper.MapGhsTextTypeToExessIdentifier(libType),
                    Type = ValueType.ListItemList,
                    Name = libType.ToString(),
                };

                entityDataItems.Add(entity);
            }

            var param = new SearchEntitiesParams
            {
                EntityTypeIdentifier = ExessIdentifiers.Product,
                EntityFilter = new[]
                {
                    new FilterItem
                    {
                        Name = "ProdIdFilter",
                        EntityProperty = EntityProperty.Id,
                        Type = ValueType.Integer,
                        FilterCondition = FilterCondition.EqualsCondition,
                        Value = new IntValue { Value = exessProductId },
                    },
                },

                RequestedEntityData = entityDataItems.ToArray(),
            };
            var result = _exessServiceClient.SearchEntities(param);

            var identifiers = new List<string>();

            // A null result or null entity array gives an empty list, the same as a product with
            // no statements.
            if (result is null || result.Entities is null)
                return identifiers;

            foreach (var entity in result.Entities)
            {
                foreach (var data in entity.EntityData)
                {
                    // Every returned item must be a list-item list, matching the requested types;
                    // any other type throws.
                    if (data.Type == ValueType.ListItemList)
                    {
                        var listItem = (ListItemListValue)data.Value;

                        foreach (var item in listItem.Value)
                        {
                            identifiers.Add(item.Identifier);
                        }
                    }
                    else
                    {
                        throw new Exception($"Unexpected item type: {data.Type}");
                    }
                }
            }

            return identifiers;
        }
        

        /// <summary>
        /// Turns (material id, concentration) pairs into Exess components referencing each material
        /// as a Product entity, with % as concentration unit and kg as weight unit, each given an
        /// English code. The double concentration is converted to decimal, so 12.5 becomes 12.5m. A
        /// null composition yields an empty component array, which is still sent.
        /// </summary>
        private Entity CreateEntityForCompositionUpdate(int productId,
            IEnumerable<(int ExessMaterialId, double Concentration)> exessComposition)
        {
            var components = new List<Component>();

            if(exessComposition != null)
            {
                components.AddRange(exessComposition.Select(x => new Component
                {
                    ConcentrationUnit = new() { Code = new TranslationValue { Value = new[] { new KeyValuePair() { Key = ExessIdentifiers.English, Value = "%" } } }, Identifier = ExessIdentifiers.Percentage },
                    WeightUnit = new() { Code = new TranslationValue { Value = new[] { new KeyValuePair() { Key = ExessIdentifiers.English, Value = "kg" } } }, Identifier = ExessIdentifiers.Kg },
                    ExactWeight = (decimal) x.Concentration,
                    ExactConcentration = (decimal) x.Concentration,
                    Product = new Entity { EntityTypeIdentifier = ExessIdentifiers.Product, Id = x.ExessMaterialId }
                }));
            }

            // The product entity carries one composition item flagged as DefaultComposition, with
            // code Default, IsDefault true and IsBom false; it is the whole payload of
            // SendCompositionToExess.
            return new Entity
            {
                EntityTypeIdentifier = ExessIdentifiers.Product,
                Id = productId,
                EntityData = new[]
                {
                    new EntityDataItemValue() { CompositionCode = "Composition", Name = "Composition", Value = new CompositionValue { Components = components.ToArray(), Code = "Default", IsBom = false, IsDefault = true }, EntityProperty = EntityProperty.DefaultComposition, Type = ValueType.Composition },
                },
            };
        }

        /// <summary>
        /// Matches the exact, case-sensitive Name string; only CLP and Canada are supported, and
        /// any other name throws ArgumentOutOfRangeException.
        /// </summary>
        private GhsVersion MapGhsVersion(BestmixGhsVersion ghsVersion)
        {
            switch (ghsVersion.Name)
            {
                case "CLP":
                    return GhsVersion.Clp;
                case "Canada":
                    return GhsVersion.Canada;
                default:
                    throw new ArgumentOutOfRangeException(nameof(ghsVersion.Name));
            }
        }
    }
}
