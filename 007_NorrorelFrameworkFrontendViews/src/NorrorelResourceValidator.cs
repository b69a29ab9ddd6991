/*
 * Checks at startup that the application's XAML color brushes match every NorrorelColor value and
 * that each NorrorelImage has a compiled resource file in the given assembly. Validate drives the
 * checks: colors are checked only when a WPF Application exists, then GetResourceNames lists the
 * assembly's compiled resource keys, the keys are filtered by the imagePath prefix, and CheckImage
 * adds each missing path to a shared list that is reported in one exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Media;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Frontend.Views
{
    public static class NorrorelResourceValidator
    {
        public static void Validate(Assembly assemblyContainingResources, string imagePath)
        {
            if (Application.Current != null)
            {
                foreach (var color in NorrorelColor.GetAll())
                {
                    // The brush is looked up by the enum value's string name, so a missing key and
                    // a resource that is not a SolidColorBrush both fail here.
                    if (Application.Current.Resources[color.ToString()] is not SolidColorBrush brush)
                        throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Bootstrapping error : NorrorelColor.{color} not found in XAML resources. Correct this now or get runtime errors later !");

                    // The two hex strings are compared case-insensitively, so only the ARGB digits
                    // themselves must agree.
                    Ensure.That(brush.Color.ToString().ToLower() == color.ToHexValue().ToLower(), $"Both the NorrorelColor.{color} and the WPF color should have the exact same ARGB value");
                }
            }

            var images = NorrorelImage.GetAll();
            var missingResources = new List<string>();

            // all resources
            var allResources = GetResourceNames(assemblyContainingResources)?
                .Where(x => x.StartsWith(imagePath, StringComparison.InvariantCultureIgnoreCase));
            // When the assembly has no compiled resource stream, the image check is skipped and no
            // image error is raised.
            if (allResources != null)
            {
                // The set is case-insensitive, so a path from ToFilePath matches a resource key
                // regardless of casing.
                var resourceSet = new HashSet<string>(allResources, StringComparer.InvariantCultureIgnoreCase);
                foreach (var image in images)
                {
                    // The None image is excluded and is compared by reference.
                    if ((object)image == (object)NorrorelImage.None)
                        continue;

                    // Custom images are checked at size 48 only, and all others at size 16 only.
                    if (image.IsCustom)
                        CheckImage(image, NorrorelImageSize.Size48, resourceSet, missingResources);
                    else
                        CheckImage(image, NorrorelImageSize.Size16, resourceSet, missingResources);
                }
            }

            if (missingResources.Any())
            {
                // Sorting gives a stable, readable message.
                missingResources.Sort();
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Bootstrapping error : Following image(s) not found, are they included in the resources ? \n{string.Join("\n", missingResources)}");
            }
        }

        private static void CheckImage(NorrorelImage image, NorrorelImageSize size, HashSet<string> resourceNames, List<string> errors)
        {
            var file = image.ToFilePath(size == NorrorelImageSize.Size48);
            if (!resourceNames.Contains(file))
                errors.Add(file);
        }

        public static string[] GetResourceNames(Assembly assemblyContainingResources)
        {
            // WPF compiles XAML and Resource items into the "<AssemblyName>.g.resources" manifest
            // entry.
            string resName = $"{assemblyContainingResources.GetName().Name}.g.resources";
            using (Stream stream = assemblyContainingResources.GetManifestResourceStream(resName))
            {
                if (stream == null)
                    return null;

                using (ResourceReader reader = new ResourceReader(stream))
                    return reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
            }
        }
    }
}
