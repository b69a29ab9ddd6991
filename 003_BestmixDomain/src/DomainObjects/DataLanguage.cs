using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;
using System;
using Norrorel.Framework.AttributesExtensions;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// <b>Entity:</b> A data language. This object provides a flexible way to translate descriptions for objects (like example parameter descriptions) to different languages.
    /// In order to do this, the Data Language has to be assigned to the object.
    /// </summary>
    [Root]
    [Subdomain(ApplicationRootSubdomain.Values)]
    [History(HistoryType.CreatedModified)]
    [Clone]
    [Compare]
    [DefaultOrderLegacy(nameof(DisplaySequence))]
    [Remark(Constants.Remark.DataLanguage)]
    [RootDisplayName(Constants.DomainKeys.DataLanguage)]
    [Credential(Constants.Role.DataLanguageEdit)]
    [PropertyMaxClusterOrder(1000)]
    public sealed class DataLanguage : DomainObjectWithCodeDescFolder, IDataLanguage
    {
	    /// <summary>
	    /// Null means no position has been set. The value is a double so a language can be placed
	    /// between two others, for example 1.5 between 1 and 2.
	    /// </summary>
	    private double? _displaySequence;

	    /// <summary>
	    /// Default ordering for data languages uses this value.
	    /// </summary>
	    [DatabaseField]
	    [AlwaysAvailableField]
	    public double? DisplaySequence
	    {
		    get => _displaySequence;
		    set {
			    // Nullable.Equals treats two nulls as equal, so clearing an already empty sequence
			    // raises nothing.
			    if (Nullable.Equals(_displaySequence, value)) return;
			    _displaySequence = value;
			    NotifyOfPropertyChange(nameof(DisplaySequence));
		    }
	    }

	    /// <summary>
	    /// Keyed by code only, like other code and folder entities.
	    /// </summary>
	    [JsonIgnore]
	    public override string DomainKey => CreateDomainKey(Code);

	    [JsonIgnore]
	    public override string SecurityKey => CreateSecurityKey(FolderId);
    }
}
