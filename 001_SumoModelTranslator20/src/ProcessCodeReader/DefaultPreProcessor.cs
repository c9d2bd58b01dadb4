/*
 * Implements IPreProcess with no effect on properties: both ExecuteOn overloads leave their input
 * unchanged, Contains finds no key, and Replace normalizes two characters.
 */
using System.Collections;
using System.Collections.Generic;
using Utl;

namespace ProcessCodeReader
{
    public class DefaultPreProcessor : IPreProcess
    {
        public void ExecuteOn<T>(IList<T> source, params string[] propertyNames)
        where T: IProvideSumoProperty<string>, IClone<T>
        {
            
        }

        public void ExecuteOn<T>(T source, params string[] propertyNames)
            where T : IProvideSumoProperty<string>, IClone<T>
        {
           
        }

        public string Replace(string source)
        {
            // Turns the micro sign into Greek mu and the one-glyph Celsius sign into the two
            // characters "°C"; a null source throws.
            return source.Replace('µ', 'μ').Replace("℃", "°C");
        }

        public bool Contains(string key)
        {
            return false;
        }
    }
}
