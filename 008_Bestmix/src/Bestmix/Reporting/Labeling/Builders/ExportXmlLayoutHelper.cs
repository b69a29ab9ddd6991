/*
 * Builds an XML export of a label or product specification from a LabelDefinition and its data
 * source. BuildLabelNode fills in layout metadata, creates the root element, then walks the export
 * structure nodes used by the layout in Sequence order. For each one it builds the element chain
 * and appends content for each layout item: layout components, GHS pictograms, deviating label
 * fields, parameters, table parameters, library items or product fields. BuildLabelNode stores the
 * definition and structure list in instance fields that every Process method reads, so an instance
 * should run one build at a time. Multilingual values become Translation elements holding a
 * LanguageCode and a Description.
 */
using Bestmix.Domain;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting.Labeling.Builders.Html;
using Bestmix.Reporting.Labeling.Builders.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Bestmix.Reporting.Labeling.Builders;

/// <summary>
/// The export mode is fixed per instance by the constructor flag, which chooses between label and
/// product specification root names. All other state is replaced on each BuildLabelNode call.
/// </summary>
public class ExportXmlLayoutHelper
{
	/// <summary>
	/// These are element names and markup fragments exposed as public constants. Several methods
	/// below also write element names such as "Code", "Description" or "Parameter" as literals.
	/// </summary>
	public const string Translation = "Translation";
	public const string LanguageCode = "LanguageCode";
	public const string RootLabel = "Label";
	public const string RootLabelPlural = "Labels";
	public const string RootProductSpecification = "ProductSpecification";
	public const string RootProductSpecificationPlural = "ProductSpecifications";
	public const string XmlHeader = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
	public const string TextNodeName = "Text";
	public const string AnalysisNodeName = "Analysis";
	public const string CompositionNodeName = "Composition";
	public const string ExternalReferenceNodeName = "ExternalReference";
	public const string CombinationNodeName = "Combination";
	public const string ValueNodeName = "Value";
	public const string SequenceNodeName = "Sequence";
	public const string ParametersNodeName = "Parameters";
	public const string GhsPictogram = "GHSPictogram";
	public const string ContentNodeName = "Content";
	public const string FieldListCodeNodeName = "FieldListCode";
	public const string TableParameterNodeName = "TableParameter";
	public const string IsIndexNodeName = "IsIndex";
	public const string ColumnIndexName = "ColumnIndex";
	public const string RowIndexName = "RowIndex";
	public const string ValueMultiLanguageNodeName = "ValueMultiLanguage";
	public const string Percentage = "%";

	/// <summary>
	/// This returns a new, empty element on every access. BuildLabelNode reads it once and keeps
	/// that reference, so content is only ever added to that one instance.
	/// </summary>
	public XElement XmlRoot => new XElement(_isProductSpecification ? RootProductSpecification : RootLabel);

	public XElement XmlRootPlural => new XElement(_isProductSpecification ? RootProductSpecificationPlural : RootLabelPlural);

	private readonly bool _isProductSpecification;
	private LabelDefinition _labelDefinition;
	private HashSet<ListDataLanguage> _languages;
	/// <summary>
	/// This holds every structure element created during the current build. BuildNodeRecursive
	/// searches it by element name to find an existing parent, so the first element with a given
	/// name wins.
	/// </summary>
	private List<XElement> _structures;
	/// <summary>
	/// The decimal separator is forced to '.', so doubles are written the same way regardless of
	/// the thread culture. For example, 3.5 is written as "3.5" and never as "3,5".
	/// </summary>
	private readonly NumberFormatInfo _numberFormatInfo;

	public ExportXmlLayoutHelper(bool isProductSpecification)
	{
		_isProductSpecification = isProductSpecification;
		_numberFormatInfo = new NumberFormatInfo();
		_numberFormatInfo.NumberDecimalSeparator = ".";
	}

	/// <summary>
	/// The preview is the same tree that BuildLabelNode produces, serialized through XmlTree with
	/// its flag set to true.
	/// </summary>
	public string BuildPreviewXml(LabelDefinition entity)
	{
		return new XmlTree(BuildLabelNode(entity)).GetConstructedTree(true);
	}

	/// <summary>
	/// This serializes only the empty root element (Label or ProductSpecification), with no
	/// content.
	/// </summary>
	public string BuildPreviewRoot()
	{
		return new XmlTree(XmlRoot).GetConstructedTree(true);
	}

	/// <summary>
	/// XElement.ToString returns the element markup without an XML declaration. Callers that need a
	/// header must add it themselves, for example with XmlHeader.
	/// </summary>
	public string CreateXmlContentForLabelDefinition(LabelDefinition labelDefinition, string externalReference = null)
	{
		var result = BuildLabelNode(labelDefinition, externalReference).ToString();

		return result;
	}

	/// <summary>
	/// This copies display data from the selected item onto each layout value before the export
	/// reads them. Layout components take their type, code and description from the attached
	/// ListLayoutComponent; when Item is null, all three become null. Pictograms get the GHS
	/// component type. Every non-layout-component item has its export type marked read-only.
	/// </summary>
	private void FillLayoutData(LabelDefinition labelDefinition)
	{
		foreach (var value in labelDefinition.ExportXMLLayout)
		{
			if (value.ItemTypeName == ExportDefinitionItemType.LayoutComponent.Name)
			{
				var layoutComponent = (ListLayoutComponent)value.Item;
				value.Type = layoutComponent?.DomainSubType;
				value.Code = layoutComponent?.Code;
				value.Description = layoutComponent?.DescriptionText;
			}
			else if (value.ItemTypeName == ExportDefinitionItemType.Pictogram.Name)
			{
				value.Type = BestmixLayoutComponentType.LayoutComponentGhs;
				value.IsExportTypeReadonly = true;
			}
			else
			{
				value.IsExportTypeReadonly = true;
			}
		}
	}


