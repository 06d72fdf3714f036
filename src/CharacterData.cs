using System;
using System.Collections.Generic;

namespace JalsaTor
{
public class CharacterData
{
	public string dir = "";
	
	public List<string> characts = new List<string>();
	public List<string> questions = new List<string>();
	
	public string getCharacterName()
	{
		string charactername = dir;
		
		// If dir has no dot, or the dot is at position 0 or 1, dir is returned unchanged.
		int index = charactername.IndexOf(".");
		if (index > 1)
			charactername = dir.Substring(0, 1).ToUpper() + dir.Substring(1, index - 1).ToLower();
		return charactername;
	}

}
}
