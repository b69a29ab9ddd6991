/*
 * Appends diagnostic text to a fixed log file under one lock, opening the writer lazily on first
 * use and keeping it open until CLOSE. I/O errors are caught and ignored, so a missing or locked
 * file only loses output. LOGDOUBLEARRAY writes an array as a named initializer with one value per
 * line.
 */
using System;
using System.Linq;


namespace Bestmix.Optimization.Solvers
{
    internal static class logger
    {
        private static object _lock = new object();
        private const string _logfile = @"c:\log\logoptimization.c";
        private static System.IO.StreamWriter _sw = null;

        /// <summary>
        /// Callers must hold _lock; on failure _sw stays null, the following write throws inside
        /// its try and is ignored, and the next call tries to open again.
        /// </summary>
        static private void OPEN()
        {
            if (_sw == null)
            {
                try
                {
                    _sw = new System.IO.StreamWriter(_logfile, true);
                }
                catch
                {
                    _sw = null ;
                }
            }
        }

        static public void CLOSE()
        {
            lock (_lock)
            {
                if (_sw != null)
                {
                    try
                    {
                        _sw.Close();
                    }
                    catch
                    {
                    }

                    _sw = null;
                }
            }
        }

        static public void LOGF(string s)
        {
            lock (_lock)
            {
                OPEN();

                try
                {
                    _sw.Write(s);
                    // Flushing after each write puts the text on disk at once.
                    _sw.Flush();
                }
                catch
                {
                }
            }
        }

        static public void LOGDOUBLEARRAY(string name, double[] vals)
        {
            lock (_lock)
            {
                OPEN();

                try
                {
                    if (vals == null)
                        _sw.WriteLine("double *" + name + " = NULL;\n");
                    else
                    {
                        // The declared size is at least 1, so an empty array still gives a size-1
                        // declaration.
                        _sw.Write($"double {name}[{Math.Max(vals.Length, 1)}] =\n");
                        _sw.Write("{\n");
                        foreach (var cp in vals)
                            _sw.WriteLine(FormattableString.Invariant($"    {cp},"));
                        _sw.WriteLine("};");
                    }

                }
                catch
                {
                }
            }
        }
   }
}