	/// <summary>
	/// This is the main entry point. It fills layout data, sets the per-build state, and appends
	/// structure elements and their content to a fresh root, which it returns after cleaning.
	/// </summary>
	public XElement BuildLabelNode(LabelDefinition labelDefinition, string externalReference = null)
	{
		// This must run first. The layout-component branch below skips items whose Type is null,
		// and Type is set here.
		FillLayoutData(labelDefinition);

		// Every Process method reads the definition from this field rather than from a parameter.
		_labelDefinition = labelDefinition;
		var xmlRoot = XmlRoot;

		// A blank or whitespace-only reference adds no ExternalReference element.
		if (!string.IsNullOrWhiteSpace(externalReference))
		{
			var externalReferenceElement = new XElement(ExternalReferenceNodeName) { Value = externalReference };
			xmlRoot.Add(externalReferenceElement);
		}

		// If there is no first language or no product data, only the root and the optional
		// external reference are returned.
		if (_labelDefinition.PrintSettings.Language1Id != 0 && _labelDefinition.DataSource?.ProductData != null)
		{
			_languages = _labelDefinition.PrintSettings.GetListLanguages();
			// The list is recreated per build, so parent lookups never match elements from an
			// earlier tree.
			_structures = new List<XElement>();

			// Sequences are assigned here before the structure items are ordered by Sequence
			// below.
			_labelDefinition.ExportXMLStructure.SetSequences();

			// This is a deferred query over ExportXMLLayout. It is evaluated again each time it is
			// enumerated, including once per structure item in the loop.
			var layoutItems = _labelDefinition.ExportXMLLayout.Where(x => !string.IsNullOrEmpty(x.Structure));
			// A pictogram's position in this Index-ordered list is later matched against the
			// product's pictograms ordered by Index. For example, layout pictograms with Index 4
			// and 7 get orders 0 and 1, so they map to the first and second product pictograms.
			List<ExportXMLLayoutValue> pictogramItems = _labelDefinition.ExportXMLLayout.Where(x => x.ItemTypeName == ExportDefinitionItemType.Pictogram.Name).OrderBy(x => x.Index).ToList();

			// Only structure items whose Code is used by at least one layout item are kept. The
			// Distinct on the codes stops a structure that has several layout items from being
			// joined, and so built, more than once.
			var structureItems = _labelDefinition.ExportXMLStructure
				.Join(layoutItems.Select(x => x.Structure).Distinct(), x => x.Code, x => x, (str, lay) => str)
				// Join on code because of multiple structureItems could have the same Id
				.OrderBy(x => x.Sequence);

			foreach (var structureItem in structureItems)
			{
				// Each call creates a new element for this structure item, and attaches it to an
				// existing parent element or to a newly built parent chain.
				var structureNode = BuildNodeRecursive(xmlRoot, structureItem);

				//process layout
				var exportXMLLayoutValues = layoutItems.Where(x => x.Structure == structureItem.Code);
				foreach (var productItem in exportXMLLayoutValues)
				{
					if (productItem.ItemTypeName == ExportDefinitionItemType.LayoutComponent.Name)
					{
						if (productItem.Type != null)
							ProcessLayoutComponent(productItem, structureNode);
					}
					else if (productItem.ItemTypeName == ExportDefinitionItemType.Pictogram.Name)
					{
						// IndexOf looks up the same layout value in the ordered pictogram list,
						// because both come from ExportXMLLayout.
						var pictogramOrder = pictogramItems.IndexOf(productItem);
						// The layout item's Index must have a value; Index.Value throws
						// InvalidOperationException when it is null.
						ProcessPictogram(structureNode, pictogramOrder, productItem.Index.Value);
					}
					else if (productItem.ItemTypeName == ExportDefinitionItemType.Label.Name)
					{
						ProcessDeviatingItem(productItem, structureNode);
					}
					else
					{
						// Ids are checked in a fixed priority order: parameter, then table
						// parameter, then library. Only an item with none of these set is treated
						// as a product field path in ItemDetail.
						if (productItem.ParameterId.HasValue)
							ProcessParameterItem(productItem, structureNode);
						else if (productItem.TableParameterId.HasValue)
							ProcessTableParameterItem(productItem, structureNode);
						else if (productItem.LibraryId.HasValue)
							ProcessLibraryItem(productItem, structureNode);
						else
							ProcessProductItem(productItem, structureNode);
					}
				}
			}
		}

		xmlRoot.CleanXElement();

		return xmlRoot;
	}

	/// <summary>
	/// This returns the element for a structure item, creating missing ancestors first. Suppose A
	/// is at the root, B is a child of A and C is a child of B, and nothing exists yet. Then C is
	/// created, the call recurses to B, B recurses to A, A is added to the root, B is added under
	/// A, and C is added under B.
	/// </summary>
	private XElement BuildNodeRecursive(XElement root, ExportXmlItemNode structureItem)
	{
		if (structureItem.ParentId.HasValue)
		{
			// ParentId must resolve to an item in ExportXMLStructure. Otherwise
			// parentStructureItem is null and reading its Code throws.
			var parentStructureItem = _labelDefinition.ExportXMLStructure.FirstOrDefault(x => x.Id == structureItem.ParentId);
			// The parent is found by element name, which is the structure Code. The first element
			// created with that name receives the child.
			var parentNode = _structures.FirstOrDefault(x => x.Name == parentStructureItem.Code);

			if (parentNode != null)
			{
				var childNode = new XElement(structureItem.Code);
				parentNode.Add(childNode);
				_structures.Add(childNode);

				return childNode;
			}

			// When no parent element exists yet, the whole parent chain is built recursively, and
			// each new ancestor is also registered in _structures.
			var node = new XElement(structureItem.Code);
			parentNode = BuildNodeRecursive(root, parentStructureItem);
			parentNode.Add(node);
			_structures.Add(node);

			return node;
		}

		// Structure items without a parent are added directly under the export root.
		XElement element = new XElement(structureItem.Code);
		root.Add(element);
		_structures.Add(element);

		return element;
	}


