/*
 * Assembly-level attribute carrying Options flags, which combine bitwise: HideMessages |
 * HideCompanyLogoInDialogHeader is 3, and Default (0) sets none.
 */
using System;

namespace Ralbevel.ApplicationAssembly
{
    [Flags]
    public enum Options
    {
        Default = 0,
        HideMessages = 1,
        HideCompanyLogoInDialogHeader = 2
    }

    /// <summary>Entry assembly attribute choosing the library's optional behaviour.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class SyreFenFeatures : Attribute
    {
        public SyreFenFeatures(Options options)
        {
            Options = options;
        }

        public Options Options { get; }
    }
}
