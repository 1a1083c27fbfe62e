/*
 * Globe input read as a 2D move vector and a float zoom.
 */
using UnityEngine;

public interface IGameInput
{
    Vector2 globeMove { get; }
    float globeZoom { get; }
}