	/// <summary>
	/// The first parameter value whose ParameterId matches is used. If there is none, no Parameter
	/// element is written.
	/// </summary>
	private void ProcessParameterItem(ExportXMLLayoutValue productItem, XElement structureNode)
	{
		var productData = _labelDefinition.DataSource.ProductData;
		var parameterValueData = productData.ParameterValues.FirstOrDefault(x => x.ParameterId == productItem.ParameterId.Value);

		if (parameterValueData == null)
			return;

		var node = new XElement("Parameter");
		node.AddNodeWithValue("Code", parameterValueData.ParameterCode);
		// BuildLanguageTags always returns an element, so Description and similar nodes are
		// written even when no translations exist.
		node.Add(BuildLanguageTags("Description", parameterValueData.ParameterDescription));
		node.Add(BuildLanguageTags("ExtendedDescription", parameterValueData.ParameterExtendedDescription));

		// Multilingual values take precedence over the single formatted XmlValue.
		if (parameterValueData.ValueMultiLanguage != null)
			node.Add(BuildLanguageTags(ValueNodeName, parameterValueData.ValueMultiLanguage));
		else
			node.AddNodeWithValue(ValueNodeName, parameterValueData.XmlValue);

		node.AddNodeWithValue("MinimumValue", parameterValueData.XmlMinimumValue);
		node.AddNodeWithValue("MaximumValue", parameterValueData.XmlMaximumValue);

		// The multilingual target value is used only when at least one translation has non-blank
		// text. For example, two translations with empty text fall back to XmlTargetValue.
		if (parameterValueData.TargetValueMultiLanguage != null && !parameterValueData.TargetValueMultiLanguage.All(x => x.Text.IsNullOrWhiteSpace()))
			node.Add(BuildLanguageTags("TargetValue", parameterValueData.TargetValueMultiLanguage));
		else
			node.AddNodeWithValue("TargetValue", parameterValueData.XmlTargetValue);

		node.Add(BuildLanguageTags("AnalysisMethod", parameterValueData.AnalysisMethodDescription));
		node.Add(BuildLanguageTags("Unit", parameterValueData.UnitDescription));

		structureNode.Add(node);
	}

	private void ProcessLibraryItem(ExportXMLLayoutValue productItem, XElement structureNode)
	{
		var productData = _labelDefinition.DataSource.ProductData;
		// A library id with no loaded library data writes nothing.
		var libraryInfo = productData.LabelLibraryData.FirstOrDefault(x => x.LibraryId == productItem.LibraryId);
		if (libraryInfo == null)
			return;

		//add code and description
		var node = new XElement("Library");
		node.AddNodeWithValue("Code", libraryInfo.LibraryCode);
		node.Add(BuildLanguageTags("Description", libraryInfo.LibraryDescription));

		// The library type name selects what goes into Content. The case label TextNodeName
		// matches the type name "Text".
		switch (libraryInfo.LibraryTypeName)
		{
			case TextNodeName:
			case "TextFormatted":
			{
				//add content
				node.Add(BuildLanguageTags(ContentNodeName, libraryInfo.TextContent, true));

				break;
			}
			case "TextTypeFieldList":
			case "TextFormattedTypeFieldList":
			{
				//add content
				var contentContainer = BuildLanguageTags(ContentNodeName, libraryInfo.TextContent, true);
				// The field list code is added inside Content, after the Translation elements.
				contentContainer.AddNodeWithValue(FieldListCodeNodeName, libraryInfo.FieldListCode);
				node.Add(contentContainer);

				break;
			}
			// Image libraries export only their code and description, with no Content element.
			case "ImageType":
			{
				break;
			}
			case "ImageTypeFieldList":
			{
				//add content
				var content = new XElement(ContentNodeName);
				content.AddNodeWithValue(FieldListCodeNodeName, libraryInfo.FieldListCode);
				node.Add(content);

				break;
			}
			default:
				// Any other library type throws, which aborts the whole BuildLabelNode call.
				throw new InvalidOperationException("Unsupported BestmixLibraryType '" + libraryInfo.LibraryTypeName + "'  in ExportXmlLayoutHelper.ProcessLibraryItem ");
		}

		structureNode.Add(node);
	}

	private void ProcessProductItem(ExportXMLLayoutValue productItem, XElement structureNode)
	{
		// ItemDetail is a dotted path into the product data, resolved by GetProductDatamember.
		var dataMember = GetProductDatamember(_labelDefinition.DataSource.ProductData, productItem.ItemDetail);

		ProcessDataMember(productItem, structureNode, dataMember);
	}

	private void ProcessDeviatingItem(ExportXMLLayoutValue productItem, XElement structureNode)
	{
		// This uses the same path mechanism as product items, but resolves the path against the
		// deviating data.
		var dataMember = GetDeviatingMember(_labelDefinition.DataSource.DeviatingData, productItem.ItemDetail);
		ProcessDataMember(productItem, structureNode, dataMember);
	}



	/// <summary>
	/// The element name is derived from ItemDetail, for example "Valid from" becomes "ValidFrom".
	/// The value is written according to its runtime type. LabelLocaleValues become translations,
	/// DateTime uses the XML date format, double uses the '.' decimal separator, and anything else
	/// uses ToString. A null value gives an empty element.
	/// </summary>
	private void ProcessDataMember(ExportXMLLayoutValue productItem, XElement structureNode, object dataMember)
	{
		var nodeName = ConvertToXmlNodeName(productItem.ItemDetail);

		if (dataMember is LabelLocaleValues ds)
		{
			structureNode.Add(BuildLanguageTags(nodeName, ds));
		}
		else if (dataMember is DateTime dt)
		{
			structureNode.Add(new XElement(nodeName)
			{
				Value = BestmixDateFormat.FormatDate(dt, BestmixDateFormat.DateFormatXml.Name)
			});
		}
		else if (dataMember is double d)
		{
			structureNode.Add(new XElement(nodeName)
			{
				Value = d.ToString(_numberFormatInfo) ?? string.Empty
			});
		}
		else
		{
			structureNode.Add(new XElement(nodeName)
			{
				Value = dataMember?.ToString() ?? string.Empty
			});
		}

		// Validity dates get an extra sibling element named with a "Local" suffix, such as
		// ValidFromLocal.
		if (productItem.ItemDetail is "Valid from" or "Valid till")
		{
			var dateTime = string.Empty;

			// The stored value is treated as UTC and converted to the server's local time. The
			// "zzz" format appends the offset, such as +01:00. A value that isn't a DateTime
			// leaves the Local element empty.
			if (dataMember is DateTime)
			{
				var date = DateTime.SpecifyKind((DateTime)dataMember, DateTimeKind.Utc);
				date = date.ToLocalTime();
				dateTime = date.ToString("yyyy-MM-ddTHH:mm:sszzz");
			}

			var formattedValue = dateTime.ToString();

			structureNode.Add(new XElement(nodeName + "Local") { Value = formattedValue });
		}
	}

