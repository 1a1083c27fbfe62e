/*
 * Registers the story custom content classes with CustomContentElement under their string tag
 * names.
 */
using Teltedor;
using UnityEngine;

public class StoryCustomClassRegister : MonoBehaviour {

    void Awake() {
        CustomContentElement.RegisterCustomClass("InsertClueFromGenericLocal", typeof(InsertClueFromGenericLocal));
        CustomContentElement.RegisterCustomClass("NextHeadingStyle", typeof(NextHeadingStyle));
    }
}
