/*
 * Builds the object trees that the landmark, character and transport editor testers expect, then
 * checks each tester's Next, Previous and Random against the placement assets loaded from
 * Resources. For each tester it also checks that the chosen asset's sprite reaches the image it
 * previews. Next and Previous follow the order Resources.LoadAll returns and wrap round at both
 * ends. All three testers run in one test, one after another, and GameScenes.exceptions must still
 * be empty at the end. NUnit runs TearDown's GameScenes.Unload even when an assertion fails.
 */
using System;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using GameViews.Cloud;
using GameViews.Converse;
using GameViews.Globe.Impl;

/// <summary>
/// The editor testers, driven as the Unity Editor drives them: an object holding the tester and,
/// under it, the image it previews; then the context menu's Next, Previous and Random.
/// </summary>
public class EditorTesterTests
{
	[TearDown]
	public void TearDown()
	{
		GameScenes.Unload();
	}

	[Test]
	public void TestersStepThroughThePlacementsTheImagesShow()
	{
		GameScenes.LoadData();

		// A city's image shows the city's landmark placement once started; the tester starts from it.
		GameObject landmarkObject = global::Build.Object("LandmarkTester", null);
		GameObject cityImage = global::Build.Object("CityImage", landmarkObject.transform, typeof(Animator));
		// The chain CityImage, WithAspectOffset, WithPivotOffset, WithCustomOffset is built by
		// hand. The SpriteRenderer on its innermost object is the one compared with the chosen
		// placement's sprite at the end.
		GameObject pivot = global::Build.Object("WithPivotOffset", global::Build.Object("WithAspectOffset", cityImage.transform).transform);
		var renderer = global::Build.Object("WithCustomOffset", pivot.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		var landmark = cityImage.AddComponent<CityLandmarkImage>();
		landmark.cityName = "Paris";
		EngineLoop.RunFrame();
		Assert.AreEqual("Paris", landmark.imagePlacementInfo.name);
		// The tester is added only after that frame, so the placement it reads is the one the
		// image already shows, which AreSame checks.
		var landmarkTester = landmarkObject.AddComponent<LandmarkTester>();
		Assert.AreSame(landmark.imagePlacementInfo, landmarkTester.landmarkData);

		LandmarkImageData[] landmarks = Resources.LoadAll<LandmarkImageData>("Landmark Placements");
		// Finds where Paris's asset sits in the Resources order that Next and Previous step
		// through.
		int parisIndex = Array.IndexOf(landmarks, landmark.imagePlacementInfo);
		landmarkTester.GetNextLandmark();
		// With ten placements and Paris at index 9, Next gives (9 + 1) % 10 = 0 and wraps to the
		// first.
		Assert.AreSame(landmarks[(parisIndex + 1) % landmarks.Length], landmark.imagePlacementInfo);
		landmarkTester.GetPreviousLandmark();
		landmarkTester.GetPreviousLandmark();
		// One Next and two Previous leave the tester one before Paris. Adding landmarks.Length
		// keeps the index non-negative: with Paris at 0 of ten, (0 + 10 - 1) % 10 = 9.
		Assert.AreSame(landmarks[(parisIndex + landmarks.Length - 1) % landmarks.Length], landmark.imagePlacementInfo);
		landmarkTester.GetRandomLandmark();
		CollectionAssert.Contains(landmarks, landmark.imagePlacementInfo);
		Assert.AreSame(landmarkTester.landmarkData, landmark.imagePlacementInfo);
		EngineLoop.RunFrame();
		Assert.AreSame(landmark.imagePlacementInfo.sprite, renderer.sprite);

		// The cast and Fogg have their portraits among the tester's; with none chosen, Next takes
		// the first and Previous steps back round to the last.
		GameObject characterObject = global::Build.Object("CharacterTester", null);
		var character = global::Build.UI("CharacterImage", characterObject.transform, typeof(Image), typeof(ConversationCharacter)).GetComponent<ConversationCharacter>();
		var characterTester = characterObject.AddComponent<CharacterTester>();
		ConversationCharacterData[] characters = Resources.LoadAll<ConversationCharacterData>("Character Placements");
		var conversationData = GameResources.Static.conversationData;
		// AreEquivalent ignores order, so the Character Placements assets need only match the
		// portraits of the cast plus Fogg as a collection.
		CollectionAssert.AreEquivalent(characters, conversationData.castMembers.Values.Append(conversationData.fogg).Select(member => member.characterImage));
		characterTester.GetNextCharacter();
		Assert.AreSame(characters[0].sprite, character.image.sprite);
		characterTester.GetNextCharacter();
		Assert.AreSame(characters[1].sprite, character.image.sprite);
		characterTester.GetPreviousCharacter();
		characterTester.GetPreviousCharacter();
		// The two Previous calls go from index 1 to 0, then wrap to the last.
		Assert.AreSame(characters[characters.Length - 1].sprite, character.image.sprite);
		characterTester.GetRandomCharacter();
		CollectionAssert.Contains(characters, characterTester.characterData);
		Assert.AreSame(characterTester.characterData.sprite, character.image.sprite);

		// The cloud's transport image, with no sprite shown: the tester starts from none.
		GameObject transportObject = global::Build.Object("TransportTester", null);
		GameObject transportImage = global::Build.UI("TransportImage", transportObject.transform);
		GameObject withShowHide = global::Build.UI("WithShowHideAnimation", transportImage.transform, typeof(Animator));
		Image shown = global::Build.UI("WithTransportOffset", withShowHide.transform, typeof(Image)).GetComponent<Image>();
		// _transportImage is set by hand to the innermost Image, where the chosen sprite and scale
		// are checked to land.
		transportImage.AddComponent<TransportImage>()._transportImage = shown;
		var transportTester = transportObject.AddComponent<TransportTester>();
		Assert.IsNull(transportTester.transportData);
		TransportImageData[] transports = Resources.LoadAll<TransportImageData>("Transport Placements");
		transportTester.GetNextTransport();
		Assert.AreSame(transports[0], transportTester.transportData);
		transportTester.GetPreviousTransport();
		// Previous from the first transport wraps round to the last.
		Assert.AreSame(transports[transports.Length - 1], transportTester.transportData);
		transportTester.GetRandomTransport();
		CollectionAssert.Contains(transports, transportTester.transportData);
		Assert.AreSame(transportTester.transportData.sprite, shown.sprite);
		// Only the x of the local scale is compared with the data's scale.
		Assert.AreEqual(transportTester.transportData.scale, shown.transform.localScale.x);

		// Checked last, so it covers every step of all three testers.
		CollectionAssert.IsEmpty(GameScenes.exceptions);
	}
}
