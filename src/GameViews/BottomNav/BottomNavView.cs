/*
 * Ties the bottom navigation panel to its animator and its child fog panel. Awake finds the canvas
 * child, then the panel under it, and hands that panel's Animator to the inherited show/hide
 * logic. Each change of the shown value first resets the fog panel's alpha, then lets the base
 * class react.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using GameObject = UnityEngine.GameObject;
using GameData;
using Game.Player;

namespace GameViews.BottomNav {
    public class BottomNavView : ShowHideViewUsingAnimatorBase, IBottomNavView {

        public IFoggPanelView foggPanelView {
            get;
            set;
        }

        GameObject bottomNavViewUIObj;

        GameData.IGameData gameData { get { return GameData.Static.gameData; } }
        IPlayer player { get { return Game.Static.player; } }

        void Awake() {
            foggPanelView = GetComponentInChildren<IFoggPanelView>();

            var BottomNavViewCanvasObj = gameObject.FindChildWithName("BottomNavViewCanvas");
            bottomNavViewUIObj = BottomNavViewCanvasObj.FindChildWithName("BottomNavView");
            showHideAnimator = bottomNavViewUIObj.GetComponent<Animator>();
        }

        protected override void OnShownValueChanged() {
            // Awake must have run first, because this dereferences the fog panel found there.
            foggPanelView.InitialiseFoggAlpha();

            base.OnShownValueChanged();
        }
    }
}
