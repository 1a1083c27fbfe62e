/*
 * Asset pairing a sprite with a scale (default 1) and an offset; ToString prints the asset's name
 * and these three values on one line.
 */
using UnityEngine;

public class TransportImageData : ScriptableObject {
    public Sprite sprite;
    public float scale = 1;
    public Vector2 offset;

    public override string ToString() {
        return string.Format("Name: {0}, Sprite: {1}, Scale: {2}, Offset: {3}", this.name, this.sprite, this.scale, this.offset);
    }
}
