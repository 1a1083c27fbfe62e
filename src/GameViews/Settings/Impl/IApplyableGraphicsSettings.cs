/*
 * Contract for editors that hold a pending graphics value: report it, write it into the shared
 * data, or discard it.
 */
using UnityEngine;
using GameViews.Settings.Impl;

namespace GameViews.Settings.Impl {
	public interface IApplyableGraphicsSettings
	{
		bool hasChanges { get; }
		void ApplyChangesTo(ref GraphicsSettingsData settings);
		void DiscardPendingChanges();
	}
}
