/*
 * Holds one formula's row for the copy-to-sites result grid: code, version, site, customer, an
 * action name and three flags for the sub-recipe. Every setter returns early when the value has
 * not changed. Otherwise it stores the value and raises change notices for the property and for
 * every computed property built from it. Site and customer are looked up as list objects from
 * their ids. LoggingDisplayValue joins code, version, site code and customer code into one text.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	//Overwritable object so it can show validation errors in the result grid of the copy screen
	public class FormulaCopyToSitesDto : OverwritableObjectWithListObjects
	{
		/// <summary>
		/// Backing fields. The property setters compare against these before raising change
		/// notices.
		/// </summary>
		private string code;
		private int version;
		private int siteId;
		private int customerId;
		private string actionName;
		private bool subNoCreate;
		private bool subNoUpdate;
		private bool subNoStatusPermission;

		public FormulaCopyToSitesDto() { }
		
		/// <summary>
		/// Copies only code, version, site and customer. ActionName stays null and the three sub
		/// flags stay false, so IssueOnMain is true for rows made this way.
		/// </summary>
		public FormulaCopyToSitesDto(Bestmix.Domain.DomainObjects.Formulas.Formula formula)
		{
			Code = formula.Code;
			Version = formula.Version;
			SiteId = formula.SiteId;
			CustomerId = formula.CustomerId;
		}
		
		/// <summary>
		/// Copies the identifying fields from the list formula and also takes the action name and
		/// the three sub flags.
		/// </summary>
		public FormulaCopyToSitesDto(IListFormula formula, string actionName, bool subNoCreate, bool subNoUpdate, bool subNoStatusPermission)
		{
			Code = formula.Code;
			Version = formula.Version;
			SiteId = formula.SiteId;
			CustomerId = formula.CustomerId;
			ActionName = actionName;
			SubNoCreate = subNoCreate;
			SubNoUpdate = subNoUpdate;
			SubNoStatusPermission = subNoStatusPermission;
		}

		public string Code
		{
			get => code;
			set
			{
				// The comparison ignores case, so changing only letter case is dropped: if Code is
				// "abc", setting "ABC" keeps "abc" and raises no notice.
				if (string.Equals(code, value, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				code = value;
				// LoggingDisplayValue is built from Code, so it is notified as well.
				NotifyOfPropertyChange(nameof(LoggingDisplayValue));
				NotifyOfPropertyChange(nameof(Code));
			}
		}

		public int Version
		{
			get => version;
			set
			{
				if (version == value)
				{
					return;
				}

				version = value;
				NotifyOfPropertyChange(nameof(LoggingDisplayValue));
				NotifyOfPropertyChange(nameof(Version));
			}
		}

		public int SiteId
		{
			get => siteId;
			set
			{
				if (siteId == value)
				{
					return;
				}

				siteId = value;
				// Site is looked up from SiteId, and LoggingDisplayValue includes the site code,
				// so both are notified.
				NotifyOfPropertyChange(nameof(Site));
				NotifyOfPropertyChange(nameof(LoggingDisplayValue));
				NotifyOfPropertyChange(nameof(SiteId));
			}
		}

		public int CustomerId
		{
			get => customerId;
			set
			{
				if (customerId == value)
				{
					return;
				}

				customerId = value;
				// Customer is looked up from CustomerId and appears in LoggingDisplayValue, so
				// both are notified.
				NotifyOfPropertyChange(nameof(Customer));
				NotifyOfPropertyChange(nameof(LoggingDisplayValue));
				NotifyOfPropertyChange(nameof(CustomerId));
			}
		}

		public string ActionName
		{
			get => actionName;
			set
			{
				// Like Code, a change that only differs in letter case is ignored.
				if (string.Equals(actionName, value, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				actionName = value;
				NotifyOfPropertyChange();
			}
		}

		public bool SubNoCreate
		{
			get => subNoCreate;
			set
			{
				if (subNoCreate == value)
				{
					return;
				}

				subNoCreate = value;
				// IssueOnMain depends on all three sub flags, so each of their setters notifies
				// it.
				NotifyOfPropertyChange(nameof(IssueOnMain));
				NotifyOfPropertyChange();
			}
		}

		public bool SubNoUpdate
		{
			get => subNoUpdate;
			set
			{
				if (subNoUpdate == value)
				{
					return;
				}

				subNoUpdate = value;
				NotifyOfPropertyChange(nameof(IssueOnMain));
				NotifyOfPropertyChange();
			}
		}

		public bool SubNoStatusPermission
		{
			get => subNoStatusPermission;
			set
			{
				if (subNoStatusPermission == value)
				{
					return;
				}

				subNoStatusPermission = value;
				NotifyOfPropertyChange(nameof(IssueOnMain));
				NotifyOfPropertyChange();
			}
		}

		/// <summary>
		/// True only when all three sub flags are false. For example, SubNoUpdate = true makes it
		/// false.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public bool IssueOnMain => !SubNoCreate && !SubNoUpdate && !SubNoStatusPermission;

		/// <summary>
		/// The site is looked up again on each read from the current SiteId.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public ListSite Site => GetListObject<ListSite>(SiteId);

		[Newtonsoft.Json.JsonIgnore]
		public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

		/// <summary>
		/// Rebuilt on each read. With Code "A1", Version 3 and CustomerId -1, the result is "A1 -
		/// &lt;version label&gt; 3 - &lt;site label&gt; &lt;site code&gt;".
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public string LoggingDisplayValue
		{
			get
			{
				// A site or customer that does not resolve leaves its code empty. The
				// customer part is left out when CustomerId is -1.
				return $"{Code}" +
					$" - {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Version}" +
					$" - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.Code}" +
					(CustomerId == -1 ? string.Empty : $" - {BestmixToken.Field_Customer.TokenTranslatedValue} {Customer?.Code}");
			}
		}
	}
}
