/*
 * Extension methods that attach WPF bindings to dependency properties from code, with the binding
 * path given as a lambda expression, and that copy existing bindings. BindTo hands the lambda to
 * NorrorelBinding<T>, applies mode, converter, delay and trigger settings, sets the binding on the
 * target and returns it. BindToNonDp places an intermediate NonDpBinding between the lambda path
 * and a dependency property. CloneBinding rebuilds Binding, MultiBinding and PriorityBinding
 * instances property by property, and can redirect every leaf binding to a new source.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    public static class BindingExtension
    {
        /// <summary>
        /// Binds the dependency property to the member described by the lambda expression.
        /// </summary>
        public static NorrorelBinding BindTo<T>(this DependencyObject o,
                DependencyProperty dp,
                Expression<Func<T>> pathlambda,
                BindingMode mode = BindingMode.TwoWay,
                IValueConverter converter = null,
                object converterParameter = null,
                UpdateSourceTrigger trigger = UpdateSourceTrigger.Default,
                int delayInMillisec = 0,
                bool validateDataErrors = true)
        {
            // A null input ends the call with a null result and leaves the target untouched, so
            // callers check the return value rather than catch an exception.
            if (o == null || dp == null || pathlambda == null)
            {
                return null;
            }

            // The initializer overwrites the Binding settings with the arguments, so the defaults
            // are TwoWay mode, no converter, no delay and data-error validation on.
            NorrorelBinding newbinding = new NorrorelBinding<T>(pathlambda)
            {
                Mode = mode,
                Delay = delayInMillisec,
                Converter = converter,
                ConverterParameter = converterParameter,
                UpdateSourceTrigger = trigger,
                ValidatesOnDataErrors = validateDataErrors
            };

            // SetBinding replaces any binding already set on dp. The same instance is returned so
            // the caller can keep it.
            BindingOperations.SetBinding(o, dp, newbinding);

            return newbinding;
        }

        /// <summary>
        /// Like the first overload, but only o and dp are checked for null, ValidatesOnDataErrors
        /// is not set, and a non-empty pathOverride replaces the path text.
        /// </summary>
        public static NorrorelBinding BindTo<T>(this DependencyObject o,
                DependencyProperty dp,
                Expression<Func<T>> pathSource, 
                string pathOverride,
                BindingMode mode = BindingMode.TwoWay,
                IValueConverter converter = null,
                object converterParameter = null,
                UpdateSourceTrigger trigger = UpdateSourceTrigger.Default,
                int delayInMillisec = 0)
        {
            if (o == null || dp == null)
            {
                return null;
            }

            NorrorelBinding newbinding = new NorrorelBinding<T>(pathSource)
            {
                Mode = mode,
                Delay = delayInMillisec,
                Converter = converter,
                ConverterParameter = converterParameter,
                UpdateSourceTrigger = trigger
            };

            // A null or empty pathOverride keeps the path built from pathSource. Any other string
            // is written into the binding's existing Path object.
            if (!String.IsNullOrEmpty(pathOverride))
            {
                newbinding.Path.Path = pathOverride;
            }

            BindingOperations.SetBinding(o, dp, newbinding);

            return newbinding;
        }

        public static void UnBindFrom(this DependencyObject o, DependencyProperty dp)
        {
            BindingOperations.ClearBinding(o, dp);
        }

        /// <summary>
        /// Builds a NonDpBinding whose TargetProperty follows the member named by the lambda and
        /// whose SourceProperty follows dp on o. It returns null and binds nothing when any
        /// argument is null.
        /// </summary>
        public static NonDpBinding BindToNonDp<T>(this DependencyObject o, DependencyProperty dp,
                Expression<Func<T>> pathlambda)
        {
            if (o == null || dp == null || pathlambda == null)
            {
                return null;
            }

            NonDpBinding result = new NonDpBinding();

            var sourceBinding = new NorrorelBinding<T>(pathlambda);

            BindingOperations.SetBinding(result, NonDpBinding.TargetProperty, sourceBinding);

            // o itself is the Source and dp is the path, so this binding points at that property
            // of that one element. Its mode is left at the default.
            var targetBinding = new Binding
                                {
                                    Source = o,
                                    Path = new PropertyPath(dp)
                                };

            BindingOperations.SetBinding(result, NonDpBinding.SourceProperty, targetBinding);

            return result;
        }

        /// <summary>
        /// Returns a new binding with the settings of originalBinding. A non-null source becomes
        /// the source of the clone and of every nested child. A null originalBinding matches none
        /// of the type patterns, so it reaches the NotSupportedException.
        /// </summary>
        public static BindingBase CloneBinding(this BindingBase originalBinding, object source = null)
        {
            if (originalBinding is Binding binding)
            {
                // Reference-typed settings such as Path, Converter and FallbackValue are assigned,
                // not duplicated, so the clone shares these objects with the original.
                Binding cloneOriginal = new Binding
                {
                    AsyncState = binding.AsyncState,
                    BindingGroupName = binding.BindingGroupName,
                    BindsDirectlyToSource = binding.BindsDirectlyToSource,
                    Converter = binding.Converter,
                    ConverterCulture = binding.ConverterCulture,
                    ConverterParameter = binding.ConverterParameter,
                    Delay = binding.Delay,
                    FallbackValue = binding.FallbackValue,
                    IsAsync = binding.IsAsync,
                    Mode = binding.Mode,
                    NotifyOnSourceUpdated = binding.NotifyOnSourceUpdated,
                    NotifyOnTargetUpdated = binding.NotifyOnTargetUpdated,
                    NotifyOnValidationError = binding.NotifyOnValidationError,
                    Path = binding.Path,
                    StringFormat = binding.StringFormat,
                    TargetNullValue = binding.TargetNullValue,
                    UpdateSourceExceptionFilter = binding.UpdateSourceExceptionFilter,
                    UpdateSourceTrigger = binding.UpdateSourceTrigger,
                    ValidatesOnDataErrors = binding.ValidatesOnDataErrors,
                    ValidatesOnExceptions = binding.ValidatesOnExceptions,
                    XPath = binding.XPath
                };

                // Only one kind of source may be set on a binding.
                if (source == null && binding.RelativeSource != null)
                {
                    cloneOriginal.RelativeSource = binding.RelativeSource;
                }
                else if (source == null && binding.ElementName != null)
                {
                    cloneOriginal.ElementName = binding.ElementName;
                }
                else
                {
                    // Example: an original with ElementName "Box", cloned with a view model as
                    // source, gets Source = view model and no ElementName. Cloned without a
                    // source, it keeps ElementName "Box".
                    cloneOriginal.Source = source ?? binding.Source;
                }

                // The rule objects themselves are added, so both collections hold the same
                // ValidationRule instances.
                foreach (var validationRule in binding.ValidationRules)
                {
                    cloneOriginal.ValidationRules.Add(validationRule);
                }

                return cloneOriginal;
            }

            if (originalBinding is MultiBinding multiBinding)
            {
                MultiBinding cloned = new MultiBinding
                {
                    BindingGroupName = multiBinding.BindingGroupName,
                    Converter = multiBinding.Converter,
                    ConverterCulture = multiBinding.ConverterCulture,
                    ConverterParameter = multiBinding.ConverterParameter,
                    FallbackValue = multiBinding.FallbackValue,
                    Mode = multiBinding.Mode,
                    NotifyOnSourceUpdated = multiBinding.NotifyOnSourceUpdated,
                    NotifyOnTargetUpdated = multiBinding.NotifyOnTargetUpdated,
                    NotifyOnValidationError = multiBinding.NotifyOnValidationError,
                    StringFormat = multiBinding.StringFormat,
                    TargetNullValue = multiBinding.TargetNullValue,
                    UpdateSourceExceptionFilter = multiBinding.UpdateSourceExceptionFilter,
                    UpdateSourceTrigger = multiBinding.UpdateSourceTrigger,
                    ValidatesOnDataErrors = multiBinding.ValidatesOnDataErrors,
                    ValidatesOnExceptions = multiBinding.ValidatesOnExceptions,
                };

                foreach (var validationRule in multiBinding.ValidationRules)
                {
                    cloned.ValidationRules.Add(validationRule);
                }

                foreach (var valueBinding in multiBinding.Bindings)
                {
                    // Each child is cloned recursively with the same source, so the source
                    // override reaches the leaf bindings.
                    cloned.Bindings.Add(CloneBinding(valueBinding, source));
                }

                return cloned;
            }

            // Only four settings are copied here. The children are cloned in their original order,
            // and that order sets their priority.
            if (originalBinding is PriorityBinding priorityBinding)
            {
                PriorityBinding cloned = new PriorityBinding
                {
                    BindingGroupName = priorityBinding.BindingGroupName,
                    FallbackValue = priorityBinding.FallbackValue,
                    StringFormat = priorityBinding.StringFormat,
                    TargetNullValue = priorityBinding.TargetNullValue,
                };

                foreach (var valueBinding in priorityBinding.Bindings)
                {
                    cloned.Bindings.Add(CloneBinding(valueBinding, source));
                }

                return cloned;
            }

            throw (new NotSupportedException("Failed to clone binding"));
        }
    }
}