	/// <summary>
	/// ItemDetail is split on '.'. The first segment picks the source object, and the next segment
	/// (the third for Customer.Responsible and Customer.Template) names the property. For example,
	/// "Customer.Responsible.Name" reads Name from CustomerData.Responsible. An unlisted first
	/// segment is read as a property of the product data itself. A listed segment with too few
	/// parts throws IndexOutOfRangeException.
	/// </summary>
	private object GetProductDatamember(LabelProductData productData, string itemDetail)
	{
		var parts = itemDetail.Split('.');

		return parts[0] switch
		{
			"Animal type" or "Product group" => GetPropertyValue(productData.AnimalTypeData, parts[1]),
			"Customer" => parts[1] switch
			{
				"Responsible" => GetPropertyValue(productData.CustomerData?.Responsible, parts[2]),
				"Template" => GetPropertyValue(productData.CustomerData?.Template, parts[2]),
				_ => GetPropertyValue(productData.CustomerData, parts[1])
			},
			"Site" => GetPropertyValue(productData.SiteData, parts[1]),
			"Article" => GetPropertyValue(productData.ArticleData, parts[1]),
			_ => GetPropertyValue(productData, parts[0])
		};
	}

	/// <summary>
	/// This resolves a path the same way as GetProductDatamember, but against the deviating data.
	/// Both definition prefixes map to LabelDefinitionData, and there are no animal type or article
	/// branches here.
	/// </summary>
	private object GetDeviatingMember(LabelDeviatingData labelDeviatingData, string itemDetail)
	{
		var parts = itemDetail.Split('.');

		return parts[0] switch
		{
			"Customer" => parts[1] switch
			{
				"Responsible" => GetPropertyValue(labelDeviatingData.CustomerData?.Responsible, parts[2]),
				"Template" => GetPropertyValue(labelDeviatingData.CustomerData?.Template, parts[2]),
				_ => GetPropertyValue(labelDeviatingData.CustomerData, parts[1])
			},
			"Site" => GetPropertyValue(labelDeviatingData.SiteData, parts[1]),
			"Label definition" or "Product specification definition" => GetPropertyValue(
				labelDeviatingData.LabelDefinitionData, parts[1]),
			_ => GetPropertyValue(labelDeviatingData, parts[0])
		};
	}

	/// <summary>
	/// The field name is converted with the same rules as element names before the property is
	/// read. Null source data gives null, which ProcessDataMember writes as an empty element.
	/// </summary>
	private object GetPropertyValue(object data, string fieldName)
	{
		return data?.GetPropertyValue<object>(ConvertToXmlNodeName(fieldName));
	}

	/// <summary>
	/// This returns the field element with one Translation child for each locale value that has a
	/// non-zero LanguageId. Each Translation holds the language code and the text as Description. A
	/// null collection gives an empty element. For values with a non-zero LanguageId, Language must
	/// be loaded, because its Code is read.
	/// </summary>
	private XElement BuildLanguageTags(string fieldNodeName, LabelLocaleValues localeValues, bool stripHtmlFromContent = false)
	{
		var fieldNode = new XElement(fieldNodeName);

		if (localeValues == null)
			return fieldNode;

		foreach (LocaleValue localeValue in localeValues)
		{
			if (localeValue.LanguageId == 0)
				continue;

			var language = localeValue.Language;

			var languageNode = new XElement(Translation);
			languageNode.Add(new XElement(LanguageCode) { Value = language.Code });

			// Null text becomes an empty Description rather than being omitted.
			var text = localeValue.Text ?? string.Empty;

			if (stripHtmlFromContent)
				text = text.GetTextFromHtml();

			languageNode.Add(new XElement("Description") { Value = text });

			fieldNode.Add(languageNode);
		}

		return fieldNode;
	}

	/// <summary>
	/// This turns a display name into an element name. '.' and '(' become '_', spaces and commas
	/// are dropped, and in all four cases a following a–z letter is upper-cased; ')' is dropped.
	/// For example, "Net weight (kg)" becomes "NetWeight_Kg". Other characters, including digits,
	/// are kept unchanged. A result that isn't a valid XML name makes the XElement constructor
	/// throw.
	/// </summary>
	private string ConvertToXmlNodeName(string str)
	{
		var nodeName = new StringBuilder();
		for (var i = 0; i < str.Length; i++)
		{
			if (str[i] == '.' || str[i] == '(')
			{
				nodeName.Append('_');
				HandleNextCharacter(nodeName, ref i, str);
			}
			else if (str[i] == ' ' || str[i] == ',')
			{
				HandleNextCharacter(nodeName, ref i, str);
			}
			else if (str[i] == ')')
			{
			}
			else
			{
				nodeName.Append(str[i]);
			}
		}

		return nodeName.ToString();
	}

