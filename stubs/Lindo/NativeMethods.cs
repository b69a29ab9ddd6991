// Stands in for the LINDO API .NET binding (namespace lindoapi) and its native library, which cannot be had here:
// only the members that Solver_lindoApi, Solver_lindo, Solver_gurobi and SolverSolution_lindoApi call. Every call
// fails with DllNotFoundException, as the binding does on a machine without the LINDO library.
using System;
using System.Text;

namespace lindoapi
{
    /// <summary>
    /// Native callback that evaluates one nonlinear row at the point adX.
    /// </summary>
    public delegate int typFuncalc(IntPtr pModel, IntPtr pUserData, int nRow, IntPtr adX, int nJDiff, double dXJBase, ref double dFuncVal, IntPtr pReserved);

    /// <summary>
    /// Members here are numbered by declaration order from 0, as are those of the other enums
    /// below, not with the status, parameter and info codes that the LINDO library uses.
    /// </summary>
    public enum LS_STATUS
    {
        LS_STATUS_OPTIMAL,
        LS_STATUS_BASIC_OPTIMAL,
        LS_STATUS_INFEASIBLE,
        LS_STATUS_FEASIBLE,
        LS_STATUS_LOCAL_OPTIMAL
    }

    public enum LS_DPARAM_MIP
    {
        LS_DPARAM_MIP_RELOPTTOL
    }

    public enum LS_DPARAM_SOLVER
    {
        LS_DPARAM_SOLVER_FEASTOL
    }

    public enum LSunitob
    {
        LS_IINFO_OBJSENSE,
        LS_IINFO_TIME_LIMIT_SECONDS,
        LS_DINFO_TIME_LIMIT
    }

    public enum TypeAlgorithm
    {
        LS_METHOD_PSIMPLEX
    }

    public enum TypeMPS
    {
        LS_MPS
    }

    public static class NativeMethods
    {
        /// <summary>
        /// These follow the stub enum, so LS_STATUS_OPTIMAL is 0 here. A status compared against
        /// them can never come from this stub, because LSoptimize, LSsolveMIP and LSsolveGOP throw
        /// before they set pnStatus.
        /// </summary>
        public const int LS_STATUS_OPTIMAL = (int)LS_STATUS.LS_STATUS_OPTIMAL;
        public const int LS_STATUS_BASIC_OPTIMAL = (int)LS_STATUS.LS_STATUS_BASIC_OPTIMAL;
        public const int LS_STATUS_LOCAL_OPTIMAL = (int)LS_STATUS.LS_STATUS_LOCAL_OPTIMAL;

        /// <summary>
        /// Each method below throws this before it reads any argument, so ref parameters,
        /// error-code arrays and output buffers are never written and no handle is ever made,
        /// whereas the real functions return an error code and fill them.
        /// </summary>
        private static Exception NotInstalled()
        {
            return new DllNotFoundException("The LINDO API library is not installed on this machine");
        }

        #region Environment and model
        public static IntPtr LSInitializeTS(int version, string licenseKey, int[] pnErrorcode) => throw NotInstalled();
        public static int LScreateEnvTS(IntPtr handle, ref int pnErrorcode, string licenseKey) => throw NotInstalled();
        public static int LScreateModelTS(IntPtr handle, ref int pnErrorcode) => throw NotInstalled();
        public static double LS_INFINITYTS(IntPtr handle) => throw NotInstalled();
        public static int LSdeleteModelTS(IntPtr handle) => throw NotInstalled();
        public static int LSdeleteEnvTS(IntPtr handle) => throw NotInstalled();
        public static int LSTerminateTS(IntPtr handle) => throw NotInstalled();
        public static int LSgetVersionInfoTS(IntPtr handle, StringBuilder szVersion, StringBuilder szBuildDate) => throw NotInstalled();
        public static int LSgetErrorMessage(IntPtr handle, int nErrorcode, StringBuilder szMessage) => throw NotInstalled();
        #endregion

        #region Parameters
        public static int LSreadModelParameter(IntPtr handle, string szFname) => throw NotInstalled();
        public static int LSsetModelDouParameter(IntPtr handle, int nParameter, double dValue) => throw NotInstalled();
        public static int LSsetModelIntParameter(IntPtr handle, int nParameter, int nValue) => throw NotInstalled();
        public static int SetSolutions(IntPtr handle, int poolSearchMode, int count) => throw NotInstalled();
        public static int SetVariablesDifferentSolutions(IntPtr handle, int nVars, int[] aiVars) => throw NotInstalled();
        #endregion

