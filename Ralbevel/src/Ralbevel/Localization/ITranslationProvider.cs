/*
 * Translation source contract: key lookup, its debug variant, a per-culture key check and the
 * offered cultures.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Ralbevel.Localization
{
    public interface ITranslationProvider
    {
        object Translate(string key);

        object TranslateDebug(string key);

        bool HasKey(string key, CultureInfo culture);

        IList<CultureInfo> Languages { get; }
    }
}
