using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;

// The enum and meta-model initializers (NorrorelEnumInitializer.InitDomainEnumsForAssembly,
// NorrorelMetaModelInitializer.InitMetaModelFromAssembly) refuse a domain assembly without this
// attribute; its name is the domain stamped on the tokens created from this assembly.
[assembly: NorrorelDomain(nameof(NorrorelDomain.Bestmix))]
