using System.Collections.Generic;

namespace Utl
{
    /// <summary>
    /// Implementing classes provide zero or more "Sumo Properties" 
    /// accessible by name. A Sumo Property can hold any value.
    /// </summary>
    public interface IProvideSumoProperty<T>
    {
        /// <summary>
        /// Enumerates all available "property names".
        /// </summary>
        IEnumerable<string> PropertyNames { get; }

        /// <summary>
        /// Sets the value of the property designated by <paramref name="propertyName"/>.
        /// </summary>
        /// <param name="propertyName">The name of the property to be set.</param>
        /// <param name="propertyValue">The value to be set.</param>
        void SetProperty(string propertyName, T propertyValue);

        /// <summary>
        /// Gets the value of the property designated by <paramref name="propertyName"/>.
        /// </summary>
        /// <param name="propertyName">The name of the property to get the value of.</param>
        /// <returns>The value of the <paramref name="propertyName"/> property.</returns>
        T GetProperty(string propertyName);
    }
}
