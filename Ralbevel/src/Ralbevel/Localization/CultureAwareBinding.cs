/*
 * Makes a WPF Binding whose ConverterCulture is the current culture at construction time,
 * whichever of the two constructors is used.
 */
using System.Globalization;
using System.Windows.Data;

namespace Ralbevel.Localization
{
    public class CultureAwareBinding : Binding
    {
        public CultureAwareBinding()

            : base()
        {
            this.ConverterCulture = CultureInfo.CurrentCulture;
        }

        public CultureAwareBinding(string path)
            : base(path)
        {
            this.ConverterCulture = CultureInfo.CurrentCulture;
        }
    }

}
