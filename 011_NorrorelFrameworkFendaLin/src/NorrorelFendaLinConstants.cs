/*
 * Shared settings for the script editor: the keywords it blocks, a script header line and a fixed
 * GUID value. All members are static fields that other code reads directly; the editor's
 * constructor copies BlockedKeywords into the IDE control.
 */
using System;
using System.ComponentModel;

// ReSharper disable InconsistentNaming

namespace Norrorel.Framework.FendaLin
{
	/// <summary>
	/// EditorBrowsable(Never) keeps the class out of IntelliSense member lists in code editors, but
	/// code can still use it.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class NorrorelFendaLinConstants
	{
		/// <summary>
		/// Every member is static, so an instance created here carries no state of its own.
		/// </summary>
		public NorrorelFendaLinConstants()
		{
		}

		/// <summary>
		/// Keywords are separated by single spaces, so each space-delimited token counts as one
		/// entry. The WPF editor assigns this whole string to its BlockedKeywords property when it
		/// is built. A keyword added here must be separated from its neighbours by a space, or it
		/// merges with them into one token.
		/// </summary>
		public static string BlockedKeywords = "EntryPoint LoadModule Optimizer Project " +
												"ReferenceProject Attribute Class Module Code " +
												"Module Declare Delegate Enum Imports Module " +
												"~Object Module Option Private Public Static " +
												"Structure WithEvents Any PortInt Huge_ ErrObject " +
												"AddHandler CallByName MacroCheck MacroCheckThis " +
												"MacroRun MacroRunThis ModuleLoad ModuleLoadThis " +
												"RaiseEvent RemoveHandler Stop Err Error " +
												"ErrorToString Throw Try Using CObj CType " +
												"CVErr CHuge DirectCast TryCast IsDBNull IsReference " +
												"IsObject SystemTypeName TypeName VarType VbTypeName " +
												"Win16 Win32 Win64 CreateObject GetModuleInstance " +
												"GetObject Me With DDEExecute DDEInitiate DDEPoke " +
												"DDERequest DDETerminate DDETerminateAll DeleteSetting " +
												"GetAllSettings GetSetting SaveSetting Dialog " +
												"GetFilePath InputBox ShowPopupMenu DialogFunc " +
												"DlgControlId DlgCount DlgEnable DlgEnd DlgFocus " +
												"DlgListBoxArray DlgName DlgNumber DlgSetPicture " +
												"DlgText DlgType DlgValue DlgVisible Dialog " +
												"CancelButton CheckBox ComboBox DropListBox GroupBox " +
												"ListBox MultiListBox OKButton OptionButton OptionGroup " +
												"Picture PushButton Text TextBox ChDir ChDrive CurDir " +
												"Dir EOF FileAttr FileClose FileCopy FileDateTime " +
												"FileLen FileOpen FreeFile Get GetAttr Input InputString " +
												"Kill Line Input LineInput Loc Lock LOF MkDir Print " +
												"PrintLine Put Reset Rename RmDir Seek Seek SetAttr " +
												"Unlock Write WriteLine AboutFendaLinBasic AppActivate " +
												"Assign Attribute Beep CallersSymbol Choose Clipboard " +
												"Command Decode64 Decode64B Decrypt64 Decrypt64B " +
												"Debug.Print DoEvents Encode64 Encode64B Encrypt64 " +
												"Encrypt64B Environ Eval GetLocale KeyName MacroDir " +
												"QBColor RGB SendKeys SetLocale Shell Wait New TypeOf " +
												"GetType AddressOf OpenAccess OpenMode OpenShare " +
												"VbColors Timer";

		/// <summary>
		/// A single line that starts with an apostrophe and holds a #Language directive, kept as
		/// ready-made text for a script header.
		/// </summary>
		public static string ScriptInitializer = "'#Language \"WWB.NET/5+\"";
		/// <summary>
		/// Built from a fixed GUID literal once, when the type is first used.
		/// </summary>
		public static Guid DevNullGuid = new Guid("00000000-0000-0000-0000-000000000000");
	}
}
