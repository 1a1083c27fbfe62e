/*
 * Serializable container class binding IUnifiedContainer to IGame, adding no members.
 */
using System;
using UnityEngine;

namespace Game
{
    [Serializable]
    public class IGameContainer : IUnifiedContainer<IGame>
    {
    }
}
