/*
 * Holds a library list entry with a code, description and folder, plus a subtype name, a
 * compendium type name, list values and multilingual text. It also offers a static helper that
 * narrows a library query by the caller's feature permissions. The subtype and compendium type are
 * stored only as names and are looked up again on every read. Their setters therefore also raise
 * change notices for the properties resolved from them.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
	public class ListLibrary : ListObjectWithCodeDescFolder<Library>, IHasDomainSubType<BestmixLibraryType>
	{
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(Code);

		[JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(FolderId);
		/// <summary>
		/// A blank or whitespace-only description falls back to the translated no-description
		/// token, e.g. code "L1" with empty text gives "L1 - " followed by that token.
		/// </summary>
		[JsonIgnore]
		public override string DisplayValue => Code + " - " + (string.IsNullOrWhiteSpace(DescriptionText) ? NorrorelTranslateToken.NoDescription.TokenTranslatedValue : DescriptionText);
		private string _DomainSubTypeName;
		public string DomainSubTypeName
		{
			get => _DomainSubTypeName;
			set
			{
				// The comparison ignores case, so a value that differs only in letter case is not
				// stored and raises no notices; DomainSubType and TypeName are computed from this
				// name and are notified with it.
				if (string.Equals(_DomainSubTypeName, value, StringComparison.InvariantCultureIgnoreCase))
				{
					return;
				}
				_DomainSubTypeName = value;
				NotifyOfPropertyChange(nameof(DomainSubType));
				NotifyOfPropertyChange(nameof(TypeName));
				NotifyOfPropertyChange(nameof(DomainSubTypeName));
			}
		}

		/// <summary>
		/// Resolved by name on each read; nothing is cached.
		/// </summary>
		[JsonIgnore]
		public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);
		private string _CodeText;
		public string CodeText
		{
			get => _CodeText;
			set
			{
				if (string.Equals(_CodeText, value, StringComparison.InvariantCultureIgnoreCase))
				{
					return;
				}

				_CodeText = value;
				NotifyOfPropertyChange(nameof(CodeText));
			}
		}
		private LibraryListValueCollection _ListValues;
		public LibraryListValueCollection ListValues
		{
			get => _ListValues;
			set
			{
				if (Equals(_ListValues, value))
				{
					return;
				}

				_ListValues = value;
				NotifyOfPropertyChange(nameof(ListValues));
			}
		}
		private MultiLanguageTextDto _TextContent;
		public MultiLanguageTextDto TextContent
		{
			get => _TextContent;
			set
			{
				if (Equals(_TextContent, value))
				{
					return;
				}

				_TextContent = value;
				NotifyOfPropertyChange(nameof(TextContent));
			}
		}
		/// <summary>
		/// Empty string when the subtype's translated value is null.
		/// </summary>
		[JsonIgnore]
		public string TypeName => DomainSubType.TranslateToken.TokenTranslatedValue ?? "";
		private string _CompendiumTypeName;
		public string CompendiumTypeName
		{
			get => _CompendiumTypeName;
			set
			{
				// The check ignores case, so a new value that changes only the casing is not
				// stored.
				if (string.Equals(_CompendiumTypeName, value, StringComparison.InvariantCultureIgnoreCase))
				{
					return;
				}
				_CompendiumTypeName = value;
				NotifyOfPropertyChange(nameof(CompendiumType));
				NotifyOfPropertyChange(nameof(CompendiumTypeName));
			}
		}

		[JsonIgnore]
		public BestmixCompendiumType CompendiumType => BestmixCompendiumType.GetByName(CompendiumTypeName);

		/// <summary>
		/// Adds AND-ed not-equal conditions on DomainSubTypeName to the given filter. Without
		/// ManageDeclaration, Compendium libraries are hidden. Without GHS, every type returned by
		/// GetGhs is hidden. With both features present, the filter is left unchanged.
		/// </summary>
		public static void FilterOnFeaturePermissions(NorrorelFilter<ListLibrary> libraryFilter, PermissionSet permissionSet)
		{
			if (!permissionSet.HasFeature(BestmixFeature.ManageDeclaration))
			{
				libraryFilter.AddFilterField(NorrorelBooleanOperator.And, (ListLibrary x) => x.DomainSubTypeName, NorrorelFilterOperator.NotEqual, BestmixLibraryType.Compendium.Name, NorrorelFilterFieldParenthesisMode.None);
			}
			if (!permissionSet.HasFeature(BestmixFeature.GHS))
			{
				// One condition is added per GHS type name, all joined with AND, so a row passes
				// only if its subtype differs from each of them.
				foreach (BestmixLibraryType ghs in BestmixLibraryType.GetGhs())
				{
					libraryFilter.AddFilterField(NorrorelBooleanOperator.And, (ListLibrary x) => x.DomainSubTypeName, NorrorelFilterOperator.NotEqual, ghs.Name, NorrorelFilterFieldParenthesisMode.None);
				}
			}
		}
	}
}
