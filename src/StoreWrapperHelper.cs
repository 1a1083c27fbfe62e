/*
 * Starts the current store, validates it in the background and keeps the result for StoreWrapper
 * to read. A coroutine waits for the store to initialise, then waits briefly for a sign-in name
 * before requesting validation. The validation callback sets a lock-guarded result, and destroying
 * the component shuts the store down.
 */
using System;
using System.Collections;
using UnityEngine;
using Utils;

public class StoreWrapperHelper : MonoBehaviour
{
	public StoreWrapper.ValidationResult validationResult
	{
		get
		{
			StoreWrapper.ValidationResult result = StoreWrapper.ValidationResult.Failed;
			object validationResultLock = this._validationResultLock;
			// Reads and writes go through one lock, so the callback's write and a caller's read
			// never interleave.
			lock (validationResultLock)
			{
				result = this._validationResult;
			}
			return result;
		}
		private set
		{
			object validationResultLock = this._validationResultLock;
			lock (validationResultLock)
			{
				this._validationResult = value;
			}
		}
	}

	public void InitAndBeginValidation()
	{
		Utils.Store.IStore currentStore = StoreWrapperHelper.currentStore;
		// Returns early once the store reports initialised, so repeat calls after that start no
		// second coroutine.
		if (currentStore.isInitialised)
		{
			return;
		}
		currentStore.Initialise();
		base.StartCoroutine(this.ValidateCoroutine());
	}

	private void OnDestroy()
	{
		this.Shutdown();
	}

	public void Shutdown()
	{
		Utils.Store.IStore currentStore = StoreWrapperHelper.currentStore;
		if (currentStore.isInitialised)
		{
			currentStore.ShutDown();
		}
	}

	public static Utils.Store.IStore currentStore
	{
		get
		{
			return Utils.Store.currentStore;
		}
	}

	private IEnumerator ValidateCoroutine()
	{
		while (!StoreWrapperHelper.currentStore.isInitialised)
		{
			yield return new WaitForSeconds(1f);
		}
		// Makes up to 30 one-second checks for a non-null display name, then validates whether or
		// not a name appeared.
		int numSigninChecks = 30;
		while (numSigninChecks > 0)
		{
			if (StoreWrapperHelper.currentStore.displayName != null)
			{
				break;
			}
			int num = numSigninChecks - 1;
			numSigninChecks = num;
			yield return new WaitForSeconds(1f);
		}
		StoreWrapperHelper.currentStore.ValidateAsync(new Action<Utils.Store.ValidationResult>(this.OnValidationCheckFinished));
		yield break;
	}

	/// <summary>
	/// Any result other than Passed, Uncertain or Failed leaves the stored value unchanged, which
	/// is Incomplete until a callback sets it.
	/// </summary>
	private void OnValidationCheckFinished(Utils.Store.ValidationResult validationResult)
	{
		if (validationResult == Utils.Store.ValidationResult.Passed)
		{
			this.validationResult = StoreWrapper.ValidationResult.Passed;
		}
		else if (validationResult != Utils.Store.ValidationResult.Uncertain)
		{
			if (validationResult == Utils.Store.ValidationResult.Failed)
			{
				this.validationResult = StoreWrapper.ValidationResult.Failed;
			}
		}
		else
		{
			this.validationResult = StoreWrapper.ValidationResult.Uncertain;
		}
	}

	private StoreWrapper.ValidationResult _validationResult;

	private object _validationResultLock = new object();
}
