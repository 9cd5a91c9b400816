using System.Collections.Generic;
using System.Windows;

namespace CyberCafeMonitorClient
{
    public static class ResourceDictionaryExtensions
    {
        /// <summary>
        /// This static map keeps every dictionary passed to SetName reachable for the life of the
        /// process.
        /// </summary>
        private static readonly Dictionary<ResourceDictionary, string> _mapping = new Dictionary<ResourceDictionary, string>();

        /// <summary>
        /// Sets the name.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="value">The value.</param>
        public static void SetName(ResourceDictionary element, string value)
        {
            // A repeated call overwrites the earlier name, and a null element throws
            // ArgumentNullException.
            _mapping[element] = value;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public static string GetName(this ResourceDictionary element)
        {
            // A dictionary that never had a name set yields null rather than throwing.
            if (!_mapping.ContainsKey(element))
            {
                return null;
            }

            return _mapping[element];
        }
    }
}
