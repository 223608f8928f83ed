/*
 * Looks sprites up by name, ignoring case. Initialize maps each sprite's upper-cased name to its
 * array index once and disables the component. GetSprite rebuilds the map if it is missing or
 * empty before indexing.
 */
using UnityEngine;
using System.Collections.Generic;

public class sc_SpriteAtlas : MonoBehaviour {
	
	private Dictionary<string, int> spriteDictionary = new Dictionary<string, int>();
	public Sprite[] sprites;
	bool initialized;
	
	// Use this for initialization
	void Awake () {
		Initialize();
	}
	
	void Start()
	{
		Initialize();
	}
	
	void Initialize()
	{
		if(initialized) return;
		
		initialized = true;
		enabled = false;
		
		spriteDictionary = new Dictionary<string, int>(sprites.Length);
		for(int i=0; i<sprites.Length; i++)
		{
			// With duplicate names, the last index wins.
			spriteDictionary[sprites[i].name.ToUpperInvariant()] = i;
		}
	}
	
	public Sprite GetSprite(string spriteName)
	{
		
		// Also rebuilds when called before Awake; with an empty array, this rebuild repeats on
		// every call.
		if(initialized == false || spriteDictionary == null ||  spriteDictionary.Keys.Count == 0)
		{
			initialized = false;
			Initialize();
		}
		
		try{
			return sprites[spriteDictionary[spriteName.ToUpperInvariant()]];
		}
		catch(System.Collections.Generic.KeyNotFoundException)
		{
			Debug.LogError("SPRITE ATLAS: Key not found: " + spriteName);
			return null;
		}
	}
	
	bool Validate()
	{
		bool failed = false;
		return !failed;
	}
}
