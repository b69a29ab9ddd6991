using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Dynamic;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace FendaLin.Basic {
[System.Runtime.InteropServices.ComVisible(true)]
public class NetDef : INetDef, INetCore {

	public string RuntimeVersion {
		get {
			return typeof(INetDef).Assembly.ImageRuntimeVersion;
		}
	}

} // class NetDef


/// <summary>
///     This class allows arrays to be accessed from VBA or other Dynamic languages without losing their wrapped type.
/// </summary>
internal class _DynamicArray : DynamicObject, IEnumerable {

	NetFactory factory_ = null;
	object[] values_ = null;

	public _DynamicArray(NetFactory factory, object[] Values) {
		factory_ = factory;
		values_ = Values;
	}

	internal object[] Values {
		get { return values_; }
	}

	public object this[int index] {
		get { return values_[index]; }
		set { values_[index] = value; }
	}

	public override bool TryConvert(ConvertBinder binder, out object result) {

		// A request for System.Array or a compatible array type hands back the same underlying
		// array, not a copy.
		if (binder.Type == typeof(System.Array)) {
			result = values_;
			return true;
		} else if (values_.GetType().IsAssignableFrom(binder.Type)) {

            //
            //  This will automatically convert to our internal generic array type (such as Object[] for VBScript)
            //  if no specific array type is specifieds, such as String[].  There
			//  may be a way to deal with this by making it more explicit, with an actual Array type (object[]) - although
			//  VBScript doesn't accept that.
			//
			//  binder.Type is FendaLin.Basic.$String972[] in the below, when executed from VBScript:
			//
			//  Dim x : Set x = dnet.type( "System.Diagnostics.Process" ).GetProcessesByName( "cmd" )
			//
			result = values_;
            return true;
		} else {
			return base.TryConvert(binder, out result);
		}

	}
	
	public int Length {
		get {
			return values_.Length;
		}
	}

	public override string ToString() {
		return values_?.ToString() ?? "";
	}

	public IEnumerator GetEnumerator() {
		return values_.GetEnumerator();
	}

	public static implicit operator Array(_DynamicArray obj) {
        return obj.values_;
    }

    public static implicit operator object[](_DynamicArray obj) {
		return obj.values_;
	}

} // class _DynamicArray


/// <summary>
///     This class allows names to be assigned to arrays and used in dynamic languages such as VBScript.
/// </summary>
internal class _DynamicStructure : DynamicObject {

	NetFactory factory_;
	Dictionary<string, object> dict_ = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

	public _DynamicStructure(NetFactory factory, string names, object[] Values) {

		factory_ = factory;
		// Names are split on single spaces. More names than values throws, and extra values are
		// ignored.
		string[] nameList = names.Split(' ');

		for (int i = 0; i < nameList.Length; i++) {
			dict_[nameList[i]] = Values[i];
		}

	}
	public _DynamicStructure(NetFactory factory, IDictionary<string, object> dict) {

		factory_ = factory;
		foreach (var kvp in dict) {
			dict_[kvp.Key] = kvp.Value;
		}

    }

    public override IEnumerable<string> GetDynamicMemberNames() {
        return dict_.Keys;
    }

	private string GetName(object[] indexes) {
		if (indexes.Length == 1) {
			// Only a single index is used as a key. Any other count yields null, so gets return
			// null and sets are dropped.
			return indexes[0].ToString();
		} else {
			return null;
		}
	}

	private object GetValue(string name) {

		object value=null;

		if (!String.IsNullOrEmpty(name)) {
			dict_.TryGetValue(name, out value);
		}

		return value;
	}

	private void SetValue(string name, object value) {

		if (!String.IsNullOrEmpty(name)) {
			dict_[name] = value;
		}

	}
	public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result) {	
		// Always reports success, so unknown names read as null instead of raising a binder error.
		result = GetValue(GetName(indexes));
		return true;
	}

	public override bool TryGetMember(GetMemberBinder binder, out object result) {
		result = GetValue(binder.Name);
		return true;
	}

	public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value) {
		SetValue(GetName(indexes), value);
		return true;
	}

	public override bool TrySetMember(SetMemberBinder binder, object value) {
		SetValue(binder.Name, value);
		return true;
	}

	public override string ToString() {
		StringBuilder builder = new StringBuilder();
		builder.Append("{");
		foreach (string key in dict_.Keys) {
			if (builder.Length > 1) {
				builder.Append(", ");
			}
			builder.Append(key);
			builder.Append("=");
			object value= dict_[key];
			builder.Append( (value==null ? "null" : value.ToString()) );
		}
		builder.Append("}");
		return builder.ToString();
	}

} // class _DynamicStructure

