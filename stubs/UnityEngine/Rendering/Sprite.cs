// Stand-in for Unity's Sprite: a rectangle of a texture with a pivot; bounds in world units (100 pixels per unit).
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public Bounds bounds => new Bounds((rect.size * 0.5f - pivot) / pixelsPerUnit, rect.size / pixelsPerUnit);

		/// <summary>pivot is normalised (0.5, 0.5 = centre), as in Unity.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
			new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };

		/// <summary>Stand-in only: the blank sprite (on a blank texture) that Resources gives for an art file.</summary>
		public static Sprite Placeholder(string name, int width = 64, int height = 64)
		{
			Sprite sprite = Create(Texture2D.Placeholder(name, width, height), new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}
	}
}
