/*
 * Wraps the SCIP native solver library so that managed code can create a model, add variables and
 * linear, quadratic or nonlinear constraints, solve, and read results back. Callers hold a small
 * integer handle that maps to the native SCIP pointer through a locked dictionary. Each public
 * wrapper first passes C source text to the logger and then calls the matching native entry point,
 * so the log forms a C program that replays the same calls. Native variable and constraint
 * pointers are written in that C text as allvars[i] and allcons[i], where i is their creation
 * order under the handle. SCIPcreate must come first, because it emits the opening brace and the
 * declarations; SCIPfree must come last, because it emits the frees and the closing brace and then
 * closes the logger.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Globalization;

namespace Bestmix.Optimization.Solvers.scip
{
    static class scip
    {
        /// <summary>
        /// Values are marshalled directly as the native return code, so each number must equal the
        /// library's own code; callers compare results against SCIP_OKAY, which is +1, not 0.
        /// </summary>
        public enum SCIP_RETCODE
        {
            SCIP_OKAY = +1, /**< normal termination                         */
            SCIP_ERROR = 0, /**< unspecified error                          */
            SCIP_NOMEMORY = -1, /**< insufficient memory error                  */
            SCIP_READERROR = -2, /**< read error                                 */
            SCIP_WRITEERROR = -3, /**< write error                                */
            SCIP_NOFILE = -4, /**< file not found error                       */
            SCIP_FILECREATEERROR = -5, /**< cannot create file                         */
            SCIP_LPERROR = -6, /**< error in LP solver                         */
            SCIP_NOPROBLEM = -7, /**< no problem exists                          */
            SCIP_INVALIDCALL = -8, /**< method cannot be called at this time
                                                in solution process                        */
            SCIP_INVALIDDATA = -9, /**< error in input data                        */
            SCIP_INVALIDRESULT = -10, /**< method returned an invalid result code    */
            SCIP_PLUGINNOTFOUND = -11, /**< a required plugin was not found            */
            SCIP_PARAMETERUNKNOWN = -12, /**< the parameter with the given name was not found */
            SCIP_PARAMETERWRONGTYPE = -13, /**< the parameter is not of the expected type       */
            SCIP_PARAMETERWRONGVAL = -14, /**< the value is invalid for the given parameter    */
            SCIP_KEYALREADYEXISTING = -15, /**< tried to insert an element with a key that already exists */
            SCIP_MAXDEPTHLEVEL = -16, /**< maximal branching depth level exceeded     */
            SCIP_BRANCHERROR = -17, /**< no branching could be created              */
            SCIP_NOTIMPLEMENTED = -18  /**< a required method is not implemented      */
        };
        /// <summary>
        /// Returned as-is from the native status call, so the numbers, including the gaps between
        /// groups, must match the library.
        /// </summary>
        public enum SCIP_STATUS
        {
            SCIP_STATUS_UNKNOWN = 0, /**< The solving status is not yet known               */
            SCIP_STATUS_OPTIMAL = 1, /**< The problem was solved to optimality, an optimal solution is available */
            SCIP_STATUS_INFEASIBLE = 2, /**< The problem was proven to be infeasible                           */
            SCIP_STATUS_UNBOUNDED = 3, /**< The problem was proven to be unbounded                            */
            SCIP_STATUS_INFORUNBD = 4, /**< The problem was proven to be either infeasible or unbounded       */
            SCIP_STATUS_USERINTERRUPT = 10,/**< The solving process was interrupted by the user                  */
            SCIP_STATUS_TERMINATE = 11,/**< The solving process was interrupted by the terminal signal        */
            SCIP_STATUS_NODELIMIT = 20,/**< The solving process stopped because the node limit was reached   */
            SCIP_STATUS_TOTALNODELIMIT = 21,/**< The solving process stopped because the total node limit was reached,
	                                                 that also includes the number of nodes the presolving needed to solve the problem */
            SCIP_STATUS_STALLNODELIMIT = 22,/**< The solving process stopped because the stalling node limit was reached  */
            SCIP_STATUS_TIMELIMIT = 23,/**< The solving process stopped because the time limit was reached   */
            SCIP_STATUS_MEMLIMIT = 24,/**< The solving process stopped because the memory limit was reached  */
            SCIP_STATUS_GAPLIMIT = 25,/**< The solving process stopped because the gap limit was reached    */
            SCIP_STATUS_PRIMALLIMIT = 26,/**< The solving process stopped because the primal limit was reached  */
            SCIP_STATUS_DUALLIMIT = 27,/**< The solving process stopped because the dual limit was reached  */
            SCIP_STATUS_SOLLIMIT = 28,/**< The solving process stopped because the solution limit was reached */
            SCIP_STATUS_BESTSOLLIMIT = 29,/**< The solving process stopped because the solutionimprovements limit was reached */
            SCIP_STATUS_RESTARTLIMIT = 30 /**< The solving process stopped because the restart limit was reached */
        };
        /// <summary>
        /// Logged as (SCIP_VARTYPE)n in the emitted C, so the numeric values carry the meaning in
        /// the transcript as well as in the native call.
        /// </summary>
        public enum SCIP_VARTYPE
        {
            SCIP_VARTYPE_BINARY = 0, /**< binary variable domain:  {0,1} */
            SCIP_VARTYPE_INTEGER = 1,  /**< general integer variable domain: {.., -1, 0, 1, ..} */
            SCIP_VARTYPE_IMPLINT = 2, /**< implicit integer variable domain:
                                     *   integer in all integer feasible solutions treated as continuous for speed reasons */
            SCIP_VARTYPE_CONTINUOUS = 3
        };  /**< continuous variable domain: [-inf, +inf] */
        /// <summary>
        /// Logged as (SCIP_OBJSENSE)n, so maximize appears as -1 and minimize as 1 in the replay
        /// code.
        /// </summary>
        public enum SCIP_OBJSENSE
        {
            SCIP_OBJSENSE_MAXIMIZE = -1,
            SCIP_OBJSENSE_MINIMIZE = 1
        };	/** objective sense */
        /// <summary>
        /// Every native entry point is declared privately with a trailing 0 and an explicit
        /// EntryPoint, so the public logging wrapper can take the plain native name.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// Per-handle state: the native SCIP pointer plus two maps from native variable or
            /// constraint pointers to their creation index, which is the slot they get in the
            /// emitted allvars or allcons arrays.
            /// </summary>
            class ScipModel
            {
                public nint Scip { get; }
                /// <summary>
                /// Index equals the map's Count at insertion, so the first variable is 0, the
                /// second 1, and so on, in the same order as the emitted allvars[nvars++].
                /// </summary>
                public Dictionary<nint, int> VarsDic { get; }
                public Dictionary<nint, int> ConsDic { get; }

                public ScipModel(nint scip)
                {
                    this.Scip = scip;

                    this.VarsDic = new Dictionary<nint, int>();
                    this.ConsDic = new Dictionary<nint, int>();
                }
            }

            /// <summary>
            /// Growth block for the emitted C arrays: slots are allocated 100 at a time, so the
            /// 101st object (nvars == 100) triggers a realloc to 200 slots.
            /// </summary>
            const int _mallocStep = 100;


            /// <summary>
            /// Every public wrapper indexes this map by handle. All reads and writes of the map
            /// take _lockModels.
            /// </summary>
            static Dictionary<nint, ScipModel> _scipModels = new Dictionary<nint, ScipModel>();
            static object _lockModels = new object();
            /// <summary>
            /// Only ever pre-incremented inside the lock, so handles start at 1 and are never
            /// reused within a process; 0 is never a valid handle.
            /// </summary>
            static nint _lastHandle = 0;

            /// <summary>
            /// Version queries go straight to the native library and are not logged.
            /// </summary>
            [DllImport("libscip.dll", SetLastError = true)]
            public static extern int SCIPmajorVersion();

            [DllImport("libscip.dll", SetLastError = true)]
            public static extern int SCIPminorVersion();

            [DllImport("libscip.dll", SetLastError = true)]
            public static extern int SCIPtechVersion();





            /// <summary>
            /// Receives the new native SCIP pointer through the ref argument.
            /// </summary>
            [DllImport("libscip.dll", EntryPoint = "SCIPcreate", SetLastError = true)]
            static extern SCIP_RETCODE SCIPcreate0( ref nint scip );
            [DllImport("libscip.dll", EntryPoint = "SCIPcreateProbBasic", SetLastError = true)]
            static extern SCIP_RETCODE SCIPcreateProbBasic0(nint scip, [MarshalAs(UnmanagedType.LPStr)] string name);
            [DllImport("libscip.dll", EntryPoint = "SCIPenableReoptimization", SetLastError = true)]
            static extern SCIP_RETCODE SCIPenableReoptimization0(nint handle, int enable);
            [DllImport("libscip.dll", EntryPoint = "SCIPfreeTransform", SetLastError = true)]
            static extern SCIP_RETCODE SCIPfreeTransform0(nint handle);
            [DllImport("libscip.dll", EntryPoint = "SCIPfreeReoptSolve", SetLastError = true)]
            static extern SCIP_RETCODE SCIPfreeReoptSolve0(nint handle);
            [DllImport("libscip.dll", EntryPoint = "SCIPresetReoptSolMarks", SetLastError = true)]
            static extern void SCIPresetReoptSolMarks0(nint handle);
            [DllImport("libscip.dll", EntryPoint = "SCIPincludeDefaultPlugins", SetLastError = true)]
            static extern SCIP_RETCODE SCIPincludeDefaultPlugins0(nint handle);
            [DllImport("libscip.dll", EntryPoint = "SCIPinfinity", SetLastError = true)]
            static extern double SCIPinfinity0(nint handle);

            [DllImport("libscip.dll", EntryPoint = "SCIPcreateVarBasic", SetLastError = true)]
            static extern SCIP_RETCODE SCIPcreateVarBasic0(nint handle, ref nint var, [MarshalAs(UnmanagedType.LPStr)] string name, double lb, double ub, double obj, SCIP_VARTYPE vartype);
            [DllImport("libscip.dll", EntryPoint = "SCIPaddVar", SetLastError = true)]
            static extern SCIP_RETCODE SCIPaddVar0(nint handle, nint var);
            [DllImport("libscip.dll", EntryPoint = "SCIPchgVarLb", SetLastError = true)]
            static extern SCIP_RETCODE SCIPchgVarLb0(nint handle, nint var, double newbound);
            [DllImport("libscip.dll", EntryPoint = "SCIPchgVarUb", SetLastError = true)]
            static extern SCIP_RETCODE SCIPchgVarUb0(nint handle, nint var, double newbound);
            [DllImport("libscip.dll", EntryPoint = "SCIPchgLhsLinear", SetLastError = true)]
            static extern SCIP_RETCODE SCIPchgLhsLinear0(nint handle, nint cons, double lhs);
            [DllImport("libscip.dll", EntryPoint = "SCIPchgRhsLinear", SetLastError = true)]
            static extern SCIP_RETCODE SCIPchgRhsLinear0(nint handle, nint cons, double rhs);

            /// <summary>
            /// The two trailing pointer arguments are passed through unchanged from the caller.
            /// </summary>
            [DllImport("libscip.dll", EntryPoint = "SCIPcreateExprQuadratic", SetLastError = true)]
            static extern SCIP_RETCODE SCIPcreateExprQuadratic0(nint handle, ref nint expr, int nlinvars, nint[] linvars, double[] lincoefs, int nquadterms, nint[] quadvars1, nint[] quadvars2, double[] quadcoefs, nint ownercreate, nint ownercreatedata);
            [DllImport("libscip.dll", EntryPoint = "SCIPreleaseExpr", SetLastError = true)]
            static extern SCIP_RETCODE SCIPreleaseExpr0(nint handle, ref nint expr);
            [DllImport("libscip.dll", EntryPoint = "SCIPcreateConsBasicNonlinear", SetLastError = true)]
            static extern SCIP_RETCODE SCIPcreateConsBasicNonlinear0(nint handle, ref nint cons, [MarshalAs(UnmanagedType.LPStr)] string name, nint expr, double lhs, double rhs);
            [DllImport("libscip.dll", EntryPoint = "SCIPcreateConsBasicLinear", SetLastError = true)]
            static extern SCIP_RETCODE SCIPcreateConsBasicLinear0(nint handle, ref nint cons, [MarshalAs(UnmanagedType.LPStr)] string name, int nvars,  nint[] vars, double[] vals, double lhs, double rhs);

            [DllImport("libscip.dll", EntryPoint = "SCIPaddCons", SetLastError = true)]
            static extern SCIP_RETCODE SCIPaddCons0(nint handle, nint cons);
            [DllImport("libscip.dll", EntryPoint = "SCIPdelCons", SetLastError = true)]
            static extern SCIP_RETCODE SCIPdelCons0(nint handle, nint cons);
            [DllImport("libscip.dll", EntryPoint = "SCIPsetObjsense", SetLastError = true)]
            static extern SCIP_RETCODE SCIPsetObjsense0(nint handle, SCIP_OBJSENSE objsense);
            [DllImport("libscip.dll", EntryPoint = "SCIPchgVarObj", SetLastError = true)]
            static extern SCIP_RETCODE SCIPchgVarObj0(nint handle, nint var, double newobj);

            [DllImport("libscip.dll", EntryPoint = "SCIPsetBoolParam", SetLastError = true)]
            static extern SCIP_RETCODE SCIPsetBoolParam0(nint handle, [MarshalAs(UnmanagedType.LPStr)] string name, int value);
            [DllImport("libscip.dll", EntryPoint = "SCIPsetIntParam", SetLastError = true)]
            static extern SCIP_RETCODE SCIPsetIntParam0(nint handle, [MarshalAs(UnmanagedType.LPStr)] string name, int value);
            [DllImport("libscip.dll", EntryPoint = "SCIPsetRealParam", SetLastError = true)]
            static extern SCIP_RETCODE SCIPsetRealParam0(nint handle, [MarshalAs(UnmanagedType.LPStr)] string name, double value);

            [DllImport("libscip.dll", EntryPoint = "SCIPwriteOrigProblem", SetLastError = true)]
            static extern SCIP_RETCODE SCIPwriteOrigProblem0(nint handle, [MarshalAs(UnmanagedType.LPStr)] string filename, [MarshalAs(UnmanagedType.LPStr)] string extension, int genericnames);
            [DllImport("libscip.dll", EntryPoint = "SCIPwriteTransProblem", SetLastError = true)]
            static extern SCIP_RETCODE SCIPwriteTransProblem0(nint handle, [MarshalAs(UnmanagedType.LPStr)] string filename, [MarshalAs(UnmanagedType.LPStr)] string extension, int genericnames);

            [DllImport("libscip.dll", EntryPoint = "SCIPsolve", SetLastError = true)]
            static extern SCIP_RETCODE SCIPsolve0(nint handle);
            [DllImport("libscip.dll", EntryPoint = "SCIPgetStatus", SetLastError = true)]
            static extern SCIP_STATUS SCIPgetStatus0(nint handle);
            [DllImport("libscip.dll", EntryPoint = "SCIPgetNSols", SetLastError = true)]
            static extern int SCIPgetNSols0(nint handle);
            [DllImport("libscip.dll", EntryPoint = "SCIPgetDualbound", SetLastError = true)]
            static extern double SCIPgetDualbound0(nint handle);
            [DllImport("libscip.dll", EntryPoint = "SCIPgetSolOrigObj", SetLastError = true)]
            static extern double SCIPgetSolOrigObj0(nint handle, nint sol);
            [DllImport("libscip.dll", EntryPoint = "SCIPgetBestSol", SetLastError = true)]
            static extern nint SCIPgetBestSol0(nint handle);
            [DllImport("libscip.dll", EntryPoint = "SCIPgetSols", SetLastError = true)]
            static extern nint SCIPgetSols0(nint handle);
            [DllImport("libscip.dll", EntryPoint = "SCIPgetSolVal", SetLastError = true)]
            static extern double SCIPgetSolVal0(nint handle, nint sol, nint var);
            [DllImport("libscip.dll", EntryPoint = "SCIPgetVarRedcost", SetLastError = true)]
            static extern double SCIPgetVarRedcost0(nint handle, nint var);
            /// <summary>
            /// The bound flag is an int by reference and maps to the native boolean out-parameter.
            /// </summary>
            [DllImport("libscip.dll", EntryPoint = "SCIPgetDualSolVal", SetLastError = true)]
            static extern SCIP_RETCODE SCIPgetDualSolVal0(nint handle, nint cons, ref double dualsolval, ref int boundconstraint);
            [DllImport("libscip.dll", EntryPoint = "SCIPgetNVarsLinear", SetLastError = true)]
            static extern int SCIPgetNVarsLinear0(nint handle, nint cons);
            /// <summary>
            /// Returns a pointer into a native array; the length comes from a separate count call.
            /// </summary>
            [DllImport("libscip.dll", EntryPoint = "SCIPgetVarsLinear", SetLastError = true)]
            static extern nint SCIPgetVarsLinear0(nint handle, nint cons);
            [DllImport("libscip.dll", EntryPoint = "SCIPgetValsLinear", SetLastError = true)]
            static extern nint SCIPgetValsLinear0(nint handle, nint cons);

            [DllImport("libscip.dll", EntryPoint = "SCIPchgCoefLinear", SetLastError = true)]
            static extern SCIP_RETCODE SCIPchgCoefLinear0(nint handle, nint cons, nint var, double value);

            [DllImport("libscip.dll", EntryPoint = "SCIPreleaseCons", SetLastError = true)]
            static extern SCIP_RETCODE SCIPreleaseCons0(nint handle, ref nint cons);
            [DllImport("libscip.dll", EntryPoint = "SCIPreleaseVar", SetLastError = true)]
            static extern SCIP_RETCODE SCIPreleaseVar0(nint handle, ref nint var);
            [DllImport("libscip.dll", EntryPoint = "SCIPfree", SetLastError = true)]
            static extern SCIP_RETCODE SCIPfree0( ref nint handle );

            /// <summary>
            /// Each helper holds the lock only for the map lookup; an unknown or already freed
            /// handle throws KeyNotFoundException here.
            /// </summary>
            static nint Scip(nint handle) { lock (_lockModels) { return _scipModels[handle].Scip; } }
            /// <summary>
            /// The returned dictionary is the live per-handle map, so additions made through it
            /// change the model's state.
            /// </summary>
            static Dictionary<nint, int> VarsDic(nint handle) { lock (_lockModels) { return _scipModels[handle].VarsDic; } }
            static Dictionary<nint, int> ConsDic(nint handle) { lock (_lockModels) { return _scipModels[handle].ConsDic; } }


            /// <summary>
            /// Emits the opening brace and the C declarations that every later logged statement
            /// relies on, so this must be the first logged call for a transcript.
            /// </summary>
            public static SCIP_RETCODE SCIPcreate( ref nint handle )
            {
                logger.LOGF("{\n");
                logger.LOGF("SCIP_RETCODE ret;\n");
                logger.LOGF("SCIP *scip = nullptr;\n");
                logger.LOGF("SCIP_VAR *var = nullptr;\n");
                logger.LOGF("SCIP_EXPR* expr = nullptr;\n");
                logger.LOGF("SCIP_CONS* cons = nullptr;\n");
                logger.LOGF("SCIP_SOL *sol = nullptr;\n");
                logger.LOGF("int nvars = 0;\n");
                logger.LOGF("SCIP_VAR **allvars = nullptr;\n");
                logger.LOGF("int ncons = 0;\n");
                logger.LOGF("SCIP_CONS **allcons = nullptr;\n");

                logger.LOGF("ret = SCIPcreate(&scip);\n");
                nint scip = System.IntPtr.Zero;
                // A handle is registered even when the native create fails, in which case the
                // stored pointer is whatever the native call left, starting from zero.
                SCIP_RETCODE ret = SCIPcreate0(ref scip);
                lock (_lockModels)
                {
                    handle = ++_lastHandle;
                    _scipModels.Add(handle, new ScipModel(scip));
                }
                return ret;
            }
            /// <summary>
            /// The name is marshalled as an ANSI C string, and its literal form in the log comes
            /// from Quote.
            /// </summary>
            public static SCIP_RETCODE SCIPcreateProbBasic(nint handle, string name)
            {
                logger.LOGF($"ret = SCIPcreateProbBasic(scip, {Quote(name)});\n");
                return SCIPcreateProbBasic0(Scip(handle), name);
            }

            /// <summary>
            /// Produces a C string literal for the log: null becomes NULL, and otherwise the text
            /// is wrapped in double quotes after doubling each quote character and each backslash,
            /// so a\b is logged as "a\\b".
            /// </summary>
            static string Quote(string name)
            {
                if (name == null)
                    return "NULL";
                return "\"" + name.Replace("\"", "\"\"").Replace("\\", "\\\\") + "\"";
            }

            /// <summary>
            /// Formats a double for the C transcript. Infinities become the C INFINITY macro
            /// (negated in parentheses); otherwise round-trip format with invariant culture keeps a
            /// '.' decimal point on any locale, so 0.1 stays "0.1" and 1e20 becomes "1E+20".
            /// </summary>
            static string CDouble(double value)
            {
                if (double.IsPositiveInfinity(value))
                    return "INFINITY";
                if (double.IsNegativeInfinity(value))
                    return "(-INFINITY)";
                return value.ToString("R", CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// The enable flag is logged and passed as an int, matching the native boolean
            /// parameter.
            /// </summary>
            public static SCIP_RETCODE SCIPenableReoptimization(nint handle, int enable)
            {
                logger.LOGF($"ret = SCIPenableReoptimization(scip, {enable});\n");
                return SCIPenableReoptimization0(Scip(handle), enable);
            }
            public static SCIP_RETCODE SCIPfreeTransform(nint handle)
            {
                logger.LOGF("ret = SCIPfreeTransform(scip);\n");
                return SCIPfreeTransform0(Scip(handle));
            }
            public static SCIP_RETCODE SCIPfreeReoptSolve(nint handle)
            {
                logger.LOGF("ret = SCIPfreeReoptSolve(scip);\n");
                return SCIPfreeReoptSolve0(Scip(handle));
            }
            public static void SCIPresetReoptSolMarks(nint handle)
            {
                logger.LOGF("SCIPresetReoptSolMarks(scip);\n");
                SCIPresetReoptSolMarks0(Scip(handle));
            }
            public static SCIP_RETCODE SCIPincludeDefaultPlugins(nint handle)
            {
                logger.LOGF("ret = SCIPincludeDefaultPlugins(scip);\n");
                return SCIPincludeDefaultPlugins0(Scip(handle));
            }
            /// <summary>
            /// Not logged, so the transcript never records this query.
            /// </summary>
            public static double SCIPinfinity(nint handle)
            {
                return SCIPinfinity0(Scip(handle));
            }

            /// <summary>
            /// Registers the new variable under the next index and then logs the C that appends it
            /// to allvars, so the managed index and the C-side nvars stay in step.
            /// </summary>
            public static SCIP_RETCODE SCIPcreateVarBasic(nint handle, ref nint var, [MarshalAs(UnmanagedType.LPStr)] string name, double lb, double ub, double obj, SCIP_VARTYPE vartype)
            {
                logger.LOGF($"ret = SCIPcreateVarBasic(scip, &var, {Quote(name)}, {CDouble(lb)}, {CDouble(ub)}, {CDouble(obj)}, (SCIP_VARTYPE){((int)vartype)});\n");
                SCIP_RETCODE ret = SCIPcreateVarBasic0(Scip(handle), ref var, name, lb, ub, obj, vartype);
                // Runs even when the native call did not succeed; a pointer that is already in the
                // map makes Add throw ArgumentException.
                VarsDic(handle).Add(var, VarsDic(handle).Count);
                // Grows allvars in blocks of _mallocStep. At nvars 0 it mallocs 100 slots, at 100
                // it reallocs to 200, and between those counts it only stores the pointer and
                // increments nvars.
                logger.LOGF("if ((nvars % " + _mallocStep.ToString() + ") == 0)\r\n" +
"{\r\n" +
"    if (nvars == 0)\r\n" +
"        allvars = (SCIP_VAR **)malloc(" + _mallocStep.ToString() + " * sizeof(*allvars));\r\n" +
"    else\r\n" +
"        allvars = (SCIP_VAR **)realloc(allvars, (nvars + " + _mallocStep.ToString() + ") * sizeof(*allvars));\r\n" +
"}\r\n" +
"allvars[nvars++] = var;\r\n");
                return ret;
            }
            public static SCIP_RETCODE SCIPaddVar(nint handle, nint var)
            {
                // Works only for variables created through SCIPcreateVarBasic on this same handle;
                // any other pointer throws KeyNotFoundException before the native call runs.
                int varNum = VarsDic(handle)[var];
                logger.LOGF("ret = SCIPaddVar(scip, allvars[" + varNum.ToString() + "]);\n");
                return SCIPaddVar0(Scip(handle), var);
            }
            public static SCIP_RETCODE SCIPchgVarLb(nint handle, nint var, double newbound)
            {
                int varNum = VarsDic(handle)[var];
                logger.LOGF("ret = SCIPchgVarLb(scip, allvars[" + varNum.ToString() + $"], {CDouble(newbound)});\n");
                return SCIPchgVarLb0(Scip(handle), var, newbound);
            }
            
            public static SCIP_RETCODE SCIPchgVarUb(nint handle, nint var, double newbound)
            {
                int varNum = VarsDic(handle)[var];
                logger.LOGF("ret = SCIPchgVarUb(scip, allvars[" + varNum.ToString() + $"], {CDouble(newbound)});\n");
                return SCIPchgVarUb0(Scip(handle), var, newbound);
            }
            /// <summary>
            /// The constraint must have been created through one of the wrappers on this handle,
            /// otherwise the ConsDic lookup throws.
            /// </summary>
            public static SCIP_RETCODE SCIPchgLhsLinear(nint handle, nint cons, double lhs)
            {
                int consNum = ConsDic(handle)[cons];
                logger.LOGF("ret = SCIPchgLhsLinear(scip, allcons[" + consNum.ToString() + $"], {CDouble(lhs)});\n");
                return SCIPchgLhsLinear0(Scip(handle), cons, lhs);
            }
            public static SCIP_RETCODE SCIPchgRhsLinear(nint handle, nint cons, double rhs)
            {
                int consNum = ConsDic(handle)[cons];
                logger.LOGF("ret = SCIPchgRhsLinear(scip, allcons[" + consNum.ToString() + $"], {CDouble(rhs)});\n");
                return SCIPchgRhsLinear0(Scip(handle), cons, rhs);
            }
            /// <summary>
            /// Wraps the logged statement in its own C block, so the temporary arrays declared by
            /// LOGDOUBLEARRAY and LOGVARS can reuse the same names on every call. Every variable in
            /// the three variable arrays must already be registered under this handle.
            /// </summary>
            public static SCIP_RETCODE SCIPcreateExprQuadratic(nint handle, ref nint expr, int nlinvars, nint[] linvars, double[] lincoefs, int nquadterms, nint[] quadvars1, nint[] quadvars2, double[] quadcoefs, nint ownercreate, nint ownercreatedata)
            {
                logger.LOGF("{\n");
                logger.LOGDOUBLEARRAY("lincoefs", lincoefs);
                LOGVARS(handle, "linvars", linvars);
                LOGVARS(handle, "quadvars1", quadvars1);
                LOGVARS(handle, "quadvars2", quadvars2);
                logger.LOGDOUBLEARRAY("quadcoefs", quadcoefs);
                // The trailing pointer arguments are written as their numeric values, so the
                // replay reproduces them only when they are zero.
                logger.LOGF($"ret = SCIPcreateExprQuadratic(scip, &expr, {nlinvars}, linvars, lincoefs, {nquadterms}, quadvars1, quadvars2, quadcoefs, {ownercreate}, {ownercreatedata});\n");
                logger.LOGF("}\n");
                return SCIPcreateExprQuadratic0(Scip(handle), ref expr, nlinvars, linvars, lincoefs, nquadterms, quadvars1, quadvars2, quadcoefs, ownercreate, ownercreatedata);
            }
            /// <summary>
            /// The expression is not tracked by index; the log always refers to the single C
            /// variable expr.
            /// </summary>
            public static SCIP_RETCODE SCIPreleaseExpr(nint handle, ref nint expr)
            {
                logger.LOGF($"ret = SCIPreleaseExpr(scip, &expr);\n");
                return SCIPreleaseExpr0(Scip(handle), ref expr);
            }
            /// <summary>
            /// The constraint gets the next ConsDic index and is appended to allcons in the emitted
            /// C, in the same way as variables.
            /// </summary>
            public static SCIP_RETCODE SCIPcreateConsBasicNonlinear(nint handle, ref nint cons, [MarshalAs(UnmanagedType.LPStr)] string name, nint expr, double lhs, double rhs)
            {
                logger.LOGF($"ret = SCIPcreateConsBasicNonlinear(scip, &cons, {Quote(name)}, expr, {CDouble(lhs)}, {CDouble(rhs)});\n");
                SCIP_RETCODE ret = SCIPcreateConsBasicNonlinear0(Scip(handle), ref cons, name, expr, lhs, rhs);
                // As with variables, the entry is added even if the native call did not succeed,
                // and a repeated pointer makes Add throw.
                ConsDic(handle).Add(cons, ConsDic(handle).Count);
                logger.LOGF("if ((ncons % " + _mallocStep.ToString() + ") == 0)\r\n" +
"{\r\n" +
"    if (ncons == 0)\r\n" +
"        allcons = (SCIP_CONS **)malloc(" + _mallocStep.ToString() + " * sizeof(*allcons));\r\n" +
"    else\r\n" +
"        allcons = (SCIP_CONS **)realloc(allcons, (ncons + " + _mallocStep.ToString() + ") * sizeof(*allcons));\r\n" +
"}\r\n" +
"allcons[ncons++] = cons;\r\n");
                return ret;
            }
            /// <summary>
            /// Logs the coefficient and variable arrays inside a scoped block before the native
            /// call; nvars is taken from the caller and is not checked against the array lengths.
            /// </summary>
            public static SCIP_RETCODE SCIPcreateConsBasicLinear(nint handle, ref nint cons, [MarshalAs(UnmanagedType.LPStr)] string name, int nvars, nint[] vars, double[] vals, double lhs, double rhs)
            {
                logger.LOGF("{\n");
                logger.LOGDOUBLEARRAY("vals", vals);
                LOGVARS(handle, "vars", vars);
                logger.LOGF($"ret = SCIPcreateConsBasicLinear(scip, &cons, {Quote(name)}, {nvars}, vars, vals, {CDouble(lhs)}, {CDouble(rhs)});\n");
                logger.LOGF("}\n");

                SCIP_RETCODE ret = SCIPcreateConsBasicLinear0(Scip(handle), ref cons, name, nvars, vars, vals, lhs, rhs);
                // The shared ConsDic counter means linear and nonlinear constraints share one
                // index sequence in allcons.
                ConsDic(handle).Add(cons, ConsDic(handle).Count);
                logger.LOGF("if ((ncons % " + _mallocStep.ToString() + ") == 0)\r\n" +
"{\r\n" +
"    if (ncons == 0)\r\n" +
"        allcons = (SCIP_CONS **)malloc(" + _mallocStep.ToString() + " * sizeof(*allcons));\r\n" +
"    else\r\n" +
"        allcons = (SCIP_CONS **)realloc(allcons, (ncons + " + _mallocStep.ToString() + ") * sizeof(*allcons));\r\n" +
"}\r\n" +
"allcons[ncons++] = cons;\r\n");
                return ret;
            }
            /// <summary>
            /// Emits a C array initializer that lists each variable as its allvars slot. A null
            /// array becomes a NULL pointer declaration instead.
            /// </summary>
            private static void LOGVARS(nint handle, string name, nint[] vars)
            {
                if (vars == null)
                {
                    logger.LOGF("SCIP_VAR **" + name + " = NULL;\n");
                    return;
                }
                // The size is at least 1 because standard C does not allow zero-length arrays; for
                // an empty input this gives a one-slot array with no listed entries.
                logger.LOGF($"SCIP_VAR *{name}[{Math.Max(vars.Length, 1)}] =\n{{\n");
                foreach (nint var in vars)
                {
                    // Each element must be a registered variable pointer for this handle, or the
                    // lookup throws partway through, after part of the initializer has already
                    // been logged.
                    int varNum = VarsDic(handle)[var];
                    logger.LOGF("    allvars[" + varNum.ToString() + "],\n");
                }
                logger.LOGF("};\n");
            }




            public static SCIP_RETCODE SCIPaddCons(nint handle, nint cons)
            {
                int consNum = ConsDic(handle)[cons];
                logger.LOGF("ret = SCIPaddCons(scip, allcons[" + consNum.ToString() + "]);\n");
                return SCIPaddCons0(Scip(handle), cons);
            }
            /// <summary>
            /// The index stays in ConsDic after deletion, so later logs still refer to the same
            /// allcons slot.
            /// </summary>
            public static SCIP_RETCODE SCIPdelCons(nint handle, nint cons)
            {
                int consNum = ConsDic(handle)[cons];
                logger.LOGF("ret = SCIPdelCons(scip, allcons[" + consNum.ToString() + "]);\n");
                return SCIPdelCons0(Scip(handle), cons);
            }
            public static SCIP_RETCODE SCIPsetObjsense(nint handle, SCIP_OBJSENSE objsense)
            {
                logger.LOGF($"ret = SCIPsetObjsense(scip, (SCIP_OBJSENSE){((int)objsense)});\n");
                return SCIPsetObjsense0(Scip(handle), objsense);
            }
            public static SCIP_RETCODE SCIPchgVarObj(nint handle, nint var, double newobj)
            {
                int varNum = VarsDic(handle)[var];
                logger.LOGF("ret = SCIPchgVarObj(scip, allvars[" + varNum.ToString() + $"], {CDouble(newobj)});\n");
                return SCIPchgVarObj0(Scip(handle), var, newobj);
            }




            /// <summary>
            /// The boolean is an int in both the log and the native call.
            /// </summary>
            public static SCIP_RETCODE SCIPsetBoolParam(nint handle, [MarshalAs(UnmanagedType.LPStr)] string name, int value)
            {
                logger.LOGF($"ret = SCIPsetBoolParam(scip, {Quote(name)}, {value});\n");
                return SCIPsetBoolParam0(Scip(handle), name, value);
            }
            
            public static SCIP_RETCODE SCIPsetIntParam(nint handle, [MarshalAs(UnmanagedType.LPStr)] string name, int value)
            {
                logger.LOGF($"ret = SCIPsetIntParam(scip, {Quote(name)}, {value});\n");
                return SCIPsetIntParam0(Scip(handle), name, value);
            }
            public static SCIP_RETCODE SCIPsetRealParam(nint handle, [MarshalAs(UnmanagedType.LPStr)] string name, double value)
            {
                logger.LOGF($"ret = SCIPsetRealParam(scip, {Quote(name)}, {CDouble(value)});\n");
                return SCIPsetRealParam0(Scip(handle), name, value);
            }



            /// <summary>
            /// Both strings go through Quote, so a null extension is logged as NULL.
            /// </summary>
            public static SCIP_RETCODE SCIPwriteOrigProblem(nint handle, [MarshalAs(UnmanagedType.LPStr)] string filename, [MarshalAs(UnmanagedType.LPStr)] string extension, int genericnames)
            {
                logger.LOGF($"ret = SCIPwriteOrigProblem(scip, {Quote(filename)}, {Quote(extension)}, {genericnames});\n");
                return SCIPwriteOrigProblem0(Scip(handle), filename, extension, genericnames);
            }
            public static SCIP_RETCODE SCIPwriteTransProblem(nint handle, [MarshalAs(UnmanagedType.LPStr)] string filename, [MarshalAs(UnmanagedType.LPStr)] string extension, int genericnames)
            {
                logger.LOGF($"ret = SCIPwriteTransProblem(scip, {Quote(filename)}, {Quote(extension)}, {genericnames});\n");
                return SCIPwriteTransProblem0(Scip(handle), filename, extension, genericnames);
            }


            public static SCIP_RETCODE SCIPsolve(nint handle)
            {
                logger.LOGF("ret = SCIPsolve(scip);\n");
                return SCIPsolve0(Scip(handle));
            }
            /// <summary>
            /// The logged block reads the status into a scoped local; the managed return value
            /// comes only from the native call, not from the log.
            /// </summary>
            public static SCIP_STATUS SCIPgetStatus(nint handle)
            {
                logger.LOGF("{\n" +
"SCIP_STATUS status = SCIPgetStatus(scip);\n" +
"status = status;\n" +
"}\n");
                return SCIPgetStatus0(Scip(handle));
            }
            public static int SCIPgetNSols(nint handle)
            {
                logger.LOGF("{\n" +
"int nSols = SCIPgetNSols(scip);\n" +
"nSols = nSols;\n" +
"}\n");
                return SCIPgetNSols0(Scip(handle));
            }
            public static double SCIPgetDualbound(nint handle)
            {
                logger.LOGF("{\n" +
"double obj = SCIPgetDualbound(scip);\n" +
"obj = obj;\n" +
"}\n");
                return SCIPgetDualbound0(Scip(handle));
            }
            public static double SCIPgetSolOrigObj(nint handle, nint sol)
            {
                logger.LOGF("{\n" +
"double obj = SCIPgetSolOrigObj(scip, sol);\n" +
"obj = obj;\n" +
"}\n");
                return SCIPgetSolOrigObj0(Scip(handle), sol);
            }
            public static nint SCIPgetBestSol(nint handle)
            {
                logger.LOGF("sol = SCIPgetBestSol(scip);\n");
                return SCIPgetBestSol0(Scip(handle));
            }
            /// <summary>
            /// Reads the native array of solution pointers, then sizes the copy with SCIPgetNSols.
            /// That call logs its own block too, so the transcript shows both queries.
            /// </summary>
            public static nint[] SCIPgetSols(nint handle)
            {
                logger.LOGF("{\n" +
"SCIP_SOL **sols = SCIPgetSols(scip);\n" +
"sols = sols;\n" +
"}\n");
                nint solsPtr = SCIPgetSols0(Scip(handle));
                int nrSols = SCIPgetNSols(handle);
                nint[] sols = new nint[nrSols];
                // Copies nrSols pointer-sized entries; this relies on the native array holding at
                // least as many entries as the count query reports.
                System.Runtime.InteropServices.Marshal.Copy(solsPtr,  sols,  0,  nrSols);
                return (sols);
            }
            /// <summary>
            /// The solution pointer is logged as the C variable sol, which only SCIPgetBestSol
            /// assigns in the transcript.
            /// </summary>
            public static double SCIPgetSolVal(nint handle, nint sol, nint var)
            {
                int varNum = VarsDic(handle)[var];
                logger.LOGF("{\n" +
"double x = SCIPgetSolVal(scip, sol, allvars[" + varNum.ToString() + "]);\n" +
"x = x;\n" +
"}\n");
                return SCIPgetSolVal0(Scip(handle), sol, var);
            }
            public static double SCIPgetVarRedcost(nint handle, nint var)
            {
                int varNum = VarsDic(handle)[var];
                logger.LOGF("{\n" +
"double rc = SCIPgetVarRedcost(scip, allvars[" + varNum.ToString() + "]);\n" +
"rc = rc;\n" +
"}\n");
                return SCIPgetVarRedcost0(Scip(handle), var);
            }
            /// <summary>
            /// Both out-values come back through the ref arguments; the logged block declares fresh
            /// locals for them.
            /// </summary>
            public static SCIP_RETCODE SCIPgetDualSolVal(nint handle, nint cons, ref double dualsolval, ref int boundconstraint)
            {
                int consNum = ConsDic(handle)[cons];
                logger.LOGF("{\r\n" +
"double dualsolval = 0.0;\r\n" +
"unsigned int boundconstraint = 0;\r\n" +
"ret = SCIPgetDualSolVal(scip, allcons[" + consNum.ToString() + "], &dualsolval, &boundconstraint);\r\n" +
"ret = ret;\r\n" +
"}\r\n");
                return SCIPgetDualSolVal0(Scip(handle), cons, ref dualsolval, ref boundconstraint);
            }

            /// <summary>
            /// The logged line names the constraint through its allcons slot.
            /// </summary>
            public static int SCIPgetNVarsLinear(nint handle, nint cons)
            {
                int consNum = ConsDic(handle)[cons];
                logger.LOGF("{\r\n" +
"int nVars = SCIPgetNVarsLinear(scip, allcons[" + consNum.ToString() + "]);\r\n" +
"ret = ret;\r\n" +
"}\r\n");
                return SCIPgetNVarsLinear0(Scip(handle), cons);
            }

            /// <summary>
            /// Gets the native pointer first, then the length through the logging count wrapper,
            /// and copies that many variable pointers into a new managed array.
            /// </summary>
            public static nint[] SCIPgetVarsLinear(nint handle, nint cons)
            {
                int consNum = ConsDic(handle)[cons];
                logger.LOGF("{\r\n" +
"SCIP_VAR **vars = SCIPgetVarsLinear(scip, allcons[" + consNum.ToString() + "]);\r\n" +
"ret = ret;\r\n" +
"}\r\n");
                nint varsPtr = SCIPgetVarsLinear0(Scip(handle), cons);
                int nrVars = SCIPgetNVarsLinear(handle, cons);
                nint[] vars = new nint[nrVars];
                System.Runtime.InteropServices.Marshal.Copy(varsPtr,  vars,  0,  nrVars);
                return vars;
            }
            /// <summary>
            /// Same pattern as the variable list: the length comes from SCIPgetNVarsLinear, so the
            /// coefficient and variable arrays of one constraint have the same length.
            /// </summary>
            public static double[] SCIPgetValsLinear(nint handle, nint cons)
            {
                int consNum = ConsDic(handle)[cons];
                logger.LOGF("{\r\n" +
"double *vals = SCIPgetValsLinear(scip, allcons[" + consNum.ToString() + "]);\r\n" +
"ret = ret;\r\n" +
"}\r\n");
                nint valsPtr = SCIPgetValsLinear0(Scip(handle), cons);
                int nrVals = SCIPgetNVarsLinear(handle, cons);
                double[] vals = new double[nrVals];
                System.Runtime.InteropServices.Marshal.Copy(valsPtr,  vals,  0,  nrVals);
                return vals;
            }
            /// <summary>
            /// Both the constraint and the variable must be registered under this handle, or a
            /// lookup throws before anything is logged.
            /// </summary>
            public static SCIP_RETCODE SCIPchgCoefLinear(nint handle, nint cons, nint var, double value)
            {
                int consNum = ConsDic(handle)[cons];
                int varNum = VarsDic(handle)[var];
                logger.LOGF("{\r\n" +
"ret = SCIPchgCoefLinear(scip, allcons[" + consNum.ToString() + "], allvars[" + varNum.ToString() + "], " + $"{CDouble(value)}" + ");\r\n" +
"ret = ret;\r\n" +
"}\r\n");
                return SCIPchgCoefLinear0(Scip(handle), cons, var, value);
            }



            /// <summary>
            /// The index is looked up before the native call, because that call receives cons by
            /// reference and may overwrite it. The ConsDic entry is kept.
            /// </summary>
            public static SCIP_RETCODE SCIPreleaseCons(nint handle, ref nint cons)
            {
                int consNum = ConsDic(handle)[cons];
                logger.LOGF("ret = SCIPreleaseCons(scip, &allcons[" + consNum.ToString() + "]);\n");
                return SCIPreleaseCons0(Scip(handle), ref cons);
            }
            /// <summary>
            /// As with constraints, the index is read first because the native release receives the
            /// pointer by reference.
            /// </summary>
            public static SCIP_RETCODE SCIPreleaseVar(nint handle, ref nint var)
            {
                int varNum = VarsDic(handle)[var];
                logger.LOGF("ret = SCIPreleaseVar(scip, &allvars[" + varNum.ToString() + "]);\n");
                return SCIPreleaseVar0(Scip(handle), ref var);
            }
            /// <summary>
            /// Ends the transcript: it logs the native free, frees the C arrays, closes the brace
            /// opened by SCIPcreate and closes the logger, so no later call on any handle is logged
            /// into this C program.
            /// </summary>
            public static SCIP_RETCODE SCIPfree( ref nint handle )
            {
                logger.LOGF("ret = SCIPfree(&scip);\n");
                logger.LOGF("if (allvars != NULL) free(allvars);\n");
                logger.LOGF("if (allcons != NULL) free(allcons);\n");
                logger.LOGF("}\n");
                logger.CLOSE();
                // The native pointer is read before the handle is removed, because Scip(handle)
                // throws once the entry is gone.
                nint scipModel = Scip(handle);
                lock (_lockModels)
                {
                    _scipModels.Remove(handle);
                }
                // Frees through a local copy, so the caller's handle variable keeps its value, but
                // any later wrapper call with that handle throws KeyNotFoundException.
                return SCIPfree0( ref scipModel );
            }
        }
    }
}
