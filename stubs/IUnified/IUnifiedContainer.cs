// Stand-in for the inspector helper that serialises a reference to an interface: a container
// holding a UnityEngine.Object (a component) that implements TResult, read and set through Result.
using System;
using UnityEngine;

[Serializable]
public class IUnifiedContainer<TResult> where TResult : class
{
	[SerializeField]
	private UnityEngine.Object _object;

	[NonSerialized]
	private TResult _result;

	/// <summary>The referenced implementer, or null. An engine object is kept in the serialised
	/// field, so copies of the owner keep the reference; anything else is held as it is.</summary>
	public TResult Result
	{
		get
		{
			if (_object != null)
			{
				return _object as TResult;
			}
			return _result;
		}
		set
		{
			_object = value as UnityEngine.Object;
			_result = _object != null ? null : value;
		}
	}
}
