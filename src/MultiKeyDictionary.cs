/*
 * A two-level dictionary: each outer key maps to an inner dictionary from a second key to a value.
 */
using System.Collections.Generic;

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    public Dictionary<T2, T3> this[T1 key]
    {
        get
        {
			// Reading an absent outer key inserts and returns an empty inner dictionary, so this
			// getter changes the collection.
			if (!ContainsKey (key)) {
				Add (key, new Dictionary<T2, T3> ());
			}
			Dictionary<T2, T3> result;
			TryGetValue (key, out result);

			return result;
        }
    }

    public bool ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> result;
        // A missing outer key leaves result null, giving false without inserting anything.
        TryGetValue(key1, out result);

        if (result == null)
        {
            return false;
        }

        return result.ContainsKey(key2);
    }
}
