/*
 * Markup extension that yields a binding to the Value property of the calling thread's
 * CurrentUICulture, captured when ProvideValue runs; the returned object is whatever
 * Binding.ProvideValue gives for the same service provider.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;
using System.Threading;

namespace Ralbevel.Localization
{
    public class CurrentUICultureExtension : MarkupExtension
    {
        public CurrentUICultureExtension()
        {
            // do nothing
        }

        override public object ProvideValue(IServiceProvider serviceProvider)
        {
            Binding binding = new Binding("Value");

            binding.Source = Thread.CurrentThread.CurrentUICulture;

            return binding.ProvideValue(serviceProvider);
        }

    }
}
