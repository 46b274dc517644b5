// The arena hazards the game's code offers, placed in the arena scenes with the serialized fields their
// code reads: the Aquarium's crabs on their walk splines, the tentacle and a geyser; the Bug Museum's bug frames with
// rolly bugs and a rhino bug; the Junkyard's garbage manager with its pipes, trash bots and garbage; Tiny Tokyo's
// traffic, breakable buildings, train and trees. The prefabs the managers spawn are made once per boot. Art is blank;
// physics is plain (casts find nothing, so a curled critter stays curled until a test or the host moves it on).
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.AI;

namespace Host
{
	public static class ArenaHazards
	{
		static Crab _crabPrefab;
		static TrashBot _trashBotPrefab;
		static Garbage _garbagePrefab;
		static TinyVehicle _vehiclePrefab;
		static GameObject _rollyBugPrefab;

		/// <summary>Places the arena's hazards in the scene being built.</summary>
		public static void Build(GameScenes arena)
		{
			switch (arena)
			{
				case GameScenes.AQUARIUM:
					Crabs();
					Tentacle();
					Geyser();
					break;
				case GameScenes.BUG_MUSEUM:
					Bugs();
					break;
				case GameScenes.JUNKYARD:
					Junk();
					break;
				case GameScenes.TINY_TOKYO:
					Traffic();
					Buildings();
					Train();
					Trees();
					break;
			}
		}

		/// <summary>A critter's or actor's blank body: rigidbody, collider, animator and a model.</summary>
		static GameObject Body(GameObject go)
		{
			go.AddComponent<Rigidbody>();
			go.AddComponent<SphereCollider>();
			go.AddComponent<Animator>();
			PlayerSetup.Model(SceneFiller.Child(go, "Model"));
			return go;
		}

		static BezierSpline Line<T>(GameObject go, Vector3 from, Vector3 to) where T : BezierSpline
		{
			var spline = SceneFiller.Add<T>(go);
			Vector3 step = (to - from) / 3f;
			SceneFiller.Set(spline, "_points", new[] { from, from + step, from + step * 2f, to });
			return spline;
		}

		// ---- Aquarium ----

		/// <summary>The crab manager, then two walk splines climbing out of the water (they register on enable).</summary>
		static void Crabs()
		{
			if (!_crabPrefab)
			{
				GameObject go = Body(GameObject.CreatePrefab("Crab"));
				go.AddComponent<NavMeshAgent>();
				_crabPrefab = go.AddComponent<Crab>();
				GameObject states = SceneFiller.Child(go, "States");
				states.AddComponent<StateCache>();
				SceneFiller.Add<CrabGoToSplineState>(states);
				SceneFiller.Add<CrabWalkSplineState>(states);
				SceneFiller.Add<CrabWanderState>(states);
				SceneFiller.Add<CrabBallState>(states);
				SceneFiller.Add<CrabIdleState>(states);
				SceneFiller.Add<CrabPhysics>(go);
			}
			SceneFiller.Add<CrabManager>(SceneFiller.Child(null, "CrabManager"), ("_crabPrefab", _crabPrefab));
			for (int i = 0; i < 2; i++)
			{
				GameObject go = SceneFiller.Child(null, "CrabWalkSpline" + i);
				float x = i == 0 ? -10f : 10f;
				var spline = (CrabWalkSpline)Line<CrabWalkSpline>(go, new Vector3(x, -2f, 10f), new Vector3(x, 0f, 7f));
				spline.nodeData = new[]
				{
					new CrabSplineNodeData { normal = Vector3.up, yDirectionScale = 1f },
					new CrabSplineNodeData { normal = Vector3.up, yDirectionScale = 1f },
				};
			}
		}

