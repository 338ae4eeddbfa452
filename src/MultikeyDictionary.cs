/*
 * A two-level dictionary whose indexer creates an empty inner dictionary on first access. The
 * two-key ContainsKey checks both levels without creating anything.
 */
using System.Collections.Generic;


public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>> {

	public Dictionary<T2, T3> this [T1 key] {
		get {
			if (!ContainsKey (key))
				Add (key, new Dictionary<T2, T3> ());
			Dictionary<T2, T3> myObj;
			this.TryGetValue (key, out myObj);
			return myObj;
		}
	}

	public bool ContainsKey (T1 key1, T2 key2) {
		Dictionary<T2, T3> myObj;
		this.TryGetValue (key1, out myObj);
		if (myObj == null)
			return false;
		return myObj.ContainsKey (key2);
	}
}
