/*
 * Attribute whose Features array is the first feature followed by any additional ones; ("A", "B")
 * gives ["A", "B"].
 */
using System;
using System.Linq;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    public class ReportPropertyFeaturesAttribute : Attribute
    {
        public string[] Features { get; set; }
        
        public ReportPropertyFeaturesAttribute(string feature, params string[] additionalFeatures)
        {
            Features = new[] { feature }.Concat(additionalFeatures).ToArray();
        }
    }
}