	/// <summary>
	/// If the next character is a lowercase ASCII letter, it is appended in upper case and the loop
	/// index is advanced past it. Otherwise nothing is appended, and the main loop handles that
	/// character normally.
	/// </summary>
	private void HandleNextCharacter(StringBuilder nodeName, ref int itr, string str)
	{
		//if not at end, set next char uppercase
		if (itr + 1 < str.Length)
		{
			if (str[itr + 1] >= 'a' && str[itr + 1] <= 'z')
			{
				itr++;
				nodeName.Append(str[itr].ToString().ToUpper());
			}
		}
	}






	/// <summary>
	/// pictogramOrder selects the nth product pictogram ordered by Index. An order outside the
	/// list, including -1, writes nothing. The Index element carries the layout item's Index, not
	/// the product pictogram's.
	/// </summary>
	private void ProcessPictogram(XElement structureNode, int pictogramOrder, int indexOfControl)
	{
		var sortedPictogramXml = _labelDefinition.DataSource.ProductData.LabelPictogramInfo.OrderBy(x => x.Index);
		var pictogramInfo = sortedPictogramXml.ElementAtOrDefault(pictogramOrder);
		if (pictogramInfo == null)
			return;

		var node = new XElement(GhsPictogram);
		node.Add(new XElement("Code") { Value = pictogramInfo.CodeText });
		node.Add(new XElement("Index") { Value = indexOfControl.ToString() });

		node.Add(BuildLanguageTags("Description", pictogramInfo.Description));

		structureNode.Add(node);
	}



	#region Table parameter


	private void ProcessTableParameterItem(ExportXMLLayoutValue productItem, XElement structureNode)
	{
		var productData = _labelDefinition.DataSource.ProductData;
		// The first table parameter matching TableParameterId is used. If there is none, nothing
		// is written.
		var tableParameterData = productData.TableParameterValues.FirstOrDefault(x => x.ParameterId == productItem.TableParameterId.Value);

		if (tableParameterData == null)
			return;

		var node = new XElement(TableParameterNodeName);
		node.AddNodeWithValue("Code", tableParameterData.ParameterCode);
		node.Add(BuildLanguageTags("Description", tableParameterData.ParameterDescription));

		var parameters = tableParameterData.Parameters;

		var parametersNode = new XElement(ParametersNodeName);
		// Each cell becomes a Parameter element described by its column parameter. Every cell's
		// ParameterId must match an entry in Parameters, otherwise the null parameter throws.
		foreach (var tableCell in tableParameterData.Cells)
		{
			var parameter = tableParameterData.Parameters.FirstOrDefault(x => x.ParameterId == tableCell.ParameterId);

			var cellNode = new XElement("Parameter");
			cellNode.AddNodeWithValue("Code", parameter.ParameterCode);
			cellNode.Add(BuildLanguageTags("Description", parameter.ParameterDescription));

			cellNode.AddNodeWithValue(IsIndexNodeName, parameter.IsIndex.ToString());
			// ColumnIndex is the zero-based position of the parameter in Parameters. For example,
			// with Parameters [A, B], a cell for B in row 2 gets ColumnIndex 1 and RowIndex 2.
			cellNode.AddNodeWithValue(ColumnIndexName, parameters.IndexOf(parameter).ToString());
			cellNode.AddNodeWithValue(RowIndexName, tableCell.RowIndex.ToString());

			cellNode.AddNodeWithValue(ValueNodeName, tableCell.ValueFormatted);
			cellNode.Add(BuildLanguageTags("Unit", parameter.ParameterUnitDescription));

			parametersNode.Add(cellNode);
		}

		node.Add(parametersNode);

		structureNode.Add(node);
	}

	#endregion

	#region Layout component

	/// <summary>
	/// This looks up cached component data by id, type, language ids and the item's nutrient,
	/// allergen and claim set ids, then dispatches to a type-specific processor. Id must have a
	/// value. A cache miss writes nothing, and type names not listed in the switch also produce no
	/// output.
	/// </summary>
	private void ProcessLayoutComponent(ExportXMLLayoutValue exportXmlLayoutValue, XElement structureNode)
	{
		//get layout
		var id = exportXmlLayoutValue.Id.Value;
		var type = exportXmlLayoutValue.Type.Name;

		//override language id
		var printSettings = GetPrintSettings(exportXmlLayoutValue.LanguageId);

		var nutrientSetId = exportXmlLayoutValue.NutrientSetId;
		var nutrientSetForRiId = exportXmlLayoutValue.NutrientSetForRiId;
		var allergenSetId = exportXmlLayoutValue.AllergenSetId;
		var claimSetId = exportXmlLayoutValue.ClaimSetId;
		// The Individual export type delegates to a dedicated XML builder. Any other export type
		// renders HTML and flattens it to plain text.
		var exportAsIndividual = exportXmlLayoutValue.ExportTypeName == ExportDefinitionExportType.Individual.Name;

		ILayoutComponentData layoutComponentData = _labelDefinition.DataSource.ProductData.LayoutComponentDataCache.GetLabelDataFromCache(id, type, printSettings.GetLanguageIds(), nutrientSetId, allergenSetId, claimSetId, nutrientSetForRiId);

		if (layoutComponentData == null)
			return;

		switch (exportXmlLayoutValue.Type.Name)
		{
			case "LayoutComponentText":
				ProcessTextComponent(structureNode, (LayoutComponentTextData)layoutComponentData, exportAsIndividual);
				break;
			case "LayoutComponentConditionalText":
				ProcessConditionalTextComponent(structureNode, (LayoutComponentConditionalTextData)layoutComponentData, exportAsIndividual);
				break;
			case "LayoutComponentAnalysis":
				ProcessAnalysisComponent(structureNode, (LayoutComponentAnalysisData)layoutComponentData, exportAsIndividual);
				break;
			case "LayoutComponentComposition":
				ProcessCompositionComponent(structureNode, (LayoutComponentCompositionData)layoutComponentData, exportAsIndividual);
				break;
			case "LayoutComponentGhs":
				ProcessGhsComponent(structureNode, (LayoutComponentGhsData)layoutComponentData, exportAsIndividual);
				break;
			case "LayoutComponentCompendium":
				ProcessCompendiumComponent(structureNode, (LayoutComponentCompendiumData)layoutComponentData, exportAsIndividual);
				break;
			case "LayoutComponentAllergens":
				ProcessAllergenComponent(structureNode, (LayoutComponentAllergensData)layoutComponentData, exportAsIndividual);
				break;
			case "LayoutComponentClaim":
				ProcessClaimComponent(structureNode, (LayoutComponentClaimData)layoutComponentData, exportAsIndividual);
				break;
			case "LayoutComponentServing":
				ProcessServingComponent(structureNode, (LayoutComponentServingData)layoutComponentData, exportAsIndividual);
				break;
			case "LayoutComponentPackaging":
				ProcessPackagingComponent(structureNode, (LayoutComponentPackagingData)layoutComponentData, exportAsIndividual);
				break;
			case "LayoutComponentCombination":
				ProcessCombinationComponent(structureNode, (LayoutComponentCombinationData)layoutComponentData, exportAsIndividual);
				break;
		}
	}

