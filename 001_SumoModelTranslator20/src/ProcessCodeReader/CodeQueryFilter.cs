/*
 * A string-keyed property bag whose well-known keys name the type, info, name and advanced fields
 * of a code line or table header.
 */
using System;
using System.Collections.Generic;

namespace ProcessCodeReader
{
    public sealed class CodeQueryFilter : Utl.IProvideSumoProperty<string>
    {
        public const string Type        = "$type";
        public const string Info        = "$info";
        public const string Name        = "$name";
        public const string Advanced    = "$adv";

        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public IEnumerable<string> PropertyNames => properties.Keys;

        public void SetProperty( string propertyName, string propertyValue )
        {
            // Setting an existing name overwrites its value instead of throwing.
            properties[propertyName] = propertyValue;
        }

        public string GetProperty( string propertyName )
        {
            // Unknown names give null rather than an exception.
            return properties.TryGetValue( propertyName, out var propertyValue ) ? propertyValue : null;
        }
    }
}
