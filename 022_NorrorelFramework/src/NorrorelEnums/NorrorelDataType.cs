/*
 * Enum-style set of data types for values and parameters, each with a translation token. The types
 * marked IsParameterDataType are either numbered 1 to 7 for display or are field lists that name
 * their element type through IsFieldList. Default gives the starting value for ValueDataType, and
 * ToString shows the translated name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.NorrorelEnums
{
	public class NorrorelDataType : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
	{
		[Browsable(false)]
		public NorrorelTranslateToken TranslateToken { get; set; }
		[DefaultTranslation("None")] public static NorrorelDataType None;
		[DefaultTranslation("Password")] public static NorrorelDataType Password;
		[DefaultTranslation("Command")] public static NorrorelDataType Command;

		/// <summary>
		/// Numeric starts the DisplaySequence run from 1 to 7 shared by the plain parameter types;
		/// NumericInt, None, Password, Command, BlobObject, Icon and SecureString have no sequence.
		/// </summary>
		[DefaultTranslation("Numeric")]
		[IsParameterDataType]
		[DisplaySequence(1)]
		public static NorrorelDataType Numeric;

		[DefaultTranslation("Integer")] public static NorrorelDataType NumericInt;

		[DefaultTranslation("Text")]
		[IsParameterDataType]
		[DisplaySequence(2)]
		public static NorrorelDataType Text;

		[DefaultTranslation("Text multilingual")]
		[IsParameterDataType]
		[DisplaySequence(3)]
		public static NorrorelDataType MultiLanguageText;

		[DefaultTranslation("Boolean")]
		[IsParameterDataType]
		[DisplaySequence(4)]
		public static NorrorelDataType Bool;

		[DefaultTranslation("Price")]
		[IsParameterDataType]
		[DisplaySequence(5)]
		public static NorrorelDataType Price;

		[DefaultTranslation("Date")]
		[IsParameterDataType]
		[DisplaySequence(6)]
		public static NorrorelDataType Date;

		[DefaultTranslation("Table")]
		[IsParameterDataType]
		[DisplaySequence(7)]
		public static NorrorelDataType Table;

		/// <summary>
		/// The four field-list types are parameter types without a DisplaySequence; IsFieldList
		/// names the data type of their elements, which is Numeric here.
		/// </summary>
		[DefaultTranslation("Numeric type field list")]
		[IsParameterDataType]
		[IsFieldList("Numeric")]
		public static NorrorelDataType NumericFieldList;

		[DefaultTranslation("Price type field list")]
		[IsParameterDataType]
		[IsFieldList("Price")]
		public static NorrorelDataType PriceFieldList;

		[DefaultTranslation("Text type field list")]
		[IsParameterDataType]
		[IsFieldList("Text")]
		public static NorrorelDataType TextFieldList;

		[DefaultTranslation("Text multilingual type field list")]
		[IsParameterDataType]
		[IsFieldList("MultiLanguageText")]
		public static NorrorelDataType MultiLanguageTextFieldList;

		[DefaultTranslation("Blob object")] public static NorrorelDataType BlobObject;
		[DefaultTranslation("Icon")] public static NorrorelDataType Icon;
		[DefaultTranslation("Secure string")] public static NorrorelDataType SecureString;
		[Browsable(false)]
		public double? DisplaySequence { get; set; }
		[Browsable(false)]
		public bool IsParameterDataType { get; set; }
		[Browsable(false)]
		public bool IsFieldList { get; set; }
		[Browsable(false)]
		public NorrorelDataType ValueDataType { get; set; }
		/// <summary>
		/// Checks ValueDataType, not this value itself. It returns a new MultiLanguageText object
		/// for multilingual text, false for Bool, and null for any other or unset ValueDataType. It
		/// is virtual so subclasses can supply other defaults.
		/// </summary>
		public virtual object Default()
		{
			if (ValueDataType == MultiLanguageText) return new MultiLanguageText();
			if (ValueDataType == Bool) return false;

			return null;
		}
		public static NorrorelDataType GetByName(string name)
		{
			return GetByName<NorrorelDataType>(name);
		}
		public static List<NorrorelDataType> GetAll()
		{
			return GetAll<NorrorelDataType>();
		}
		/// <summary>
		/// Returns the translated name held by TranslateToken, so the current translation is shown
		/// instead of the field name.
		/// </summary>
		public override String ToString()
		{
			return TranslateToken.TokenTranslatedValue;
		}
	}
}