	/// <summary>
	/// All component processors share this pattern. The layout component must exist in the data
	/// source, otherwise nothing is written. Individual export adds the XML builder's node;
	/// otherwise the HTML rendering becomes a single Text element.
	/// </summary>
	private void ProcessTextComponent(XElement parentNode, LayoutComponentTextData textData, bool exportAsIndividual)
	{
		var data = _labelDefinition.DataSource.GetLayoutComponent(textData.LayoutComponentId);
		if (data == null)
			return;

		if (exportAsIndividual)
		{
			var xmlBuilder = new LabelXmlBuilderText(textData, data);

			var node = xmlBuilder.BuildXmlNode();
			parentNode.Add(node);
		}
		else
		{
			var htmlBuilder = new LabelHtmlBuilderText(textData, data.LayoutSettingsText);
			// The HTML passes through RemoveZws and GetTextFromHtml before it is written as plain
			// text.
			var htmlContent = htmlBuilder.BuildLabelString().RemoveZws();
			var plainText = htmlContent.GetTextFromHtml();

			var textNode = new XElement(TextNodeName) { Value = plainText };
			parentNode.Add(textNode);
		}
	}

	private void ProcessConditionalTextComponent(XElement parentNode, LayoutComponentConditionalTextData conditionalTextData, bool exportAsIndividual)
	{
		var data = _labelDefinition.DataSource.GetLayoutComponent(conditionalTextData.LayoutComponentId);
		if (data == null)
			return;

		// A conditional text whose condition isn't met writes nothing, even though the component
		// exists.
		if (!conditionalTextData.ShowText)
			return;

		if (exportAsIndividual)
		{
			var xmlBuilder = new LabelXmlBuilderConditionalText(conditionalTextData, data);

			var node = xmlBuilder.BuildXmlNode();
			parentNode.Add(node);
		}
		else
		{
			var htmlBuilder = new LabelHtmlBuilderConditionalText(conditionalTextData, data.LayoutSettingsConditionalText);
			var htmlContent = htmlBuilder.BuildLabelString().RemoveZws();
			var plainText = htmlContent.GetTextFromHtml();

			var textNode = new XElement(TextNodeName) { Value = plainText };
			parentNode.Add(textNode);
		}
	}

	private void ProcessAnalysisComponent(XElement parentNode, LayoutComponentAnalysisData analysisData, bool exportAsIndividual)
	{
		var data = _labelDefinition.DataSource.GetLayoutComponent(analysisData.LayoutComponentId);
		if (data == null)
			return;

		if (exportAsIndividual)
		{
			var xmlBuilder = new LabelXmlBuilderAnalysis(analysisData, data);

			var node = xmlBuilder.BuildXmlNode();
			parentNode.Add(node);
		}
		else
		{
			var htmlBuilder = new LabelHtmlBuilderAnalysis(analysisData, data.LayoutSettingsAnalysis);
			var htmlContent = htmlBuilder.BuildLabelString().RemoveZws();
			var plainText = htmlContent.GetTextFromHtml();

			var textNode = new XElement(TextNodeName) { Value = plainText };
			parentNode.Add(textNode);
		}
	}

	private void ProcessAllergenComponent(XElement parentNode, LayoutComponentAllergensData allergensData, bool exportAsIndividual)
	{
		var data = _labelDefinition.DataSource.GetLayoutComponent(allergensData.LayoutComponentId);
		if (data == null)
			return;

		if (exportAsIndividual)
		{
			var xmlBuilder = new LabelXmlBuilderAllergens(allergensData, data);

			var node = xmlBuilder.BuildXmlNode();
			parentNode.Add(node);
		}
		else
		{
			var htmlBuilder = new LabelHtmlBuilderAllergens(allergensData, data.LayoutSettingsAllergens);
			var htmlContent = htmlBuilder.BuildLabelString().RemoveZws();

			var plainText = htmlContent.GetTextFromHtml();

			var textNode = new XElement(TextNodeName) { Value = plainText };
			parentNode.Add(textNode);
		}
	}

	private void ProcessClaimComponent(XElement parentNode, LayoutComponentClaimData claimData, bool exportAsIndividual)
	{
		var data = _labelDefinition.DataSource.GetLayoutComponent(claimData.LayoutComponentId);
		if (data == null)
			return;

		if (exportAsIndividual)
		{
			var xmlBuilder = new LabelXmlBuilderClaim(claimData, data);

			var node = xmlBuilder.BuildXmlNode();
			parentNode.Add(node);
		}
		else
		{
			var htmlBuilder = new LabelHtmlBuilderClaim(claimData, data.LayoutSettingsClaim);
			var htmlContent = htmlBuilder.BuildLabelString();
			var plainText = htmlContent.GetTextFromHtml();

			var textNode = new XElement(TextNodeName) { Value = plainText };
			parentNode.Add(textNode);
		}
	}

