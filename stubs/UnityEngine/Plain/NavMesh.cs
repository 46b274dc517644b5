// Stand-in for UnityEngine.AI (NavMesh, NavMeshHit, NavMeshPath, NavMeshPathStatus, NavMeshAgent,
// NavMeshObstacle): there is no baked navigation mesh, so the host's floor (Physics.floor), or with
// none the whole world, counts as walkable: sampling finds the nearest point of it, a path is the
// straight line from start to end, and an agent walks that line to its destination at its speed,
// once a frame.
using System.Collections.Generic;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathPartial = 1,
		PathInvalid = 2
	}

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public int mask { get; set; }
		public bool hit { get; set; }
	}

	public class NavMeshPath
	{
		private Vector3[] _corners = new Vector3[0];

		public NavMeshPathStatus status { get; private set; } = NavMeshPathStatus.PathInvalid;
		public Vector3[] corners => (Vector3[])_corners.Clone();

		public int GetCornersNonAlloc(Vector3[] results)
		{
			int count = Mathf.Min(results.Length, _corners.Length);
			System.Array.Copy(_corners, results, count);
			return count;
		}

		internal void SetStraight(Vector3 start, Vector3 end)
		{
			_corners = new[] { start, end };
			status = NavMeshPathStatus.PathComplete;
		}
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		/// <summary>Unity's built-in areas and the project's own, by index.</summary>
		private static readonly List<string> s_areaNames = new List<string> { "Walkable", "Not Walkable", "Jump", "Road" };

		/// <summary>The area index of a name, or -1 when there is no such area.</summary>
		public static int GetAreaFromName(string areaName) => s_areaNames.IndexOf(areaName);

		/// <summary>
		/// The nearest point of the host's floor (Physics.floor: its top, across its bounds), if it lies within
		/// maxDistance; with no floor, the point itself.
		/// </summary>
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			Vector3 position = sourcePosition;
			if (Physics.floor)
			{
				Bounds bounds = Physics.floor.bounds;
				position = new Vector3(Mathf.Clamp(position.x, bounds.min.x, bounds.max.x), Physics.floor.transform.position.y,
					Mathf.Clamp(position.z, bounds.min.z, bounds.max.z));
			}
			float distance = Vector3.Distance(sourcePosition, position);
			if (distance > maxDistance)
			{
				hit = new NavMeshHit();
				return false;
			}
			hit = new NavMeshHit { position = position, normal = Vector3.up, distance = distance, mask = 1, hit = true };
			return true;
		}

		/// <summary>The straight line from source to target, complete.</summary>
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.SetStraight(sourcePosition, targetPosition);
			return true;
		}
	}

	public class NavMeshAgent : Behaviour
	{
		/// <summary>The agents given a destination, walked once a frame before the scripts' updates.</summary>
		private static readonly List<NavMeshAgent> s_walking = new List<NavMeshAgent>();

		static NavMeshAgent()
		{
			EngineLoop.BeforeUpdate += WalkAll;
		}

		private Vector3? _nextPosition;
		private Vector3? _destination;
		private Vector3 _velocity;

		public float speed = 3.5f;
		public float stoppingDistance;
		public float baseOffset;
		public bool updatePosition = true;
		public bool isStopped;

		/// <summary>Paths are worked out at once.</summary>
		public bool pathPending => false;

		public bool isOnNavMesh => isActiveAndEnabled;

		/// <summary>The agent's simulated position: its transform's, unless set apart from it.</summary>
		public Vector3 nextPosition
		{
			get { return _nextPosition ?? transform.position; }
			set
			{
				_nextPosition = value;
				if (updatePosition)
					transform.position = value;
			}
		}

		/// <summary>The straight path from where the agent is to its destination.</summary>
		public NavMeshPath path
		{
			get
			{
				NavMeshPath result = new NavMeshPath();
				if (_destination.HasValue)
					result.SetStraight(nextPosition, _destination.Value);
				return result;
			}
		}

		/// <summary>Straight-line distance to the destination; 0 with no path.</summary>
		public float remainingDistance => _destination.HasValue ? Vector3.Distance(nextPosition, _destination.Value) : 0f;

		public bool SetDestination(Vector3 target)
		{
			if (!isOnNavMesh)
				return false;
			_destination = target;
			if (!s_walking.Contains(this))
				s_walking.Add(this);
			return true;
		}

		/// <summary>
		/// Each walking agent that is on and not stopped moves along the straight line toward its destination at its
		/// speed (the floor is flat), until it is within its stopping distance. One that is off leaves the mesh, and is
		/// placed where its transform is once it is on again.
		/// </summary>
		private static void WalkAll()
		{
			s_walking.RemoveAll(agent => agent == null);
			foreach (NavMeshAgent agent in s_walking)
			{
				agent._velocity = Vector3.zero;
				if (!agent.isActiveAndEnabled)
					agent._nextPosition = null;
				if (!agent.isActiveAndEnabled || agent.isStopped || !agent._destination.HasValue || agent.remainingDistance <= agent.stoppingDistance || Time.deltaTime <= 0f)
					continue;
				Vector3 from = agent.nextPosition;
				agent.nextPosition = Vector3.MoveTowards(from, agent._destination.Value, agent.speed * Time.deltaTime);
				agent._velocity = (agent.nextPosition - from) / Time.deltaTime;
			}
		}
	}

	public class NavMeshObstacle : Behaviour
	{
		public bool carving;
		public bool carveOnlyStationary = true;
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}
}
