// Stands in for the lp_solve 5.5 .NET binding (namespace lpsolve): P/Invoke declarations of the lp_solve C API
// (lp_lib.h) that Solver_lpsolve55 calls; the native library liblpsolve55.so / lpsolve55.dll does the solving.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace lpsolve
{
    /// <summary>
    /// Row types of lp_solve (ROWTYPE_EMPTY, ROWTYPE_LE, ROWTYPE_GE, ROWTYPE_EQ in lp_lib.h).
    /// </summary>
    public enum lpsolve_constr_types
    {
        FR = 0,
        LE = 1,
        GE = 2,
        EQ = 3
    }

    /// <summary>
    /// Return values of solve() (lp_lib.h, "Solver status values").
    /// </summary>
    public enum lpsolve_return
    {
        UNKNOWNERROR = -5,
        DATAIGNORED = -4,
        NOBFP = -3,
        NOMEMORY = -2,
        NOTRUN = -1,
        OPTIMAL = 0,
        SUBOPTIMAL = 1,
        INFEASIBLE = 2,
        UNBOUNDED = 3,
        DEGENERATE = 4,
        NUMFAILURE = 5,
        USERABORT = 6,
        TIMEOUT = 7,
        RUNNING = 8,
        PRESOLVED = 9
    }

    /// <summary>
    /// lp_solve functions. MYBOOL (unsigned char) comes back as a byte: 0 is FALSE.
    /// </summary>
    public static class NativeMethods
    {
        private const string lpsolveDll = "lpsolve55";

        /// <summary>
        /// Debian's lp-solve package puts the library in /usr/lib/lp_solve, which is not on the loader's path.
        /// </summary>
        private const string DebianLibraryPath = "/usr/lib/lp_solve/liblpsolve55.so";

        [ModuleInitializer]
        internal static void RegisterResolver()
        {
            NativeLibrary.SetDllImportResolver(typeof(NativeMethods).Assembly, Resolve);
        }

        private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (libraryName != lpsolveDll)
                return IntPtr.Zero;
            if (NativeLibrary.TryLoad(libraryName, assembly, searchPath, out var handle))
                return handle;
            if (File.Exists(DebianLibraryPath) && NativeLibrary.TryLoad(DebianLibraryPath, out handle))
                return handle;
            return IntPtr.Zero;
        }

        [DllImport(lpsolveDll)]
        public static extern IntPtr make_lp(int rows, int columns);

        [DllImport(lpsolveDll)]
        public static extern void delete_lp(IntPtr lp);

        [DllImport(lpsolveDll)]
        public static extern void lp_solve_version(ref int majorversion, ref int minorversion, ref int release, ref int build);

        [DllImport(lpsolveDll)]
        public static extern double get_infinite(IntPtr lp);

        [DllImport(lpsolveDll)]
        public static extern void set_verbose(IntPtr lp, int verbose);

        [DllImport(lpsolveDll)]
        public static extern byte read_params(IntPtr lp, [MarshalAs(UnmanagedType.LPStr)] string filename, [MarshalAs(UnmanagedType.LPStr)] string options);

        [DllImport(lpsolveDll)]
        public static extern void set_mip_gap(IntPtr lp, byte absolute, double mip_gap);

        /// <summary>
        /// sectimeout is a C long (nint: 64 bits on Linux; the low half on Windows x64).
        /// </summary>
        [DllImport(lpsolveDll)]
        public static extern void set_timeout(IntPtr lp, nint sectimeout);

        [DllImport(lpsolveDll)]
        public static extern byte add_columnex(IntPtr lp, int count, double[] column, int[] rowno);

        [DllImport(lpsolveDll)]
        public static extern byte set_col_name(IntPtr lp, int colnr, [MarshalAs(UnmanagedType.LPStr)] string new_name);

        [DllImport(lpsolveDll)]
        public static extern int get_Ncolumns(IntPtr lp);

        [DllImport(lpsolveDll)]
        public static extern byte set_lowbo(IntPtr lp, int colnr, double value);

        [DllImport(lpsolveDll)]
        public static extern byte set_upbo(IntPtr lp, int colnr, double value);

        [DllImport(lpsolveDll)]
        public static extern byte set_bounds(IntPtr lp, int colnr, double lower, double upper);

        [DllImport(lpsolveDll)]
        public static extern byte set_int(IntPtr lp, int colnr, byte must_be_int);

        [DllImport(lpsolveDll)]
        public static extern byte set_semicont(IntPtr lp, int colnr, byte must_be_sc);

        /// <summary>
        /// row holds 1 + columns values; element 0 is not used.
        /// </summary>
        [DllImport(lpsolveDll)]
        public static extern byte add_constraint(IntPtr lp, double[] row, lpsolve_constr_types constr_type, double rh);

        [DllImport(lpsolveDll, EntryPoint = "del_constraint")]
        private static extern byte del_constraint_native(IntPtr lp, int rownr);

        /// <summary>
        /// Debian's lp_solve 5.5.2.5 keeps the row-name hash list's last item pointing at the freed name when the
        /// last named row is deleted, and the next set_row_name writes through it (valgrind: invalid write in puthash
        /// after drophash). Renaming a named row rebuilds that list, so row 1 is renamed and named back.
        /// </summary>
        public static byte del_constraint(IntPtr lp, int rownr)
        {
            var deleted = del_constraint_native(lp, rownr);
            if (deleted != 0 && get_Nrows(lp) > 0)
            {
                var name = Marshal.PtrToStringAnsi(get_row_name(lp, 1));
                set_row_name(lp, 1, name + "~");
                set_row_name(lp, 1, name);
            }
            return deleted;
        }

        [DllImport(lpsolveDll)]
        public static extern int get_Nrows(IntPtr lp);

        [DllImport(lpsolveDll)]
        public static extern IntPtr get_row_name(IntPtr lp, int rownr);

        [DllImport(lpsolveDll)]
        public static extern byte set_row_name(IntPtr lp, int rownr, [MarshalAs(UnmanagedType.LPStr)] string new_name);

        [DllImport(lpsolveDll)]
        public static extern byte set_constr_type(IntPtr lp, int rownr, lpsolve_constr_types con_type);

        [DllImport(lpsolveDll)]
        public static extern byte set_rh(IntPtr lp, int rownr, double value);

        [DllImport(lpsolveDll)]
        public static extern byte set_rh_range(IntPtr lp, int rownr, double deltavalue);

        [DllImport(lpsolveDll)]
        public static extern byte set_mat(IntPtr lp, int rownr, int colnr, double value);

        [DllImport(lpsolveDll)]
        public static extern int get_rowex(IntPtr lp, int rownr, [In, Out] double[] row, [In, Out] int[] colno);

        /// <summary>
        /// row holds 1 + columns values; element 0 is not used.
        /// </summary>
        [DllImport(lpsolveDll)]
        public static extern byte set_obj_fn(IntPtr lp, double[] row);

        [DllImport(lpsolveDll)]
        public static extern byte set_obj(IntPtr lp, int colnr, double value);

        [DllImport(lpsolveDll)]
        public static extern void set_minim(IntPtr lp);

        [DllImport(lpsolveDll)]
        public static extern void set_maxim(IntPtr lp);

        [DllImport(lpsolveDll)]
        public static extern lpsolve_return solve(IntPtr lp);

        [DllImport(lpsolveDll)]
        public static extern double get_objective(IntPtr lp);

        /// <summary>
        /// index 0 is the objective, 1..rows the rows, rows + 1.. the columns.
        /// </summary>
        [DllImport(lpsolveDll)]
        public static extern double get_var_primalresult(IntPtr lp, int index);

        /// <summary>
        /// Any of the arrays may be null; each filled one holds one value per column.
        /// </summary>
        [DllImport(lpsolveDll)]
        public static extern byte get_sensitivity_objex(IntPtr lp, [In, Out] double[] objfrom, [In, Out] double[] objtill, [In, Out] double[] objfromvalue, [In, Out] double[] objtillvalue);

        [DllImport(lpsolveDll)]
        public static extern byte get_sensitivity_rhs(IntPtr lp, [In, Out] double[] duals, [In, Out] double[] dualsfrom, [In, Out] double[] dualstill);

        /// <summary>
        /// rc holds 1 + rows + columns values; element 0 is not used.
        /// </summary>
        [DllImport(lpsolveDll)]
        public static extern byte get_dual_solution(IntPtr lp, [In, Out] double[] rc);

        [DllImport(lpsolveDll)]
        public static extern byte write_lp(IntPtr lp, [MarshalAs(UnmanagedType.LPStr)] string filename);

        [DllImport(lpsolveDll)]
        public static extern byte write_mps(IntPtr lp, [MarshalAs(UnmanagedType.LPStr)] string filename);
    }
}
