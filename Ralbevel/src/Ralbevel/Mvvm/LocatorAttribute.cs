using System;

namespace Ralbevel.Mvvm
{
    /// <summary>Names the view model under which a locator offers it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LocatorAttribute : Attribute
    {
        public LocatorAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
