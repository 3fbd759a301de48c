/*
 * Exposes the protected members of NameObjectCollectionBase as a public string-keyed collection,
 * with index and key access, bulk key and value arrays, and add, remove and clear operations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LogViewLib
{
	public class NameObjectCollection : NameObjectCollectionBase
	{
		public NameObjectCollection() { }

		/// <summary>
		/// Read-only is set after copying, because adding to a read-only NameObjectCollectionBase
		/// throws; the dictionary's keys must be strings.
		/// </summary>
		public NameObjectCollection(IDictionary d, bool bReadOnly)
		{
			foreach (DictionaryEntry de in d) BaseAdd((string)de.Key, de.Value);
			this.IsReadOnly = bReadOnly;
		}

		public DictionaryEntry this[int index]
		{
			get
			{
				// Each call overwrites the shared _de field and returns a copy of it, since
				// DictionaryEntry is a struct.
				_de.Key = BaseGetKey(index);
				_de.Value = BaseGet(index);
				return _de;
			}
		}

		private DictionaryEntry _de;

		public object this[string key]
		{
			get { return BaseGet(key); }
			// Sets the first entry with this key, or adds one when none exists; Add instead
			// appends even when the key is already present.
			set { BaseSet(key, value); }
		}

		public string[] AllKeys
		{
			get { return BaseGetAllKeys(); }
		}


		public Array AllValues
		{
			get { return BaseGetAllValues(); }
		}

		public string[] AllStringValues
		{
			get
			{
				// Every value must be a string or null, or the conversion to a string array fails.
				return (string[])BaseGetAllValues(Type.GetType("System.String"));
			}
		}

		public bool HasKeys
		{
			get	{	return BaseHasKeys(); }
		}

		public void Add(string key, object value)
		{
			BaseAdd(key, value);
		}

		public void Remove(string key)
		{
			BaseRemove(key);
		}

		public void Remove(int index)
		{
			BaseRemoveAt(index);
		}

		public void Clear()
		{
			BaseClear();
		}
	}
}
