// Stand-in for the InControl input library: named actions bound to keys, read from the engine
// stand-in's keyboard state, and one- and two-axis actions made of them. No controller is ever
// attached, so controller bindings never fire.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	public enum Key
	{
		A, D, E, Q, S, W, LeftArrow, RightArrow, UpArrow, DownArrow, Equals, Minus
	}

	public enum InputControlType
	{
		LeftStickLeft, LeftStickRight, LeftStickUp, LeftStickDown, RightStickUp, RightStickDown
	}

	public class PlayerAction
	{
		readonly List<KeyCode> _keys = new List<KeyCode>();

		public string name { get; private set; }

		public PlayerAction(string name)
		{
			this.name = name;
		}

		public void AddDefaultBinding(Key key)
		{
			_keys.Add(ToKeyCode(key));
		}

		/// <summary>
		/// InControl's AddDefaultBinding with a control type binds that controller input to the
		/// action; this stub keeps nothing, so such a binding never adds to Value.
		/// </summary>
		public void AddDefaultBinding(InputControlType control)
		{
		}

		public float Value
		{
			get
			{
				foreach (KeyCode key in _keys)
					if (Input.GetKey(key))
						return 1f;
				return 0f;
			}
		}

		static KeyCode ToKeyCode(Key key)
		{
			switch (key)
			{
				case Key.Equals: return KeyCode.Equals;
				case Key.Minus: return KeyCode.Minus;
				default: return (KeyCode)System.Enum.Parse(typeof(KeyCode), key.ToString());
			}
		}
	}

	public class PlayerOneAxisAction
	{
		readonly PlayerAction _negative, _positive;

		public PlayerOneAxisAction(PlayerAction negative, PlayerAction positive)
		{
			_negative = negative;
			_positive = positive;
		}

		public float Value
		{
			get { return _positive.Value - _negative.Value; }
		}
	}

	public class PlayerTwoAxisAction
	{
		readonly PlayerOneAxisAction _x, _y;

		public PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
		{
			_x = new PlayerOneAxisAction(negativeX, positiveX);
			_y = new PlayerOneAxisAction(negativeY, positiveY);
		}

		public Vector2 Value
		{
			get { return new Vector2(_x.Value, _y.Value); }
		}
	}

	public abstract class PlayerActionSet
	{
		readonly List<PlayerAction> _actions = new List<PlayerAction>();

		protected PlayerAction CreatePlayerAction(string name)
		{
			var action = new PlayerAction(name);
			_actions.Add(action);
			return action;
		}

		protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negative, PlayerAction positive)
		{
			return new PlayerOneAxisAction(negative, positive);
		}

		protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
		{
			return new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY);
		}

		public void Destroy()
		{
			_actions.Clear();
		}
	}
}
