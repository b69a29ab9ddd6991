/*
 * Hosts the Basic IDE control as a locked-down WPF script editor that also runs scripts, logs
 * their progress and feeds IntelliSense values to the IDE. Setting Runtime installs sandbox rules
 * and, once the control is loaded, also applies the runtime and its IntelliSense. Execute runs a
 * top-level script. ExecuteNestedScript pushes the caller's Name onto a stack, and OnMacroEnd pops
 * it back, so the stack depth is the nesting level written to the log. The begin, end and error
 * handlers write to Runtime's output log with a shared stopwatch's elapsed time, so Runtime must
 * be set before any script runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Tracking;
using FendaLin.Basic;
using FendaLin.Basic.Classic;

// ReSharper disable
namespace Norrorel.Framework.FendaLin
{
	/// <summary>
	/// The class serves both as an editor and as a script executor through its two interfaces.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class NorrorelScriptFendaLinWpfEditor : BasicIdeCtl, INorrorelScriptEditor, INorrorelFendaLinExecutor
	{
		/// <summary>
		/// WPF calls Runtimechanged only when the new value differs from the old one; the default
		/// is null.
		/// </summary>
		public static readonly DependencyProperty RuntimeProperty = DependencyProperty.Register(
			"Runtime",
			typeof(NorrorelScriptRuntime),
			typeof(NorrorelScriptFendaLinWpfEditor), 
			new PropertyMetadata(null, Runtimechanged));

		/// <summary>
		/// OnInitialized fills this with the control itself.
		/// </summary>
		public static readonly DependencyProperty EditorProperty = DependencyProperty.Register(
			"Editor",
			typeof(INorrorelScriptEditor),
			typeof(NorrorelScriptFendaLinWpfEditor),
			new PropertyMetadata(null));

		/// <summary>
		/// This stopwatch is started in OnBegin and stopped in OnEnd but never reset, so Start
		/// resumes counting and the times include earlier runs on the same instance.
		/// </summary>
		private readonly Stopwatch _sw = new Stopwatch();
		/// <summary>
		/// The stack holds the Name of each enclosing script while a nested script runs; its Count
		/// is the nesting level.
		/// </summary>
		private readonly Stack<string> _macroNameStack = new Stack<string>();

		/// <summary>
		/// Initializes a new instance of the <see cref="NorrorelScriptFendaLinWpfEditor"/>
		/// class using the supplied intellisense values.
		/// </summary>
		public NorrorelScriptFendaLinWpfEditor()
		{
			// These settings cut the IDE down to plain editing: no toolbar, file menu, design
			// mode, multiple sheets, file tools or status bar.
			EditOnly = true;
			ToolbarVisible = false;
			FileMenuVisible = false;
			DesignModeVisible = false;
			MultiSheet = false;
			FileTools = false;
			BlockedKeywords = NorrorelFendaLinConstants.BlockedKeywords;
			// The Guid constructor throws if the app setting is not in GUID format, and then the
			// editor cannot be built.
			Secret = new Guid(Core.ConfigurationAppSettings.Get("FendalinClientCertificateGUID"));
			StatusVisible = false;

			// This first attach uses the default options; Runtimechanged attaches again with
			// ManageConstants.ImportAlias when a runtime arrives.
			AttachToWindow();

			Sandboxed = true;
		}

		/// <summary>
		/// Resets the script editor.
		/// </summary>
		public void Initialize()
		{
		}

		public NorrorelScriptRuntime Runtime
		{
			get { return (NorrorelScriptRuntime)GetValue(RuntimeProperty); }
			set { SetValue(RuntimeProperty, value); }
		}

		private static void Runtimechanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var me = (NorrorelScriptFendaLinWpfEditor)d;
			var value = e.NewValue as NorrorelScriptRuntime;

			// A null runtime returns early, so clearing Runtime keeps the sandbox rules installed
			// by the previous runtime.
			if (value == null)
			{
				return;
			}

			// If the control is not loaded yet, the runtime and IntelliSense are skipped here,
			// while the sandbox rules and the re-attach below still happen.
			if (me.IsLoaded)
			{
				me.ApplyRuntime(value);
				me.ApplyIntellisense(value);
			}

			me.SandboxRules = new NorrorelScriptFendaLinWpfSandboxRules(value.SandboxRules);
			me.AttachToWindow(manageConstant: ManageConstants.ImportAlias);
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// SetCurrentValue changes the value without changing its source, so a binding on
			// Editor stays in place.
			SetCurrentValue(EditorProperty, this);
		}
		/// <summary>
		/// The base handler is not called, so caption changes have no effect here.
		/// </summary>
		protected override void OnCaptionChange(EventArgs e)
		{
		}

		/// <summary>
		/// Raises the OnErrorAlert event.
		/// </summary>
		protected override void OnErrorAlert(EventArgs e)
		{
			base.OnErrorAlert(e);

			Runtime.AppendToOutputLog(Name, Error.Line, GetNestedLevel(), $"ERROR : {Error.Text} ", GetElapsedTime());
		
			HasScriptError = true;
			// The as-cast yields null for any other exception type, and the ?. then passes a null
			// code to the error.
			var exArgs = Error.InnerException as NorrorelException;
			ScriptError = new NorrorelScriptError(Name, Error.Line, exArgs?.Code.Name, Error.Description);
		}

		/// <summary>
		/// Raises the OnBegin event.
		/// </summary>
		protected override void OnBegin(EventArgs e)
		{
			// The stopwatch starts before the base handler, so time spent in the base handler
			// counts too.
			_sw.Start();
			base.OnBegin(e);

			Runtime.AppendToOutputLog(Name, default, GetNestedLevel(), "=> BeginScript '" + Name + "'", GetElapsedTime());
		}

		/// <summary>
		/// Raises the OnEnd event.
		/// </summary>
		protected override void OnEnd(EventArgs e)
		{
			_sw.Stop();
			base.OnEnd(e);

			// Ticks are appended only when the total is below 2 ms: at 1 ms the line gets
			// "(ticks:…)", and at 2 ms it does not.
			Runtime.AppendToOutputLog(Name, default, GetNestedLevel(),
				$"=> EndScript '{Name}' : total elapsed time = {_sw.ElapsedMilliseconds} ms" + 
				((_sw.ElapsedMilliseconds < 2) ? $"  (ticks:{_sw.ElapsedTicks})" : ""), 
				GetElapsedTime());
		}

		/// <summary>
		/// Raises the OnPause event.
		/// </summary>
		protected override void OnPause(EventArgs e)
		{
			base.OnPause(e);
			Pause = false;
		}

		/// <summary>
		/// Raises the OnMacroEnd event.
		/// </summary>
		protected override void OnMacroEnd(MacroEventArgs e)
		{
			// Popping restores the enclosing script's Name when a nested script ends. When the
			// stack is empty, as it is at the end of a top-level script, Name stays as it is.
			if (_macroNameStack.TryPop(out var name))
			{
				Name = name;
			}

			base.OnMacroEnd(e);
		}

		/// <summary>
		/// Execte the supplied script
		/// </summary>
		public List<NorrorelScriptLogLine> Execute(string name, string code)
		{
			// Names left over from an earlier run are dropped, so the top-level script logs at
			// nesting level 0.
			_macroNameStack.Clear();
			
			Name = name;

			this.RunThisCode(name, ref code);

			// ToList copies the log, so entries appended later do not show up in the returned
			// list.
			return Runtime.OutputLog.ToList();
		}

		/// <summary>
		/// Execte the supplied nested script
		/// </summary>
		public void ExecuteNestedScript(string name, string code)
		{
			// For example, while top-level "A" runs nested "B", the stack holds ["A"], the level
			// is 1 and Name is "B"; when B ends, Name goes back to "A".
			_macroNameStack.Push(Name);
			
			Name = name;
			
			this.RunThisCode(name, ref code);
		}		

		/// <summary>
		/// Gets the script nested level.
		/// </summary>
		public int GetNestedLevel()
		{
			return _macroNameStack?.Count ?? 0;
		}

		/// <summary>
		/// Gets the current line number in the script being executed
		/// </summary>
		public int GetCurrentLine()
		{
			try
			{
				var stack = Evaluate("CallersLine(-1)");

				if (String.IsNullOrWhiteSpace(stack) || stack == "\"\"") return 0;

				// The number is the text between the first '#' and the first ']'. For "x#12]" the
				// start is 2 and the length is 2, giving 12. If ']' is missing, the length is
				// clamped to 0, and the method returns 0.
				var indexOfLineP = stack.IndexOf("#") + 1;
				var lineNo = stack.Substring(indexOfLineP, Math.Max(stack.IndexOf("]") - indexOfLineP, 0));

				if (string.IsNullOrWhiteSpace(lineNo)) return 0;

				return Convert.ToInt32(lineNo);
			}
			catch
			{
				// Any exception, including non-numeric text in Convert.ToInt32, gives -1, which
				// keeps failures apart from the 0 returned for blank text.
				return -1;
			}
		}

		public long? GetElapsedTime()
		{
			return _sw.ElapsedMilliseconds;
		}

		/// <summary>
		/// Only OnErrorAlert sets this to true, and Execute does not clear it.
		/// </summary>
		public bool HasScriptError { get; set; } = false;

		public NorrorelScriptError ScriptError { get; set; }
		public Exception InnerException => Error?.InnerException;

		/// <summary>
		/// Validates the contained code and returns a collection of error conditions.
		/// </summary>
		public IEnumerable<NorrorelScriptError> ValidateScript()
		{
			var errors = new List<NorrorelScriptError>();

			// A failed syntax check adds one error from Error's line and description, so the list
			// holds at most one entry.
			var result = SyntaxCheck();

			if (!result)
			{
				errors.Add(new NorrorelScriptError
				{
					LineNumber = Error.Line,
					Description = Error.Description
				});
			}

			return errors;
		}

		private const char IntellisenseValueSeperator = '\t';
		public char GetIntellisenseValueSeperator => IntellisenseValueSeperator;

		public string GetIntellisenseValueString(ICollection<string> values)
		{
			// Each value is quoted and followed by a tab: ["a","b"] becomes "a"<tab>"b"<tab>. An
			// empty collection still yields "" plus a tab.
			return $"\"{string.Join($"\"{IntellisenseValueSeperator}\"", values)}\"{IntellisenseValueSeperator}";
		}

		public void AddIndexerIntellisense(Type type, ICollection<string> values)
		{
			// Indexers are registered as the method "Item", overload 1, parameter 1.
			AddMethodIntellisense(type, "Item", 1, 1, values);
		}

		public void AddIndexerIntellisense(ICollection<Type> types, ICollection<string> values)
		{
			AddMethodIntellisense(types, "Item", 1, 1, values);
		}

		public void AddMethodIntellisense(Type type, string methodName, ICollection<string> values)
		{
			AddMethodIntellisense(type, methodName, 1, 1, values);
		}

		public void AddMethodIntellisense(ICollection<Type> types, string methodName, ICollection<string> values)
		{
			AddMethodIntellisense(types, methodName, 1, 1, values);
		}

		public void AddMethodIntellisense(Type type, string methodName, string values)
		{
			AddMethodIntellisense(type, methodName, 1, 1, values);
		}

		public void AddMethodIntellisense(Type type, string methodName, int overloadNumber, int parameterNumber, ICollection<string> values)
		{
			AddMethodIntellisense(type, methodName, overloadNumber, parameterNumber, GetIntellisenseValueString(values));
		}

		public void AddMethodIntellisense(ICollection<Type> types, string methodName, int overloadNumber, int parameterNumber, ICollection<string> values)
		{
			// Nothing is registered unless both collections are non-empty; the value string is
			// built once and shared by every type.
			if (values.Any() && types.Any())
			{
				var valueString = GetIntellisenseValueString(values);
				types.ForEach(x => AddMethodIntellisense(x, methodName, overloadNumber, parameterNumber, valueString));
			}
		}

		/// <summary>
		/// Method Names may have a special syntax to identify overloaded methods and calling parameters:
		/// » AddIsntellisense(typeof(Type X), "Xxx#1@1") => intellisense on the Xxx function, 1st signature, 1st parameter
		/// » AddIsntellisense(typeof(Type X), "Xxx#2@3") => intellisense on the Xxx function, 2nd signature, 3rd parameter
		/// </summary>
		/// <param name="type">The Type owner of the method</param>
		/// <param name="methodName">The Method name</param>
		/// <param name="overloadNumber">The overload number</param>
		/// <param name="parameterNumber">The parameter number</param>
		/// <param name="values">The values for the intellisense</param>
		public void AddMethodIntellisense(Type type, string methodName, int overloadNumber, int parameterNumber, string values)
		{
			if (values.IsNotNullOrEmpty() && type != null)
			{
				// For example, typeof(string), "Substring", 2, 1 gives the key
				// "System.String.Substring#2@1".
				var methodKey = $"{type.FullName}.{methodName}#{overloadNumber}@{parameterNumber}";
				Query("CustomAutoInfo", methodKey, values);
			}
		}


		public INorrorelScriptEditor Editor
		{
			get { return (INorrorelScriptEditor)GetValue(EditorProperty); }
			set { SetValue(EditorProperty, value); }
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public void InsertCodeSnippet(string codeSnippet)
		{
			// Focus comes first so that the simulated paste lands in this control.
			Focus();
			
			string? clip = null;
			try
			{
				// If reading the clipboard fails, clip stays null and the old clipboard text is
				// not restored later.
				clip = System.Windows.Clipboard.GetText();
			}
			catch
			{
				// ignored
			}
			
			try
			{
				System.Windows.Clipboard.SetText(codeSnippet, TextDataFormat.Text);

				// Verify clipboard content before paste
				string check = System.Windows.Clipboard.GetText(TextDataFormat.Text);
				// A mismatch after the round trip throws, which sends control to the direct insert
				// below.
				if (check != codeSnippet)
				{
					throw new InvalidOperationException();
				}

				// SendWait sends Ctrl+V and waits for it to be processed.
				System.Windows.Forms.SendKeys.SendWait("^{v}");

				// Required: give paste time to execute
				System.Threading.Thread.Sleep(100);
			}
			catch
			{
				// The fallback inserts the snippet at the caret and moves the caret past it: with
				// SelStart 5 and a 4-character snippet, the caret ends at 9.
				int pos = SelStart;
				Code = Code.Insert(pos, codeSnippet);
				SelStart = pos + codeSnippet.Length;
			}

			// Restore clipboard content
			try
			{
				// Failures while restoring the clipboard are swallowed.
				if (clip != null)
				{
					System.Windows.Clipboard.SetText(clip);
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// This does nothing in this class.
		/// </summary>
		public void EnableTracingIfRequired()
		{ }
	}
}
