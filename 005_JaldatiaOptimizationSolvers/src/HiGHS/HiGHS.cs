/*
 * Binds managed code to the native HiGHS optimization library through P/Invoke into libhighs.dll.
 * The enums mirror the integer codes the native functions take and return, so their numeric
 * values, not their names, are what crosses the boundary. Highs_create yields an opaque handle
 * that every other per-model call takes as its first argument. Highs_destroy releases that handle,
 * after which it must not be passed again. Solutions, row data and ranging results are written by
 * native code into arrays the caller allocates.
 */
using System;
using System.Runtime.InteropServices;

namespace Bestmix.Optimization.Solvers.HiGHS
{
    internal static class HiGHS
    {
        // Enums are type int by default.
        public enum kHighsModelStatus
        {
            /// <summary>
            /// Values are implicit and consecutive from 0, so each member's position is its native
            /// code: Optimal is 7 and Interrupt is 17. Inserting or reordering a member would shift
            /// every later code and misread the status returned by Highs_getModelStatus.
            /// </summary>
            kHighsModelStatusNotset = 0,    // 0
            kHighsModelStatusLoadError,
            kHighsModelStatusModelError,
            kHighsModelStatusPresolveError,
            kHighsModelStatusSolveError,
            kHighsModelStatusPostsolveError,
            kHighsModelStatusModelEmpty,
            kHighsModelStatusOptimal,
            kHighsModelStatusInfeasible,    // 8
            kHighsModelStatusUnboundedOrInfeasible,
            kHighsModelStatusUnbounded,
            kHighsModelStatusObjectiveBound,
            kHighsModelStatusObjectiveTarget,
            kHighsModelStatusTimeLimit,
            kHighsModelStatusIterationLimit,
            kHighsModelStatusUnknown,
            kHighsModelStatusSolutionLimit,
            kHighsModelStatusInterrupt
        };

        public enum kHighsObjSense
        {
            /// <summary>
            /// Minimize is 1 and Maximize is -1, not 0 and 1 as in ObjectiveKind, so an
            /// ObjectiveKind value cannot simply be cast to this enum.
            /// </summary>
            kHighsObjSenseMinimize = 1,
            kHighsObjSenseMaximize = -1
        };

        public enum kHighsOptionType
        {
            /// <summary>
            /// Codes returned through the out parameter of Highs_getOptionType; they tell which
            /// setter matches an option, e.g. a Double option goes to Highs_setDoubleOptionValue.
            /// </summary>
            kHighsOptionTypeBool = 0,
            kHighsOptionTypeInt,
            kHighsOptionTypeDouble,
            kHighsOptionTypeString
        };

        public enum kHighsStatus
        {
            /// <summary>
            /// Error is -1, Ok 0 and Warning 1, so a test for a non-negative result accepts both Ok
            /// and Warning.
            /// </summary>
            kHighsStatusError = -1,
            kHighsStatusOk = 0,
            kHighsStatusWarning
        };

        public enum kHighsVarType
        {
            /// <summary>
            /// Passed per column to Highs_changeColIntegrality; Continuous is 0 and the others
            /// number on from 1 up to ImplicitInteger at 4.
            /// </summary>
            kHighsVarTypeContinuous = 0,
            kHighsVarTypeInteger,
            kHighsVarTypeSemiContinuous,
            kHighsVarTypeSemiInteger,
            kHighsVarTypeImplicitInteger
        };

        internal static class NativeMethods
        {
            /// <summary>
            /// SetLastError on each import makes the runtime record the last OS error after the
            /// call, readable through Marshal.GetLastWin32Error.
            /// </summary>
            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern int Highs_versionMajor();

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern int Highs_versionMinor();

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern int Highs_versionPatch();

            /// <summary>
            /// Returns the opaque instance handle that the per-model calls below take; its native
            /// memory is released only by Highs_destroy.
            /// </summary>
            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern IntPtr Highs_create();

            /// <summary>
            /// The solver's value for infinity, used as a row or column bound to leave that side
            /// unbounded.
            /// </summary>
            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern double Highs_getInfinity(IntPtr highs);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_getOptionType( IntPtr highs, [MarshalAs(UnmanagedType.LPStr)] string option, out kHighsOptionType option_type);

            /// <summary>
            /// LPStr marshals option names and string values as null-terminated ANSI strings.
            /// </summary>
            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_setDoubleOptionValue(IntPtr highs, [MarshalAs(UnmanagedType.LPStr)] string option, double value);

