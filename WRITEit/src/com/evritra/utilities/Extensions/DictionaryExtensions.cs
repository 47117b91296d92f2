using System.Collections.Generic;

namespace com.evritra.utilities.Extensions
{
    /// <summary>
    /// Small helpers on collections used by MainWindow.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>True when the dictionary holds at least one entry.</summary>
        public static bool HasItems<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            return dictionary != null && dictionary.Count > 0;
        }
    }
}
