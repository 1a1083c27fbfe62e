using System;
using System.Collections.Generic;

namespace Utils.Algorithms
{
	/// <summary>
	/// A* search over a graph whose edges are asked for as the search reaches each element.
	/// </summary>
	public class AStar<T>
	{
		/// <summary>
		/// The graph, as functions: the neighbours of an element, the real cost of a step, and an
		/// estimate of the cost between two elements that must never be more than the real one.
		/// </summary>
		public class LazyGraph
		{
			public Func<T, T, float> getLowestCostEstimateForMovementBetweenElementsFunc;
			public Func<T, T, float> getActualCostForMovementBetweenElementsFunc;
			public Func<T, List<T>> getElementsConnectedToElementFunc;
		}

		readonly LazyGraph _graph;

		public AStar(LazyGraph graph)
		{
			_graph = graph;
		}

		/// <summary>
		/// The cheapest path from start to end, both included, or null when there is none.
		/// </summary>
		public List<T> Calculate(T start, T end)
		{
			var comparer = EqualityComparer<T>.Default;
			var costSoFar = new Dictionary<T, float>(comparer);
			var cameFrom = new Dictionary<T, T>(comparer);
			var closed = new HashSet<T>(comparer);
			var open = new List<KeyValuePair<T, float>>();

			costSoFar[start] = 0f;
			open.Add(new KeyValuePair<T, float>(start, _graph.getLowestCostEstimateForMovementBetweenElementsFunc(start, end)));

			while (open.Count > 0)
			{
				int bestIndex = 0;
				for (int i = 1; i < open.Count; i++)
				{
					if (open[i].Value < open[bestIndex].Value)
					{
						bestIndex = i;
					}
				}
				T current = open[bestIndex].Key;
				open.RemoveAt(bestIndex);

				if (closed.Contains(current))
				{
					continue;
				}
				if (comparer.Equals(current, end))
				{
					return PathTo(end, start, cameFrom, comparer);
				}
				closed.Add(current);

				foreach (var next in _graph.getElementsConnectedToElementFunc(current))
				{
					if (closed.Contains(next))
					{
						continue;
					}
					float cost = costSoFar[current] + _graph.getActualCostForMovementBetweenElementsFunc(current, next);
					float knownCost;
					if (!costSoFar.TryGetValue(next, out knownCost) || cost < knownCost)
					{
						costSoFar[next] = cost;
						cameFrom[next] = current;
						open.Add(new KeyValuePair<T, float>(next, cost + _graph.getLowestCostEstimateForMovementBetweenElementsFunc(next, end)));
					}
				}
			}
			return null;
		}

		static List<T> PathTo(T end, T start, Dictionary<T, T> cameFrom, IEqualityComparer<T> comparer)
		{
			var path = new List<T> { end };
			T current = end;
			while (!comparer.Equals(current, start))
			{
				current = cameFrom[current];
				path.Add(current);
			}
			path.Reverse();
			return path;
		}
	}
}