            /// <summary>
            /// The flag travels as an int, so callers pass 1 or 0 rather than a bool.
            /// </summary>
            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_setBoolOptionValue(IntPtr highs, [MarshalAs(UnmanagedType.LPStr)] string option, int value);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_setIntOptionValue(IntPtr highs, [MarshalAs(UnmanagedType.LPStr)] string option, int value);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_setStringOptionValue(IntPtr highs, [MarshalAs(UnmanagedType.LPStr)] string option, [MarshalAs(UnmanagedType.LPStr)] string value);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern void Highs_destroy(IntPtr highs);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_changeObjectiveSense(IntPtr highs, kHighsObjSense sense);

            /// <summary>
            /// The native side receives only a pointer to the cost array and cannot see its length,
            /// so the caller must supply one entry per column in the range.
            /// </summary>
            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_changeColsCostByRange(IntPtr highs, int from_col, int to_col, double[] cost);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_run(IntPtr highs);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_clearSolver(IntPtr highs);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsModelStatus Highs_getModelStatus(IntPtr highs);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_writeModel(IntPtr highs, [MarshalAs(UnmanagedType.LPStr)] string filename);

            /// <summary>
            /// index and value are parallel arrays of num_new_nz entries, giving each nonzero's
            /// column and its coefficient.
            /// </summary>
            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_addRow(IntPtr highs, double lower, double upper, int num_new_nz, int[] index, double[] value);
            
            /// <summary>
            /// Fills caller-allocated arrays and reports the row and nonzero counts through the ref
            /// parameters, so the arrays must be sized before the call.
            /// </summary>
            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_getRowsByRange(IntPtr highs, int from_row, int to_row, ref int num_row, double[] lower, double[] upper, ref int num_nz, int[] matrix_start, int[] matrix_index, double[] matrix_value);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_changeCoeff(IntPtr highs, int row, int col, double value);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_passRowName(IntPtr highs, int row, [MarshalAs(UnmanagedType.LPStr)] string name);

            /// <summary>
            /// Same shape as Highs_addRow, except that index holds row indices of the new column's
            /// nonzeros.
            /// </summary>
            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_addCol(IntPtr highs, double cost, double lower, double upper, int num_new_nz, int[] index, double[] value);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_passColName(IntPtr highs, int col, [MarshalAs(UnmanagedType.LPStr)] string name);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_changeColIntegrality(IntPtr highs, int col, kHighsVarType integrality);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_changeColBounds(IntPtr highs, int col, double lower, double upper);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_changeRowBounds(IntPtr highs, int row, double lower, double upper);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_deleteRowsByRange(IntPtr highs, int from_row, int to_row);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern double Highs_getObjectiveValue(IntPtr highs);

            /// <summary>
            /// Column arrays need one entry per column and row arrays one per row; the order here
            /// is column value, column dual, row value, row dual, while Highs_setSolution takes
            /// both value arrays before the duals.
            /// </summary>
            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_getSolution(IntPtr highs, double[] col_value, double[] col_dual, double[] row_value, double[] row_dual);

            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_setSolution(IntPtr highs, double[] col_value, double[] row_value, double[] col_dual, double[] row_dual);

            /// <summary>
            /// Takes 24 output arrays in six groups (column cost up and down, column bound up and
            /// down, row bound up and down), each with value, objective, in_var and ou_var, all
            /// written natively into caller storage.
            /// </summary>
            [DllImport("libhighs.dll", SetLastError = true)]
            public static extern kHighsStatus Highs_getRanging(IntPtr highs, double[] col_cost_up_value, double[] col_cost_up_objective, int[] col_cost_up_in_var, int[] col_cost_up_ou_var, double[] col_cost_dn_value, double[] col_cost_dn_objective, int[] col_cost_dn_in_var, int[] col_cost_dn_ou_var, double[] col_bound_up_value, double[] col_bound_up_objective, int[] col_bound_up_in_var, int[] col_bound_up_ou_var, double[] col_bound_dn_value, double[] col_bound_dn_objective, int[] col_bound_dn_in_var, int[] col_bound_dn_ou_var, double[] row_bound_up_value, double[] row_bound_up_objective, int[] row_bound_up_in_var, int[] row_bound_up_ou_var, double[] row_bound_dn_value, double[] row_bound_dn_objective, int[] row_bound_dn_in_var, int[] row_bound_dn_ou_var);
        }
    }
}