		/// <summary>The tentacle: its arm (IK), the root its platforms hang on, the player and ball sensors and the poker.</summary>
		static void Tentacle()
		{
			GameObject go = SceneFiller.Child(null, "Tentacle");
			go.transform.position = new Vector3(0f, 0f, 12f);
			GameObject root = SceneFiller.Child(go, "TentacleRoot");
			var arm = SceneFiller.Child(root, "Arm").AddComponent<CCDIK>();
			arm.solver.bones = new[] { new IKSolverCCD.Bone { transform = arm.transform } };
			GameObject platform = SceneFiller.Child(root, "Platform");
			platform.AddComponent<BoxCollider>();
			SceneFiller.Add<CarryPlatform>(platform, ("_ignoreColliders", new Collider[0]));
			GameObject poker = SceneFiller.Child(root, "BallPoker");
			poker.AddComponent<Rigidbody>().isKinematic = true;
			poker.AddComponent<SphereCollider>();
			SceneFiller.Add<TentacleBallPoker>(poker);
			GameObject players = SceneFiller.Child(go, "PlayerSensor");
			players.AddComponent<SphereCollider>().isTrigger = true;
			SceneFiller.Add<PlayerPhysicsSensor>(players);
			GameObject balls = SceneFiller.Child(go, "BallSensor");
			balls.AddComponent<SphereCollider>().isTrigger = true;
			SceneFiller.Add<BallPhysicsOverlapSensor>(balls);
			SceneFiller.Add<Tentacle>(go, ("_tentacleRoot", root), ("_pathMover", null));
		}

		/// <summary>A geyser: its tube (with the trigger that launches actors) rises and sinks on a timer.</summary>
		static void Geyser()
		{
			GameObject go = SceneFiller.Child(null, "Geyser");
			go.transform.position = new Vector3(6f, 0f, -6f);
			GameObject tube = SceneFiller.Child(go, "GeyserTube");
			tube.AddComponent<CapsuleCollider>().isTrigger = true;
			SceneFiller.Add<ActorPhysicsSensor>(tube);
			GameObject vfx = SceneFiller.Child(go, "GeyserVFX");
			SceneFiller.Add<Geyser>(go, ("_geyserTube", tube.transform), ("_geyserVFX", vfx.AddComponent<ParticleSystem>()));
		}

		// ---- Bug Museum ----

		/// <summary>Bug frames on the walls, three holding a rolly bug (spawn chance 1) and one free, and a rhino bug that catches balls.</summary>
		static void Bugs()
		{
			if (!_rollyBugPrefab)
			{
				GameObject go = Body(GameObject.CreatePrefab("RollyBug"));
				SceneFiller.Add<RollyBug>(go);
				SceneFiller.Add<BallCritterPhysics>(go);
				_rollyBugPrefab = go;
			}
			for (int i = 0; i < 4; i++)
			{
				GameObject frame = SceneFiller.Child(null, "BugFrame" + i);
				float angle = i * Mathf.PI * 2f / 4f;
				frame.transform.position = new Vector3(Mathf.Cos(angle) * 14f, 3f, Mathf.Sin(angle) * 14f);
				// The last frame starts empty, so a bug has a free frame to fly to.
				SceneFiller.Add<BugSpawn>(frame, ("_bugPrefab", i < 3 ? _rollyBugPrefab : null), ("_spawnChance", 1f));
			}
			GameObject rhino = SceneFiller.Child(null, "RhinoBug");
			rhino.transform.position = new Vector3(0f, 0f, -14f);
			rhino.AddComponent<Animator>();
			rhino.AddComponent<SphereCollider>().isTrigger = true;
			for (int i = 0; i < 2; i++)
			{
				SceneFiller.Child(rhino, "Hand" + i).AddComponent<BoneLocationTag>().boneLocation = BoneLocation.Hand;
			}
			SceneFiller.Add<RhinoBug>(rhino);
		}

		// ---- Junkyard ----

