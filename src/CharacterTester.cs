/*
 * Editor helper that previews conversation character images on a child ConversationCharacter.
 * Character data assets are loaded lazily from the "Character Placements" Resources folder.
 * Context-menu commands step to the previous, next or a random asset. Because it runs in edit
 * mode, Update reapplies the selected data every frame, so a change to characterData in the
 * inspector shows at once.
 */
using UnityEngine;

using GameViews.Converse;

[ExecuteInEditMode]
public class CharacterTester : MonoBehaviour
{
	ConversationCharacter character;
	ConversationCharacterData[] characters;
	public ConversationCharacterData characterData;

	private void CheckData()
	{
		// The child component is looked up again on every call, so it follows changes to the
		// hierarchy.
		character = GetComponentInChildren<ConversationCharacter>();
		
		// Assets are loaded only when IsNullOrEmpty reports the array as null or empty, so later
		// calls reuse them.
		if(characters.IsNullOrEmpty())
		{
			GetCharacters();
		}
	}

	void Start()
	{
		CheckData();
	}

	[ContextMenu("Get Previous Character")]
	public void GetPreviousCharacter()
	{
		CheckData();
		
		int characterDataIndex = characters.FindIndex(characterData);
		// The neighbour is read through GetRepeating using the current index minus one.
		characterData = characters.GetRepeating(characterDataIndex - 1);
		UpdateCharacter(characterData);
	}


	[ContextMenu("Get Next Character")]
	public void GetNextCharacter()
	{
		CheckData();
		
		int characterDataIndex = characters.FindIndex(characterData);
		characterData = characters.GetRepeating(characterDataIndex + 1);
		UpdateCharacter(characterData);
	}

	[ContextMenu("Get Random Character")]
	public void GetRandomCharacter()
	{
		CheckData();
		
		characterData = characters.GetRandomItem();
		UpdateCharacter(characterData);
	}
	
	//-----------------------------------------------
#pragma warning disable 0219, 0168
	void Update()
	{
		// Nothing is applied until characterData is set. Update relies on character having been
		// found by an earlier CheckData call.
		if(characterData != null)
			UpdateCharacter(characterData);
	}

	void UpdateCharacter(ConversationCharacterData _characterData)
	{
		character.SetImage(_characterData);
	}
	
	void GetCharacters()
	{
		characters = Resources.LoadAll<ConversationCharacterData>("Character Placements");
	}
}
