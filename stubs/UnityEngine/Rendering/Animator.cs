// Stand-in for Unity's Animator and AnimatorStateInfo: parameters plus a small state machine that scene code
// sets up the way a controller asset would (AddState / AddTransition are stand-in only).
// The machine advances in the frame loop (Update message) by Time.deltaTime x speed; transitions are instant.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string m_Name;

		public int shortNameHash { get; internal set; }
		public int fullPathHash { get; internal set; }
		/// <summary>Time in the state over its length; its whole part counts the loops (it keeps growing past 1, as in Unity).</summary>
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public bool loop { get; internal set; }
		public float speed { get; internal set; }

		public bool IsName(string name) => name == m_Name || name == Animator.kBaseLayer + m_Name;
	}

	public class Animator : Behaviour
	{
		internal const string kBaseLayer = "Base Layer.";

		class State
		{
			public string name;
			public float length;
			public bool loop;
			public readonly List<Transition> transitions = new List<Transition>();
		}

		class Transition
		{
			public State to;
			public int parameter;       // 0: when the state's clip has played to its end
			public bool value;
		}

		/// <summary>The states and transitions (what the controller asset holds); shared by clones of the animator.</summary>
		class Controller
		{
			public readonly Dictionary<string, State> states = new Dictionary<string, State>();
			public State defaultState;
		}

		Controller m_Controller = new Controller();
		// Parameters and the current state are each animator's own (a clone starts afresh).
		readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		readonly HashSet<int> m_Triggers = new HashSet<int>();
		[System.NonSerialized] State m_Current;
		[System.NonSerialized] float m_TimeInState;

		public float speed = 1f;

		/// <summary>CRC-32 of the UTF-8 name, as a signed int.</summary>
		public static int StringToHash(string name) => unchecked((int)Crc32.Compute(Encoding.UTF8.GetBytes(name ?? "")));

		// ---- stand-in only: the controller asset ----

		/// <summary>Stand-in only: adds a state whose clip lasts length seconds; the first state added is the default.</summary>
		public void AddState(string name, float length, bool loop)
		{
			var state = new State { name = name, length = length, loop = loop };
			m_Controller.states[name] = state;
			if (m_Controller.defaultState == null) { m_Controller.defaultState = state; m_Current = state; m_TimeInState = 0f; }
		}

		/// <summary>Stand-in only: from -> to when the bool parameter equals value, or when the trigger of that name
		/// is set (the trigger is used up); with a null parameter, when from's clip has played to its end.</summary>
		public void AddTransition(string from, string to, string boolOrTrigger, bool value = true) =>
			m_Controller.states[from].transitions.Add(MakeTransition(to, boolOrTrigger, value));

		Transition MakeTransition(string to, string parameter, bool value) =>
			new Transition { to = m_Controller.states[to], parameter = parameter != null ? StringToHash(parameter) : 0, value = value };

		// ---- parameters ----

		public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
		public void SetBool(int id, bool value) { m_Bools[id] = value; }
		public bool GetBool(int id) => m_Bools.TryGetValue(id, out bool v) && v;
		public void SetTrigger(int id) { m_Triggers.Add(id); }

		// ---- states ----


		public int layerCount => 1;
		/// <summary>Transitions here are instant, so never.</summary>
		public bool IsInTransition(int layerIndex) => false;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			State state = m_Current ?? m_Controller.defaultState;
			if (state == null) return default(AnimatorStateInfo);
			return new AnimatorStateInfo
			{
				m_Name = state.name,
				shortNameHash = StringToHash(state.name),
				fullPathHash = StringToHash(kBaseLayer + state.name),
				normalizedTime = state.length > 0f ? m_TimeInState / state.length : 1f,
				length = state.length,
				loop = state.loop,
				speed = speed,
			};
		}

		// Unity puts an animator back in its default state when it is enabled again.
		void OnEnable()
		{
			m_Current = m_Controller.defaultState;
			m_TimeInState = 0f;
		}

		void Update()
		{
			if (m_Current == null) return;
			m_TimeInState += Time.deltaTime * speed;
			Transition taken = Find(m_Current.transitions);
			if (taken == null) return;
			if (taken.parameter != 0) m_Triggers.Remove(taken.parameter);
			m_Current = taken.to;
			m_TimeInState = 0f;
		}

		Transition Find(List<Transition> transitions)
		{
			foreach (Transition t in transitions)
			{
				bool met = t.parameter == 0
					? m_TimeInState >= m_Current.length
					: (t.value && m_Triggers.Contains(t.parameter)) || GetBool(t.parameter) == t.value;
				if (met) return t;
			}
			return null;
		}
	}
}