		/// <summary>The garbage manager with its bot and garbage prefabs and two pipes, then garbage and trash bots.</summary>
		static void Junk()
		{
			if (!_trashBotPrefab)
			{
				_garbagePrefab = SceneFiller.Add<Garbage>(Body(GameObject.CreatePrefab("Garbage")));
				_trashBotPrefab = TrashBotPrefab();
			}
			var pipes = new Pipe[2];
			for (int i = 0; i < pipes.Length; i++)
			{
				GameObject wall = SceneFiller.Child(null, "PipeWall" + i);
				wall.AddComponent<BoxCollider>();
				GameObject pipe = SceneFiller.Child(wall, "Pipe");
				pipe.transform.position = new Vector3(i == 0 ? -14f : 14f, 2f, 0f);
				PlayerSetup.Model(pipe);
				SceneFiller.Child(pipe, "Spray").AddComponent<ParticleSystem>();
				pipes[i] = SceneFiller.Add<Pipe>(pipe);
			}
			SceneFiller.Add<GarbageManager>(SceneFiller.Child(null, "GarbageManager"), ("_botPrefab", _trashBotPrefab),
				("_garbagePrefabs", new System.Collections.Generic.List<Garbage> { _garbagePrefab }), ("_pipes", pipes), ("respawn", true));
			for (int i = 0; i < 3; i++)
			{
				Object.Instantiate(_garbagePrefab.gameObject).transform.position = new Vector3(-4f + i * 4f, 0.5f, -4f);
				Object.Instantiate(_trashBotPrefab.gameObject).transform.position = new Vector3(-4f + i * 4f, 0.5f, 4f);
			}
		}