	private void ProcessServingComponent(XElement parentNode, LayoutComponentServingData servingData, bool exportAsIndividual)
	{
		var data = _labelDefinition.DataSource.GetLayoutComponent(servingData.LayoutComponentId);
		if (data == null)
			return;

		if (exportAsIndividual)
		{
			var xmlBuilder = new LabelXmlBuilderServing(servingData, data);

			var node = xmlBuilder.BuildXmlNode();
			parentNode.Add(node);
		}
		else
		{
			var htmlBuilder = new LabelHtmlBuilderServing(servingData, data.LayoutSettingsServing);
			var htmlContent = htmlBuilder.BuildLabelString().RemoveZws();
			var plainText = htmlContent.GetTextFromHtml();

			var textNode = new XElement(TextNodeName) { Value = plainText };
			parentNode.Add(textNode);
		}
	}

	private void ProcessPackagingComponent(XElement parentNode, LayoutComponentPackagingData packagingData, bool exportAsIndividual)
	{
		var data = _labelDefinition.DataSource.GetLayoutComponent(packagingData.LayoutComponentId);
		if (data == null)
			return;

		if (exportAsIndividual)
		{
			var xmlBuilder = new LabelXmlBuilderPackaging(packagingData, data);

			var node = xmlBuilder.BuildXmlNode();
			parentNode.Add(node);
		}
		else
		{
			var htmlBuilder = new LabelHtmlBuilderPackaging(packagingData, data.LayoutSettingsPackaging);
			var htmlContent = htmlBuilder.BuildLabelString();
			var plainText = htmlContent.GetTextFromHtml();

			var textNode = new XElement(TextNodeName) { Value = plainText };
			parentNode.Add(textNode);
		}
	}

	private void ProcessCompositionComponent(XElement parentNode, LayoutComponentCompositionData compositionData, bool exportAsIndividual)
	{
		var data = _labelDefinition.DataSource.GetLayoutComponent(compositionData.LayoutComponentId);
		if (data == null)
			return;

		if (exportAsIndividual)
		{
			var xmlBuilder = new LabelXmlBuilderComposition(compositionData, data);

			var node = xmlBuilder.BuildXmlNode();
			parentNode.Add(node);
		}
		else
		{
			// The manual composition cache is keyed by component id plus the language ids of the
			// component's print settings.
			var layoutComponentId = compositionData.LayoutComponentId;
			var languages = compositionData.PrintSettings.GetLanguageIds();

			var manualCompositionComponentsKey = new ManualCompositionComponentsKey(layoutComponentId, languages);

			// The emptiness check runs before TryGetValue, so a null or empty dictionary falls
			// through to building the HTML.
			if (_labelDefinition.DataSource.ProductData.LayoutComponentDataCache.ManualCompositionComponentsDictionary.IsNotNullOrEmpty() &&
			    _labelDefinition.DataSource.ProductData.LayoutComponentDataCache.ManualCompositionComponentsDictionary.TryGetValue(
				    manualCompositionComponentsKey, out var htmlData))
			{
				var textNode = new XElement(TextNodeName) { Value = htmlData.GetTextFromHtml() };
				parentNode.Add(textNode);
			}
			else
			{
				// ParseForTotalXml is set on the builder, and allergen styling is reapplied to the
				// plain text after the HTML is stripped.
				var htmlBuilder = new LabelHtmlBuilderComposition(compositionData, data.LayoutSettingsComposition)
				{
					ParseForTotalXml = true
				};

				var htmlContent = htmlBuilder.BuildLabelString().RemoveZws();
				var plainText = htmlContent.GetTextFromHtml();
				plainText = plainText.ReApplyAllergenStyling();

				var textNode = new XElement(TextNodeName) { Value = plainText };
				parentNode.Add(textNode);
			}
		}
	}

	private void ProcessGhsComponent(XElement parentNode, LayoutComponentGhsData ghsData, bool exportAsIndividual)
	{
		var data = _labelDefinition.DataSource.GetLayoutComponent(ghsData.LayoutComponentId);
		if (data == null)
			return;

		if (exportAsIndividual)
		{
			var xmlBuilder = new LabelXmlBuilderGhs(ghsData, data);

			var node = xmlBuilder.BuildXmlNode();
			parentNode.Add(node);
		}
		else
		{
			var htmlBuilder = new LabelHtmlBuilderGhs(ghsData, data.LayoutSettingsGhs);
			var htmlContent = htmlBuilder.BuildLabelString().RemoveZws();

			var plainText = htmlContent.GetTextFromHtml();

			var textNode = new XElement(TextNodeName) { Value = plainText };
			parentNode.Add(textNode);
		}
	}

