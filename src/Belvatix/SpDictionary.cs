/*
 * A Dictionary that also offers its Count and Keys through the lowercase count and keys
 * properties.
 */
using System.Collections.Generic;

namespace Belvatix
{
    class SpDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public int count
        {
            get { return Count; }
        }

        public KeyCollection keys
        {
            get { return Keys; }
        }
    }
}
