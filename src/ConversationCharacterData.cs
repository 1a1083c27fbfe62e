/*
 * Asset holding a character sprite with scale, offset and pivot values; the pivot defaults to
 * (0.1, 0.55).
 */
using UnityEngine;

public class ConversationCharacterData : ScriptableObject {
    
    public Sprite sprite;
    public float scaleFactor;
    public Vector2 offset;
    public Vector2 pivot = new Vector2(0.1f, 0.55f);

}
