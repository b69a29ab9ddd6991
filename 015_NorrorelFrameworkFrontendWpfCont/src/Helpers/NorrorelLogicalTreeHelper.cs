/*
 * Depth-first searches of the WPF logical tree below a given element, testing each descendant with
 * a caller-supplied condition.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    public static class NorrorelLogicalTreeHelper
    {
        public static DependencyObject FindElement(DependencyObject parent, Func<DependencyObject, bool> condition)
        {
            DependencyObject result;
            // The parent passed in is never tested. Each child is tested before its own subtree
            // and before later siblings, so the first match in that order wins.
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject dObj = child as DependencyObject;
                // A child that is not a DependencyObject, such as plain string content, is
                // skipped.
                if (dObj == null) continue;

                if (condition(dObj))
                    return dObj;

                result = FindElement(dObj, condition);
                if (result != null)
                    return result;
            }

            return null;
        }

        public static void FindElements(DependencyObject parent, Func<DependencyObject, bool> condition, List<DependencyObject> results)
        {
            // Matches are appended to the caller's list, which is never cleared. The search
            // continues below a match, so nested matches are collected too.
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject dObj = child as DependencyObject;
                if (dObj == null) continue;

                if (condition(dObj))
                    results.Add(dObj);

                FindElements(dObj, condition, results);
            }
        }
    }
}
