// Stand-in for UnityScript's runtime library (UnityScript.Lang): the growable Array and the length
// extension that scripts converted from UnityScript call. No registry serves it.
using System.Collections;

namespace UnityScript.Lang
{
	public class Array : IEnumerable
	{
		readonly ArrayList items;
		public Array() { items = new ArrayList(); }
		public Array(IEnumerable collection) { items = new ArrayList(); if (collection != null) foreach (object o in collection) items.Add(o); }
		public int length { get { return items.Count; } }
		public object this[int index] { get { return items[index]; } set { items[index] = value; } }
		public void Push(object value) { items.Add(value); }
		public void push(object value) { items.Add(value); }
		public void Clear() { items.Clear(); }
		public System.Array ToBuiltin(System.Type type) { return items.ToArray(type); }
		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}

	public static class Extensions
	{
		public static int get_length(System.Array a) { return a == null ? 0 : a.Length; }
	}
}