	private void ProcessCompendiumComponent(XElement parentNode, LayoutComponentCompendiumData compendiumData, bool exportAsIndividual)
	{
		var data = _labelDefinition.DataSource.GetLayoutComponent(compendiumData.LayoutComponentId);
		if (data == null)
			return;

		if (exportAsIndividual)
		{
			var xmlBuilder = new LabelXmlBuilderCompendium(compendiumData, data);

			var node = xmlBuilder.BuildXmlNode();
			parentNode.Add(node);
		}
		else
		{
			// In non-individual mode this builder is used only for its BuildLanguageTags. A
			// Compendium element is always added, and it stays empty when the component has no
			// data.
			var xmlBuilder = new LabelXmlBuilderCompendium(compendiumData, data);
			var node = new XElement("Compendium");
			if (compendiumData.HasData)
			{
				var xmlCompendiumStatement = new XElement("CompendiumStatement");
				xmlCompendiumStatement.AddNodeWithValue("Code", compendiumData.LayoutComponentCode);
				xmlCompendiumStatement.AddNodeWithValue("CompendiumType", compendiumData.CompendiumTypeName);
				xmlCompendiumStatement.Add(xmlBuilder.BuildLanguageTags("Description", compendiumData.Description));

				var xmlCompendiumStatementContent = new XElement(ContentNodeName);
				// The statement is rendered once per language in the print settings. Each pass
				// uses single-language override print settings, so every Translation gets its own
				// text.
				var indexPerLanguageId = compendiumData.PrintSettings.GetIndexPerLanguageId();

				var listLanguages = compendiumData.PrintSettings.GetListLanguages().ToDictionary(x => x.Id);

				foreach (var kvp in indexPerLanguageId)
				{
					var language = listLanguages.GetValueForKey(kvp.Key);

					var xmlCompendiumStatementTranslation = new XElement(Translation);
					xmlCompendiumStatementTranslation.AddNodeWithValue(LanguageCode, language.Code);

					var languagePrintSettings = compendiumData.PrintSettings.CreateOverridePrintSettings(language.Id, new List<int>(), new List<int>());
					var oneLanguageData = compendiumData.GetLayoutComponentDataForLanguageIndex(kvp.Key, indexPerLanguageId, languagePrintSettings);

					var htmlBuilder = new LabelHtmlBuilderCompendium(oneLanguageData as LayoutComponentCompendiumData, data.LayoutSettingsCompendium);
					var htmlContent = htmlBuilder.BuildLabelString().RemoveZws();

					var plainText = htmlContent.GetTextFromHtml();

					xmlCompendiumStatementTranslation.Add(new XElement("Description") { Value = plainText });

					xmlCompendiumStatementContent.Add(xmlCompendiumStatementTranslation);
				}

				xmlCompendiumStatement.Add(xmlCompendiumStatementContent);
				node.Add(xmlCompendiumStatement);
			}

			parentNode.Add(node);
		}
	}

	private void ProcessCombinationComponent(XElement parentNode, LayoutComponentCombinationData combinationData, bool exportAsIndividual)
	{
		var data = _labelDefinition.DataSource.GetLayoutComponent(combinationData.LayoutComponentId);
		if (data == null)
			return;

		if (exportAsIndividual)
		{
			// The combination builder receives GetLayoutComponent so it can resolve the components
			// nested inside the combination.
			var xmlBuilder = new LabelXmlBuilderCombination(combinationData, _labelDefinition.DataSource.GetLayoutComponent, data);

			var node = xmlBuilder.BuildXmlNode();
			parentNode.Add(node);
		}
		else
		{
			// The newer format writes Combination/Content/Text with a Code, a Value holding
			// per-language translations, and a fixed Sequence of "1". The older format writes a
			// single Text element with all languages rendered together.
			if (combinationData.PrintSettings.UseNewXmlFormat)
			{
				var xmlBuilderCombination = new LabelXmlBuilderCombination(combinationData, _labelDefinition.DataSource.GetLayoutComponent, data);
				var node = new XElement(CombinationNodeName);

				if (combinationData.HasData)
				{
					node.AddNodeWithValue("Code", combinationData.Code);
					node.Add(xmlBuilderCombination.BuildLanguageTags("Description", combinationData.Description));

					var xmlCombinationContent = new XElement(ContentNodeName);

					var text = new XElement(TextNodeName);
					text.AddNodeWithValue("Code", combinationData.Code);

					var value = new XElement(ValueNodeName);
					var indexPerLanguageId = combinationData.PrintSettings.GetIndexPerLanguageId();

					var listLanguages = combinationData.PrintSettings.GetListLanguages().ToDictionary(x => x.Id);

					foreach (var kvp in indexPerLanguageId)
					{
						var language = listLanguages.GetValueForKey(kvp.Key);

						var combinationTranslation = new XElement(Translation);
						combinationTranslation.AddNodeWithValue("LanguageCode", language.Code);

						// Each language is rendered from its own single-language copy of the data,
						// taken from the index that the print settings assign to that language.
						var languagePrintSettings = combinationData.PrintSettings.CreateOverridePrintSettings(language.Id, new List<int>(), new List<int>());
						var oneLanguageData = combinationData.GetLayoutComponentDataForLanguageIndex(kvp.Key, indexPerLanguageId, languagePrintSettings);

						var htmlBuilder = new LabelHtmlBuilderCombination(oneLanguageData as LayoutComponentCombinationData, data, _labelDefinition.DataSource.GetLayoutComponent, _labelDefinition.DataSource.GetManualHtml)
						{
							ParseForTotalXml = true
						};

						var htmlContent = htmlBuilder.BuildLabelString().RemoveZws();
						var plainText = htmlContent.GetTextFromHtml();
						plainText = plainText.ReApplyAllergenStyling();

						combinationTranslation.AddNodeWithValue("Description", plainText);

						value.Add(combinationTranslation);
					}

					text.Add(value);
					// The sequence is always "1", because the combination exports exactly one Text
					// entry.
					text.AddNodeWithValue(SequenceNodeName, 1.ToString());

					xmlCombinationContent.Add(text);
					node.Add(xmlCombinationContent);
				}

				parentNode.Add(node);
			}
			else
			{
				var htmlBuilder = new LabelHtmlBuilderCombination(combinationData, data, _labelDefinition.DataSource.GetLayoutComponent, _labelDefinition.DataSource.GetManualHtml)
				{
					ParseForTotalXml = true
				};

				var htmlContent = htmlBuilder.BuildLabelString();
				var plainText = htmlContent.GetTextFromHtml();
				plainText = plainText.ReApplyAllergenStyling();

				var textNode = new XElement(TextNodeName) { Value = plainText };
				parentNode.Add(textNode);
			}
		}
	}

	#endregion

	/// <summary>
	/// This returns override settings for the layout item's fixed language when one is set.
	/// Otherwise it returns the definition's own print settings unchanged.
	/// </summary>
	private Bestmix.Domain.Blobs.Labels.LabelPrintSettings GetPrintSettings(int? fixedOverrideLanguage)
	{
		if (fixedOverrideLanguage.HasValue)
			return _labelDefinition.PrintSettings.CreateOverridePrintSettings(fixedOverrideLanguage.Value, null, null);

		return _labelDefinition.PrintSettings;
	}
}