        #region Loading and changing the model
        public static int LSaddVariables(IntPtr handle, int nNumaddvars, string pszVarTypes, string[] paszVarNames, int[] paiAcols, int[] pacAcols, double[] padAcoef, int[] paiArows, double[] padC, double[] padL, double[] padU) => throw NotInstalled();
        public static int LSaddConstraintsExt(IntPtr handle, int nNumaddcons, string pszConTypes, string[] paszConNames, double[] padB, int[] paiArows, double[] padAcoef, int[] paiAcols, int[] paiQCrows, double[] padQCcoef, int[] paiQCvars1, int[] paiQCvars2) => throw NotInstalled();
        public static int LSloadSemiContData(IntPtr handle, int nSCVars, int[] paiVars, double[] padL, double[] padU) => throw NotInstalled();
        public static int LSloadNLPData(IntPtr handle, int[] paiCols, int[] pacCols, double[] padCoef, int[] paiRows, int nObj, int[] paiObj, double[] padObjCoef) => throw NotInstalled();
        public static int LSsetFuncalc(IntPtr handle, typFuncalc pFunc, object pUserData) => throw NotInstalled();
        public static int LSmodifyObjective(IntPtr handle, int nVars, int[] paiVars, double[] padC) => throw NotInstalled();
        public static int LSmodifyLowerBounds(IntPtr handle, int nVars, int[] paiVars, double[] padL) => throw NotInstalled();
        public static int LSmodifyUpperBounds(IntPtr handle, int nVars, int[] paiVars, double[] padU) => throw NotInstalled();
        public static int LSmodifyAij(IntPtr handle, int iRow, int iVar, double dAij) => throw NotInstalled();
        public static int LSmodifyConstraintType(IntPtr handle, int nCons, int[] paiCons, string pszConTypes) => throw NotInstalled();
        public static int LSmodifyRHS(IntPtr handle, int nCons, int[] paiCons, double[] padB) => throw NotInstalled();
        public static int LSgetConstraintNamei(IntPtr handle, int iRow, StringBuilder pszName) => throw NotInstalled();
        public static int LSgetLPConstraintDatai(IntPtr handle, int iRow, StringBuilder pchConType, ref double pdB, ref int pnNnz, int[] paiVar, double[] padAcoef) => throw NotInstalled();
        public static int LSgetLPData(IntPtr handle, ref int pnCount, ref double pdObjConst, double[] padC, double[] padB, StringBuilder pachConTypes, int[] paiAcols, int[] pacAcols, double[] padAcoef, int[] paiArows, double[] padL, double[] padU) => throw NotInstalled();
        public static int LSwriteMPSFile(IntPtr handle, string pszFname, int nFormat) => throw NotInstalled();
        public static int LSwriteLINDOFile(IntPtr handle, string pszFname) => throw NotInstalled();
        #endregion

        #region Solving
        public static int LSoptimize(IntPtr handle, int nMethod, ref int pnStatus) => throw NotInstalled();
        public static int LSsolveMIP(IntPtr handle, ref int pnStatus) => throw NotInstalled();
        public static int LSsolveGOP(IntPtr handle, ref int pnStatus) => throw NotInstalled();
        #endregion

        #region Solution
        public static int LSgetInfo(IntPtr handle, int nQuery, ref double pvResult) => throw NotInstalled();
        public static int SelectSolutionNumber(IntPtr handle, int solutionNumber) => throw NotInstalled();
        public static int LSgetPrimalSolution(IntPtr handle, double[] padPrimal) => throw NotInstalled();
        public static int LSgetMIPPrimalSolution(IntPtr handle, double[] padPrimal) => throw NotInstalled();
        public static int LSgetDualSolution(IntPtr handle, double[] padDual) => throw NotInstalled();
        public static int LSgetMIPDualSolution(IntPtr handle, double[] padDual) => throw NotInstalled();
        public static int LSgetReducedCosts(IntPtr handle, double[] padReducedCost) => throw NotInstalled();
        public static int LSgetMIPReducedCosts(IntPtr handle, double[] padReducedCost) => throw NotInstalled();
        public static int LSgetSlacks(IntPtr handle, double[] padSlack) => throw NotInstalled();
        public static int LSgetMIPSlacks(IntPtr handle, double[] padSlack) => throw NotInstalled();
        public static int LSgetBasis(IntPtr handle, int[] panCstatus, int[] panRstatus) => throw NotInstalled();
        public static int LSgetMIPBasis(IntPtr handle, int[] panCstatus, int[] panRstatus) => throw NotInstalled();
        public static int LSgetObjectiveRanges(IntPtr handle, double[] padDec, double[] padInc) => throw NotInstalled();
        public static int LSgetBoundRanges(IntPtr handle, double[] padDec, double[] padInc) => throw NotInstalled();
        public static int LSgetConstraintRanges(IntPtr handle, double[] padDec, double[] padInc) => throw NotInstalled();
        #endregion
    }
}