		/// <summary>A trash bot: the body, four legs (an IK chain each with a foot collider), the eye mesh, its growth curve and its states.</summary>
		static TrashBot TrashBotPrefab()
		{
			GameObject go = Body(GameObject.CreatePrefab("TrashBot"));
			go.AddComponent<NavMeshAgent>();
			SceneFiller.Child(go, "Eyes").AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material((Shader)null);
			var legs = new CCDIK[4];
			var feet = new Collider[4];
			for (int i = 0; i < legs.Length; i++)
			{
				GameObject leg = SceneFiller.Child(go, "Leg" + i);
				leg.transform.localPosition = Quaternion.Euler(0f, i * 90f, 0f) * new Vector3(0.5f, 0f, 0f);
				GameObject foot = SceneFiller.Child(leg, "Foot");
				feet[i] = foot.AddComponent<SphereCollider>();
				legs[i] = leg.AddComponent<CCDIK>();
				legs[i].solver.bones = new[] { new IKSolverCCD.Bone { transform = leg.transform }, new IKSolverCCD.Bone { transform = foot.transform } };
			}
			var bot = SceneFiller.Add<TrashBot>(go, ("_scaleCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f)));
			SceneFiller.Add<TrashBotLegController>(go, ("_legIKs", legs));
			GameObject states = SceneFiller.Child(go, "States");
			states.AddComponent<StateCache>();
			SceneFiller.Add<TrashBotEatGarbageState>(states);
			SceneFiller.Add<TrashBotExplodeState>(states);
			SceneFiller.Add<TrashBotWanderState>(states);
			SceneFiller.Add<TrashBotBallState>(states);
			SceneFiller.Add<TrashBotPhysics>(go, ("_footColliders", feet));
			return bot;
		}

		// ---- Tiny Tokyo ----

		/// <summary>The traffic manager with one kind of car (a dynamic-on-hit body).</summary>
		static void Traffic()
		{
			if (!_vehiclePrefab)
			{
				GameObject go = GameObject.CreatePrefab("TinyCar");
				go.AddComponent<Rigidbody>();
				go.AddComponent<BoxCollider>();
				PlayerSetup.Model(go);
				var onHit = SceneFiller.Add<DynamicOnHit>(go, ("_rbsToSetDynamic", new[] { go.GetComponent<Rigidbody>() }));
				_vehiclePrefab = SceneFiller.Add<TinyVehicle>(go, ("_dynamicOnHit", onHit));
			}
			var option = new TinyVehicleManager.VehicleOptions { vehiclePrefab = _vehiclePrefab, weight = 1f, moveSpeed = 2f };
			SceneFiller.Add<TinyVehicleManager>(SceneFiller.Child(null, "TinyVehicleManager"), ("_vehicleOptions", new[] { option }));
		}

		/// <summary>Two buildings: the standing model, its break pieces (hidden until it breaks) and the spike trap.</summary>
		static void Buildings()
		{
			for (int i = 0; i < 2; i++)
			{
				Building(null, "BreakableBuilding" + i, new Vector3(i == 0 ? -9f : 9f, 0f, -9f), 3);
			}
		}

		/// <summary>One breakable building with its standing model, break pieces and spike trap.</summary>
		internal static BreakableBuilding Building(GameObject parent, string name, Vector3 position, int pieceCount)
		{
			GameObject go = SceneFiller.Child(parent, name);
			go.transform.position = position;
			GameObject building = SceneFiller.Child(go, "Building");
			building.AddComponent<BoxCollider>();
			PlayerSetup.Model(building);
			var pieces = new Rigidbody[pieceCount];
			for (int p = 0; p < pieces.Length; p++)
			{
				GameObject piece = SceneFiller.Child(go, "Piece" + p);
				piece.transform.localPosition = new Vector3(0f, p + 0.5f, 0f);
				piece.AddComponent<BoxCollider>();
				PlayerSetup.Model(piece);
				pieces[p] = piece.AddComponent<Rigidbody>();
				pieces[p].isKinematic = true;
			}
			GameObject spikes = SceneFiller.Child(go, "SpikeTrap");
			spikes.AddComponent<BoxCollider>();
			return SceneFiller.Add<BreakableBuilding>(go, ("_building", building.transform), ("_breakPieces", pieces),
				("_spikeTrap", spikes.transform), ("_hittable", null));
		}

		/// <summary>The trees: their bending material follows the players, and a rustle plays while a sensed player moves.</summary>
		static void Trees()
		{
			GameObject go = SceneFiller.Child(null, "TreeManager");
			GameObject sensor = SceneFiller.Child(go, "PlayerSensor");
			sensor.AddComponent<SphereCollider>().isTrigger = true;
			SceneFiller.Add<PlayerPhysicsSensor>(sensor);
			SceneFiller.Add<TreeManager>(go, ("_material", new Material((Shader)null)));
		}

		/// <summary>The train: an engine and two carriages (carry platforms) following a loop around the arena.</summary>
		static void Train()
		{
			GameObject track = SceneFiller.Child(null, "TrainTrack");
			var spline = SceneFiller.Add<BezierSpline>(track);
			float r = 16f;
			SceneFiller.Set(spline, "_points", new[]
			{
				new Vector3(r, 0f, 0f), new Vector3(r, 0f, r), new Vector3(-r, 0f, r), new Vector3(-r, 0f, 0f),
				new Vector3(-r, 0f, -r), new Vector3(r, 0f, -r), new Vector3(r, 0f, 0f),
			});
			SceneFiller.Set(spline, "_loop", true);
			GameObject train = SceneFiller.Child(null, "Train");
			var pieces = new CarryPlatform[3];
			for (int i = 0; i < pieces.Length; i++)
			{
				GameObject car = SceneFiller.Child(train, i == 0 ? "Engine" : "Carriage" + i);
				car.AddComponent<BoxCollider>();
				PlayerSetup.Model(car);
				pieces[i] = SceneFiller.Add<CarryPlatform>(car, ("_ignoreColliders", new Collider[0]));
			}
			SceneFiller.Add<Train>(train, ("_spline", spline), ("_trainPieces", pieces), ("_collidersToIgnore", new Collider[0]));
		}
	}
}
