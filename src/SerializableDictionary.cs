using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable dictionary that can be serialized in unity inspector
/// </summary>
/// <typeparam name="Tk"> Key class </typeparam>
/// <typeparam name="Tv"> Value class </typeparam>
[System.Serializable]
public class SerializableDictionary<Tk,Tv>
{
	// This is the actual dictionary
	private Dictionary<Tk, Tv> dictionary;
	// Unity can serialize these
	[SerializeField]
	private List<Tk> keys;
	/// <summary>
	/// values[i] belongs to keys[i]; every change must keep both lists the same length and order.
	/// </summary>
	[SerializeField]
	private List<Tv> values;

	/// <summary>
	/// Returns or sets the value of the given key
	/// </summary>
	/// <param name="key"> Key </param>
	/// <returns> Value </returns>
	public Tv this[Tk key]
	{
		set
		{
			FillDictionary();
			if (!dictionary.ContainsKey(key))
			{
				Add(key, value);
			}
			else
			{
				dictionary[key] = value;
				
				// Updates every matching entry so the lists stay in step with the dictionary.
				for (int i = 0; i < keys.Count; i++)
				{
					if (keys[i].Equals(key))
					{
						values[i] = value;
					}
				}
			}
		}
		get
		{
			FillDictionary();
			// Throws KeyNotFoundException for a missing key; check ContainsKey first.
			return dictionary[key];
		}
	}

	/// <summary>
	/// Check if a key exists in dictionary
	/// </summary>
	/// <param name="key"> Key to check </param>
	/// <returns> True if key exists </returns>
	public bool ContainsKey(Tk key)
	{
		FillDictionary();
		return dictionary.ContainsKey(key);
	}

	/// <summary>
	/// Adds a key-value pair to the dictionary.
	/// </summary>
	/// <param name="key"> Key </param>
	/// <param name="value"> Value </param>
	public void Add(Tk key, Tv value) 
	{
		FillDictionary();

		if (!dictionary.ContainsKey(key))
		{
			if (keys == null)
			{
				keys = new List<Tk>();
				values = new List<Tv>();
			}

			keys.Add(key);
			values.Add(value);
			dictionary.Add(key, value);
		}
		else
		{ 
			Debug.LogError("Dictionary already has key : " + key);
		}
	}

	/// <summary>
	/// Remove key from dictionary
	/// </summary>
	/// <param name="key"> Key to remove </param>
	public void Remove(Tk key)
	{
		FillDictionary();
		
		if (dictionary.ContainsKey(key))
		{
			// IndexOf removes only the first matching pair.
			int index = keys.IndexOf(key);
			keys.RemoveAt(index);
			values.RemoveAt(index);
			dictionary.Remove(key);
		}
		else
		{
			Debug.LogError("Dictionary doesn't have key : " + key);
		}
	}

	/// <summary>
	/// Fills the dictionary with serialized values.
	/// </summary>
	private void FillDictionary()
	{
		// The dictionary is not serialized, so it is rebuilt from the lists once, on first use.
		if (dictionary == null)
		{
			dictionary = new Dictionary<Tk, Tv>();
			
			if (keys != null)
			{
				for (int i = 0; i < keys.Count; i++)
				{
					// Assignment rather than Add: a repeated key keeps its last value instead of
					// throwing.
					dictionary[keys[i]] = values[i];
				}
			}
		}
	}
}