internal class _AssemblyLoadContextCache {
    private NetFactory factory_;
    private WeakReference alc_wr_;
    private AssemblyLoadContext.ContextualReflectionScope alc_crs_;

    public bool IsALC(AssemblyLoadContext alc) {
        // Only events from the context this cache was built for are handled. The weak reference
        // lets that context be collected.
        return alc_wr_.IsAlive && alc == alc_wr_.Target;
    }

    // byname_ and bypath_ cached loaded assemblies.  Need to clear out at detach time.
    private Dictionary<string, Assembly> byname_ = new();
    private Dictionary<string, Assembly> bypath_ = new();

    private readonly List<string> reference_dirs_ = new List<string>();

    public _AssemblyLoadContextCache(NetFactory factory, AssemblyLoadContext alc) {
        factory_ = factory;
        alc_wr_ = new WeakReference(alc, true);
        alc.Resolving += Alc_Resolving;
        // The contextual reflection scope stays open until Detach disposes it.
        alc_crs_ = alc.EnterContextualReflection();
        string AppDir = factory_.DesktopAppDir;
        reference_dirs_.Add(AppDir);

        // Microsoft Host Framework Setup
        reference_dirs_.Add(AppDir.Replace(@"\Microsoft.WindowsDesktop.App\", @"\Microsoft.NETCore.App\"));
        reference_dirs_.Add(AppDir.Replace(@"\Microsoft.WindowsDesktop.App\", @"\Microsoft.AspNetCore.App\"));

    }

    private Assembly Alc_Resolving(AssemblyLoadContext alc, AssemblyName an) {

        Assembly assembly = null;
        if (IsALC(alc)) {

            // handle Microsoft.ROSLyn dependencies,
            //  e.g., System.Reflection.Metadata, Version=1.6.1.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a, processorArchitecture=MSIL
            string name = an.FullName;
            // Drops the processor-architecture suffix so the name matches the FullName keys stored
            // by LoadAssembly.
            int idx = name.IndexOf(", processorArchitecture=");
            if (idx != -1) {
                name = name.Substring(0, idx);
            }
            byname_.TryGetValue(name, out assembly);
            if (assembly == null) {

                // Using sneaky method, we look at the root type that is being loaded, to see where it's being loaded from 
                //  and take that as the default search spot for any missing assemblies.
                idx = name.IndexOf(',');   // cut off the version number, etc., because we've already tried the fullname above and failed.
                if (idx != -1) {
                    name = name.Substring(0, idx);
                    string BaseLocation = factory_.GetResolvingTypeFor?.Location;
                    if (!String.IsNullOrEmpty(BaseLocation)) {
                        BaseLocation = Path.GetDirectoryName(BaseLocation);
                        return LoadAssembly(alc, BaseLocation + @"\" + name + ".dll");
                    }

                    foreach (string refdir in reference_dirs_) {
                        assembly = LoadAssembly(alc, refdir + @"\" + name + ".dll");
                        if (assembly != null) {
                            break;
                        }
                    }
                }

            }

        }
        return assembly;

    }

    public void Clear() {
        byname_.Clear();
        bypath_.Clear();
    }

    public void Detach() {
        if (factory_ != null) {
            Clear();
            var alc = alc_wr_.IsAlive ? (alc_wr_.Target as AssemblyLoadContext) : null;
            if (alc != null) {
                alc.Resolving -= Alc_Resolving;
            }
            // The scope is disposed even after the context is gone. Detach runs only once, because
            // factory_ is nulled.
            alc_crs_.Dispose();
            factory_ = null;
        }

    }

    public Assembly LoadAssembly(AssemblyLoadContext alc, string path) {
        Assembly assembly = null;
        if (!bypath_.TryGetValue(path, out assembly)) {
            if (File.Exists(path)) {
                using (alc.EnterContextualReflection()) {
                    assembly = alc.LoadFromAssemblyPath(path);
                }
                if (assembly != null) {
                    bypath_.Add(path, assembly);
                    // Add throws if another path already loaded an assembly with the same full
                    // name.
                    byname_.Add(assembly.FullName, assembly);
                }
            }
        }
        return assembly;
    }

}   // class _AssemblyLoadContextCache




internal class _ImportDefs {

    public List<string> Aliases { get { return aliases_; } }
    public List<string> Imps { get { return imps_; } }

    List<string> imps_ = new List<string>();
    List<string> aliases_ = new List<string>();
    Dictionary<string, string> revaliases_;

    /// <summary>
    /// Construct an ImportDefs object with an initial set of imports and aliases
    /// </summary>
    /// <param name="Imports">Import list in the form "ns1.ns2.(...)nsn(,[alias1=]ns1.ns2.(...)nsn)*" where items in braces denote optional parts of the syntax.</param>
    /// <param name="AddDefault">Whether or not to add the global namespace (fully qualified names) to the search path by default</param>
    public _ImportDefs(string Imports="", bool AddDefault=false) {

        AddMultiple(Imports);
        if (AddDefault) {
            this.AddDefault();
        }

    }

    /// <summary>
    /// Form an import list consisting of the list of items in one list, with a possibly different suffix appended to each one
    /// </summary>
    public _ImportDefs(_ImportDefs importdefs, string suffix) {

        for (int i = 0; i < importdefs.imps_.Count; i++) {

            if (String.IsNullOrEmpty(importdefs.imps_[i])) {
                Add(suffix);
            } else {
                Add(importdefs.imps_[i] + "." + suffix);
            }

        }

    }

    /// <summary>
    /// Accept a multi-line string in import form and add all of the import/alias items to the list
    /// </summary>
    /// <param name="Imports">Import list in the form "ns1.ns2.(...)nsn\r\n[alias1=]ns1.ns2.(...)nsn\r\n(...)"</param>
    void AddMultiple(string Imports) {

        if (!String.IsNullOrEmpty(Imports)) {
            string[] items = Imports.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            if (items.Length != 0) {
                foreach (string item in items) {
                    Add(item);
                }
            }
        }

    }

    /// <summary>
    /// Add a single import entry to the list, which may include an alias
    /// </summary>
    /// <param name="import">Import entry in the form "[alias=]ns1.ns2.(...)nsn"</param>
    public void Add(string import) {

        if (!String.IsNullOrEmpty(import)) {
            if (IsAnAlias(import)) {
                // Add it to the aliases collection (if not already there)
                if (!(aliases_.Contains(import))) {
                    aliases_.Add(import);
                    revaliases_ = null;
                }
            } else {
                // Add it to the import collection (if not already there)
                if (Imps.Exists((value) => String.Compare(value, import, true) == 0)==false) {
                    if (!(imps_.Contains(import))) {
                        imps_.Add(import);
                    }
                }
            }

        }

    }

    public void Add(_ImportDefs importdefs) {
        AddMultiple(importdefs.AsString());
        // Reverse aliases are rebuilt on the next UseAlias call.
        revaliases_ = null;
    }

    public void AddDefault() {
        // The empty entry stands for the global namespace. It is skipped by AsString and UseAlias,
        // and the copy constructor turns it into just the suffix.
        imps_.Add("");
    }

    public void Clear() {
        imps_.Clear();
        aliases_.Clear();
        revaliases_ = null;
    }

    public string UseAlias(ICOMCallback comcallback, string name) {

        if (String.IsNullOrEmpty(name)) {
            return name;
        }

        string min_name = name;

        //
        // Use imported namespaces to attempt to shorten the type name as much as possible
        //
        foreach (string item in imps_) {

            if (!String.IsNullOrEmpty(item)) {

                if (item.Length < name.Length) {
                    if (String.Compare(name.Substring(0, item.Length + 1), item + ".", true) == 0) {
                        string tmp = name.Substring(item.Length + 1);
                        if (!String.IsNullOrEmpty(tmp)) {
                            // A shortened name is used only when the callback does not report it
                            // as a COM type.
                            if (tmp.Length < min_name.Length && !comcallback.IsComType(tmp) ) { // if type doesn't exist, dnet.AddAssembly won't find it
                                min_name = tmp;
                            }
                        }
                    }
                }

            }

        }

        // A namespace shortening wins, and aliases are not also applied.
        if (min_name.Length < name.Length) {
            return min_name;
        }

        //
        // Use imported aliases
        //

        // Build a table of reverse aliases
        if (revaliases_ == null) {
            revaliases_ = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string item in aliases_) {
                string[] toks = item.Split('=');
                // Each alias is "alias=target", keyed by target. The first alias for a target
                // wins.
                if (toks.Length >= 2 & !revaliases_.ContainsKey(toks[1])) {      // no-op if key already exists
                    revaliases_.Add(toks[1], toks[0]);
                }
            }
        }

        // optimization:
        string tmpname = name;
        // Tries the whole name, then successively shorter dotted prefixes. For A.B.C with alias
        // X=A.B, the result is X.C.
        int start = name.Length;
        do {
            tmpname = tmpname.Substring(0, start);
            string value = null;
            if (revaliases_.TryGetValue(tmpname, out value)) {
                name = value + name.Substring(start);
                break;
            } else {
                start = tmpname.LastIndexOf('.', start - 1);
            }
        } while (start != -1);

        return name;
    }

    public override string ToString() {
        return AsString("Imports ");
    }

    string AsString(string prefix=null) {

        StringBuilder builder = new StringBuilder();

        // List the namespace imports first.  Easier to read this way.
        foreach (List<string> list in new List<string>[] { imps_, aliases_ }) {
            foreach (string item in list) {
                if (!String.IsNullOrEmpty(item)) {
                    builder.AppendLine(prefix + item);
                }
            }
        }

        return builder.ToString();
    }

    static bool IsAnAlias(string import) {
        // An alias has the form "name=value" wher name is a word (may not contain periods) and value is an import string.
        return (import.Contains("=") && !import.Contains("[")); // namespaces can't have a [ 
    }

} // class _ImportDefs





//
// Used to hold a module name / line / offset match result combo
//

internal class _MappedLocation {

    private readonly string macro_name_;
    private readonly int line_, visible_line_, offset_;
    public string _MacroName { get { return macro_name_; } }
    public int _Line { get { return line_; } }
    public int _VisibleLine { get { return visible_line_; } }
    public int _Offset { get { return offset_; } }

    public _MappedLocation(string macroname, int line, int visible_line, int offset)
    {
        macro_name_ = macroname;
        line_ = line;
        visible_line_ = visible_line;
        offset_ = offset;
    }

}

//
// Used to hold hollow line start table
//

internal class _LineMap {
    int[] line_starts_;
    int line_hint_;

    public _LineMap(int[] line_starts) {
        line_starts_ = line_starts;
    }

    public int _Lookup(int index)
    {
        int left, right;
        int line_hint = line_hint_;

        left = 0;
        right = line_starts_.Length - 1;

        while (left <= right) {
            int diff = index - line_starts_[line_hint];
            // A hit is an index at a line start or strictly before the next start. The last
            // candidate has no next start to read, so it is reached through the final branch,
            // which returns it for any index past its start.
            if (diff == 0 || (diff > 0 && line_hint < right && index < line_starts_[line_hint + 1])) {
                line_hint_ = line_hint;
                return line_hint;
            } else if (diff < 0) {
                right = line_hint - 1;
            } else if (line_hint != right) {
                left = line_hint + 1;
            } else {
                // The index lies past the start of the rightmost candidate with no later start to
                // bound it, so it belongs to that last line.
                line_hint_ = right;
                return right;
            }
            line_hint = (left + right) / 2;
        }
        // Reached when the index precedes the first line start.
        return -1;
    }

    public int _Start(int line)
    {
        // Entry 0 is never handed out, so valid lines run from 1 to Length - 1 and anything else
        // gives -1.
        if (line < 1 || line >= line_starts_.Length)
            return -1;

        return line_starts_[line];
    }

} // class _LineMap

//
// Used to hold VB<->VBFake index map
//

internal class _VbIndexMap {
    int[] vb_index_map_;
    _LineMap vb_line_map_;
    int vb_index_hint_;
    /// <summary>
    /// vb_index_map_ is a flat array of triples: script start, generated start, span. Entries must
    /// be ascending by script start for _Lookup.
    /// </summary>
    const int step = 3;

    int _vb_first(int index) { return vb_index_map_[index + 0]; }
    int _first(int index) { return vb_index_map_[index + 1]; }
    int _span(int index) { return vb_index_map_[index + 2]; }
    /// <summary>
    /// Carries the offset inside a segment over to the generated side. For a triple (10, 40, 5),
    /// script index 12 maps to 12 - 10 + 40 = 42.
    /// </summary>
    int _index(int index, int vb_index) { return vb_index - _vb_first(index) + _first(index); }

    public _VbIndexMap(int[] index_map, _LineMap line_map) {
        vb_index_map_ = index_map;
        vb_line_map_ = line_map;
    }

    public string ApplyReverseEdits(string vb_source)
    {
        // Keyed by generated start, so script segments come out in generated-source order. A
        // repeated generated start keeps only the last triple.
        SortedDictionary<int, int> flat_map = new SortedDictionary<int, int>();
        int index;

        for (index = 0; index < vb_index_map_.Length; index += step) {
            flat_map[_first(index)] = index;
        }

        StringBuilder sb = new StringBuilder();
        foreach (int item in flat_map.Values) {
            sb.Append(vb_source.Substring(_vb_first(item), _span(item)));
        }

        return sb.ToString();
    }

    public int _Lookup(int vb_index)
    {
        int left, right;
        int vb_index_hint = vb_index_hint_;

        left = 0;
        right = vb_index_map_.Length - step;

        while (left <= right) {
            int diff = vb_index - _vb_first(vb_index_hint);
            if (diff == 0) {
                vb_index_hint_ = vb_index_hint;
                return _index(vb_index_hint, vb_index);
            } else if (diff > 0) {
                // Inside the span of the probed segment, so it maps straight across.
                if (diff < _span(vb_index_hint)) {
                    vb_index_hint_ = vb_index_hint;
                    return _index(vb_index_hint, vb_index);
                } else if (vb_index_hint == right ||
                    vb_index < _vb_first(vb_index_hint + step)) {
                    vb_index_hint_ = vb_index_hint;
                    return -1;
                }
            }
            if (diff < 0) {
                right = vb_index_hint - step;
            } else {
                left = vb_index_hint + step;
            }
            // Divides the sum by 2 * step and then multiplies by step, keeping the midpoint on a
            // triple start. With left 0 and right 12, (0 + 12) / 6 * 3 = 6.
            vb_index_hint = ((left + right) / 6) * step;
        }
        return -1;
    }

    public int _MapIndex(int vb_line, int vb_offset) {
        int vb_index;

        vb_index = vb_line_map_._Start(vb_line);
        if (vb_index == -1)
            return -1;

        // Line start plus offset gives an absolute script index. The offset is not checked against
        // the line length.
        vb_index += vb_offset;        // add character offset
        return _Lookup(vb_index);
    }

} // class _VbIndexMap

internal class _ModuleInfo : _IModuleInfo {

    private int module_number_;

    public string MacroName { get { return macro_name_; } }

    public int ModuleNumber { get { return module_number_; } }

    private string macro_name_;

    int hidden_lines_;

    _LineMap line_map_;

    _VbIndexMap vb_index_map_;

    public _ModuleInfo(int module_number, string macro_name,
        int hidden_lines, int[] line_starts, int[] vb_line_starts, int[] vb_index_map) {
        module_number_ = module_number;
        macro_name_ = macro_name;

        hidden_lines_ = hidden_lines;
        line_map_ = new _LineMap(line_starts);

        vb_index_map_ = new _VbIndexMap(vb_index_map,new _LineMap(vb_line_starts));
    }

    /// <summary>
    /// Reads the tables from the last __zCreateModuleInfo( call in the generated source. Lines 3 to
    /// 6 after it are hidden lines, line starts, script line starts and the index map, in that
    /// order, each with one trailing character dropped. A missing call or a changed layout throws.
    /// </summary>
    public _ModuleInfo(int module_number, string macro_name, string source) {
        module_number_ = module_number;
        macro_name_ = macro_name;

        string[] toks;
        int ix;

        ix = source.LastIndexOf($"__zCreateModuleInfo(\r\n");
        toks = source.Substring(ix).Split(new string[] { "\r\n" }, StringSplitOptions.None);
        for (ix = 3; ix <= 6; ix++) {
            toks[ix] = toks[ix].Substring(0, toks[ix].Length - 1);
        }
        hidden_lines_ = Int32.Parse(toks[3]);
        line_map_ = new _LineMap(ParseArray(toks[4]));
        vb_index_map_ = new _VbIndexMap(ParseArray(toks[6]), new _LineMap(ParseArray(toks[5])));
    }

    static int[] ParseArray(string s) {
        List<int> list = new List<int>();
        string[] toks;

        // Drops the first and last characters, the enclosing brackets, before splitting on commas.
        // An empty list throws in Int32.Parse.
        toks = s.Substring(1, s.Length - 2).Split(',');
        foreach (string tok in toks) {
            list.Add(Int32.Parse(tok));
        }
        return list.ToArray();
    }

    public string ApplyReverseEdits(string vb_source) {
        return vb_index_map_.ApplyReverseEdits(vb_source);
    }

    /// <summary>
    /// Converts a script line and offset into a generated line and offset, with the hidden-line
    /// count added. When nothing maps, both are zeroed and 0 is returned.
    /// </summary>
    public int MapLocation(ref int Line, ref int Offset) {
        int index;

        index = vb_index_map_._MapIndex(Line, Offset);
        if (index >= 0) {
            Line = line_map_._Lookup(index);
            if (Line != -1) {
                // The offset is taken from the unshifted line before hidden_lines_ is added.
                Offset = index - line_map_._Start(Line);
                Line += hidden_lines_;
                return hidden_lines_;
            }
        }
        Line = 0;
        Offset = 0;

        return 0;
    }
} // class _ModuleInfo


//
//  A wrapper class that allows us to distinguish objects that implement multiple interfaces
//  with potentially conflicting timings
//
class _AmbiguousType {
    public _AmbiguousType() { }

}


} // namespace FendaLin.Basic
