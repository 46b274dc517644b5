// The player prefabs the Managers scene hands PlayerManager, and the prefabs the spawning, jumping and hitting code
// instantiates: one "<Character>Player" prefab per character (PlayerPhysics on the root, the Player with its rig and
// hats, the sausage body pieces and the physics states), the player and NPC payloads, the hat prefabs, one SkinData
// asset per skin, ScoreManager's name tag, and the VFX and mode prefabs in Tweakables. Art is blank.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Host
{
	public static class PlayerSetup
	{
		static readonly HatType[] Hats = Enum.GetValues(typeof(HatType)).Cast<HatType>()
			.Where(h => h != HatType.None && h != HatType.Random).Distinct().ToArray();

		[SetsUp(typeof(PlayerManager))]
		static void SetUpPlayerManager(PlayerManager manager)
		{
			List<SkinData> skins = Enum.GetValues(typeof(SkinType)).Cast<SkinType>()
				.Where(s => s != SkinType.None).Distinct().Select(Skin).ToList();
			PlayerPhysics[] prefabs = Enum.GetValues(typeof(CharacterType)).Cast<CharacterType>()
				.Where(c => c != CharacterType.None).Select(PlayerPrefab).ToArray();
			HatTag[] hats = Hats.Select(hat =>
			{
				HatTag tag = GameObject.CreatePrefab(hat + "Hat").AddComponent<HatTag>();
				tag.hatType = hat;
				return tag;
			}).ToArray();

			SceneFiller.Set(manager, "_playerPhysicsPrefabs", prefabs);
			SceneFiller.Set(manager, "_playerPayloadPrefab", PlayerPayloadPrefab());
			SceneFiller.Set(manager, "_npcPayloadPrefab", NPCPayloadPrefab());
			SceneFiller.Set(manager, "_hatPrefabs", hats);
			SceneFiller.Set(manager, "_skinData", skins);
		}

		[SetsUp(typeof(ScoreManager))]
		static void SetUpScoreManager(ScoreManager manager)
		{
			GameObject tag = GameObject.CreatePrefab("PlayerText");
			tag.AddComponent<RectTransform>();
			tag.AddComponent<CameraDistanceScale>();
			var widget = tag.AddComponent<WidgetTextFollowTarget>();
			SceneFiller.Child(tag, "Text").AddComponent<TextMeshProUGUI>();
			SceneFiller.Set(manager, "_playerTextPrefab", widget);
		}

		/// <summary>The effect and mode prefabs the spawning, jumping, hitting and mode code instantiates.</summary>
		[SetsUp(typeof(Tweakables))]
		static void SetUpTweakables(Tweakables tweakables)
		{
			var vfx = (VFXVars)SceneFiller.Get(tweakables, "_vfx");
			vfx.hitReact = SceneFiller.Add<ParticleReferencer>(GameObject.CreatePrefab("HitReact"));

			var common = (CommonVars)SceneFiller.Get(tweakables, "_common");
			GameObject bubble = GameObject.CreatePrefab("RespawnBubble");
			GameObject bubbleRoot = SceneFiller.Child(bubble, "Bubble");
			bubbleRoot.AddComponent<Animator>();
			// The trail the bubble flies on, with its shadow as the first child.
			GameObject trail = SceneFiller.Child(bubble, "Trail");
			SceneFiller.Child(trail, "TrailShadow");
			SceneFiller.Add<RespawnBubble>(bubble, ("_bubbleRoot", bubbleRoot.transform), ("_trailVFX", trail.AddComponent<ParticleSystem>()));
			common.respawnBubblePrefab = bubble;

			var modes = (Tweakables.GameModeVars)SceneFiller.Get(tweakables, "_gameModes");
			modes.soccerBallPrefab = ModePrefab<Ball>("SoccerBall", typeof(BallPhysics), typeof(SphereCollider)).gameObject;
			modes.paintBallPrefab = ModePrefab<PaintBall>("PaintBall", typeof(BallPhysics), typeof(SphereCollider), typeof(MeshRenderer)).gameObject;
			Flag flag = ModePrefab<Flag>("Flag", typeof(FlagPhysics), typeof(BoxCollider), typeof(MeshRenderer));
			GameObject sensor = SceneFiller.Child(flag.gameObject, "PlayerSensor");
			sensor.AddComponent<SphereCollider>().isTrigger = true;
			SceneFiller.Set(flag, "_playerSensor", sensor.AddComponent<PlayerSensor>());
			modes.flagPrefab = flag.gameObject;
			Coin coin = ModePrefab<Coin>("Coin", typeof(SphereCollider));
			// The model on the coin itself: the cash cloud sets a dropped coin's material through its renderer.
			SceneFiller.Set(coin, "_modelRenderer", Model(coin.gameObject));
			modes.coinPrefab = coin;
			// Bronze, silver and gold; CoinDefinition reads them once per process.
			if (modes.coinLevelMaterials == null || modes.coinLevelMaterials.Length < 3 || (object)modes.coinLevelMaterials[0] == null)
			{
				modes.coinLevelMaterials = new[] { "Bronze", "Silver", "Gold" }.Select(n => { var m = new Material((Shader)null); m.name = n; return m; }).ToArray();
			}
			CashCloud cloud = ModePrefab<CashCloud>("CashCloud");
			SceneFiller.Child(cloud.gameObject, "Cloud").AddComponent<Animator>();
			modes.cashCloudPrefab = cloud;

			// Shared with the hub and the lobby: the interact prompt and the arena picker; and a pattern per team
			// (team select draws one per team, up to the eight of a free-for-all).
			var ui = (GameUIVars)SceneFiller.Get(tweakables, "_ui");
			if (ui.patternTextures == null || ui.patternTextures.Length < 8)
			{
				ui.patternTextures = Enumerable.Range(0, 8).Select(i => ui.patternTextures != null && i < ui.patternTextures.Length
					? ui.patternTextures[i] : new Texture2D(64, 64) { name = "Pattern" + i }).ToArray();
			}
			if (!ui.interactPrefab)
			{
				GameObject interact = GameObject.CreatePrefab("WidgetInteract");
				interact.AddComponent<RectTransform>();
				SceneFiller.Add<WidgetFollowTarget>(interact);
				ui.interactPrefab = SceneFiller.Add<WidgetInteract>(interact);
			}
			if (!ui.arenaSelectPrefab)
			{
				GameObject picker = GameObject.CreatePrefab("WidgetArenaSelect");
				picker.AddComponent<RectTransform>();
				var options = new WidgetArenaOption[4];
				for (int i = 0; i < options.Length; i++)
				{
					GameObject option = SceneFiller.Child(picker, "Arena" + i);
					option.AddComponent<RectTransform>();
					options[i] = SceneFiller.Add<WidgetArenaOption>(option, ("_levelToLoad", (GameScenes)((int)GameScenes.AQUARIUM + i)));
				}
				GameObject cursor = SceneFiller.Child(picker, "HighlightCursor");
				cursor.AddComponent<RectTransform>();
				var image = cursor.AddComponent<UnityEngine.UI.Image>();
				SceneFiller.Add<ScaleTween>(cursor);
				ui.arenaSelectPrefab = SceneFiller.Add<WidgetArenaSelect>(picker, ("_arenaOptions", options), ("_highlightCursor", image));
			}
		}

		/// <summary>A mode prefab: a rigidbody with the given parts and the actor, blank otherwise.</summary>
		static T ModePrefab<T>(string name, params Type[] parts) where T : Component
		{
			GameObject go = GameObject.CreatePrefab(name);
			go.AddComponent<Rigidbody>();
			foreach (Type part in parts)
			{
				if (part == typeof(MeshRenderer))
				{
					Model(go);
				}
				else
				{
					SceneFiller.Add(go, part);
				}
			}
			return SceneFiller.Add<T>(go);
		}

		/// <summary>A blank model: a renderer with one blank material, as scene art has.</summary>
		public static MeshRenderer Model(GameObject go)
		{
			var renderer = go.AddComponent<MeshRenderer>();
			var material = new Material((Shader)null);
			material.name = go.name;
			renderer.sharedMaterial = material;
			return renderer;
		}

		static SkinData Skin(SkinType skin)
		{
			var data = ScriptableObject.CreateInstance<SkinData>();
			data.name = skin.ToString();
			CharacterType character = Enum.GetValues(typeof(CharacterType)).Cast<CharacterType>()
				.Where(c => skin.ToString().StartsWith(c.ToString(), StringComparison.Ordinal))
				.OrderByDescending(c => c.ToString().Length).First();
			var sprite = new Sprite();
			sprite.name = skin.ToString();
			var material = new Material((Shader)null);
			material.name = skin.ToString();
			SceneFiller.Set(data, "_skinType", skin);
			SceneFiller.Set(data, "_character", character);
			SceneFiller.Set(data, "_sprite", sprite);
			SceneFiller.Set(data, "_material", material);
			return data;
		}

		/// <summary>
		/// A character's player: PlayerPhysics with its rigidbody and collider on the root; the Player on the first
		/// child with the animator, skinned mesh and one tag per hat; the body controller with a neck piece, the
		/// sausage head and the hidden props; and the physics states under a state cache.
		/// </summary>
		static PlayerPhysics PlayerPrefab(CharacterType character)
		{
			GameObject root = GameObject.CreatePrefab(character + "Player");
			root.AddComponent<Rigidbody>();
			root.AddComponent<CapsuleCollider>();

			GameObject rig = SceneFiller.Child(root, "Character");
			rig.AddComponent<Animator>();
			var mesh = SceneFiller.Child(rig, "Mesh").AddComponent<SkinnedMeshRenderer>();
			GameObject hats = SceneFiller.Child(rig, "Hats");
			foreach (HatType hat in Hats)
			{
				SceneFiller.Child(hats, hat + "Hat").AddComponent<HatTag>().hatType = hat;
			}
			var player = rig.AddComponent<Player>();
			SceneFiller.Set(player, "_info", new PlayerInfo { character = character });
			SceneFiller.Set(player, "_playerMeshRenderer", mesh);

			// The body (with the head bone the NPC's emotes move onto) under the object holding the Player, as the
			// emotes look the Player up above themselves.
			GameObject body = SceneFiller.Child(rig, "Body");
			GameObject neck = SceneFiller.Child(body, "Neck");
			neck.AddComponent<Rigidbody>();
			neck.AddComponent<CapsuleCollider>();
			neck.AddComponent<PlayerBodyPiece>();
			neck.AddComponent<BoneLocationTag>().boneLocation = BoneLocation.SpineMiddle;
			GameObject sausage = SceneFiller.Child(body, "Sausage");
			sausage.transform.localPosition = new Vector3(0f, 1f, 0f);
			sausage.AddComponent<Rigidbody>();
			sausage.AddComponent<PlayerSausage>();
			GameObject head = SceneFiller.Child(sausage, "Head");
			head.AddComponent<SphereCollider>();
			head.AddComponent<BoneLocationTag>().boneLocation = BoneLocation.Head;
			SceneFiller.Child(head, "Mouth").AddComponent<BoneLocationTag>().boneLocation = BoneLocation.Mouth;
			SceneFiller.Child(neck, "Hand").AddComponent<BoneLocationTag>().boneLocation = BoneLocation.Hand;
			body.AddComponent<PlayerBodyController>();
			// The props a quest puts on (Cast Away's foot casts), hidden until then.
			foreach (PropType prop in new[] { PropType.LeftFootCast, PropType.RightFootCast })
			{
				GameObject go = SceneFiller.Child(body, prop.ToString());
				go.AddComponent<PropTag>().propType = prop;
				go.SetActive(false);
			}

			GameObject states = SceneFiller.Child(root, "States");
			states.AddComponent<StateCache>();
			states.AddComponent<PlayerGroundedState>();
			states.AddComponent<PlayerAirState>();
			states.AddComponent<PlayerPoundState>();
			states.AddComponent<PlayerDashState>();
			states.AddComponent<PlayerHitReactState>();
			states.AddComponent<PlayerRespawnState>();
			states.AddComponent<PlayerSlideState>();
			states.AddComponent<PlayerVehicleState>();
			states.AddComponent<PlayerDummyState>();

			return root.AddComponent<PlayerPhysics>();
		}

		/// <summary>The extras on every player: the history trail, the paint spray and the interact sensor.</summary>
		static GameObject PlayerPayloadPrefab()
		{
			GameObject payload = GameObject.CreatePrefab("PlayerPayload");
			payload.AddComponent<PlayerPayload>();
			SceneFiller.Child(payload, "History").AddComponent<HistoryParticle>();
			SceneFiller.Child(payload, "PaintSpray").AddComponent<ParticleSystem>();
			GameObject sensor = SceneFiller.Child(payload, "InteractSensor");
			sensor.AddComponent<SphereCollider>().isTrigger = true;
			sensor.AddComponent<InteractTriggerSensor>();
			return payload;
		}

		/// <summary>The NPC extras: the chat trigger and one emote per emote type.</summary>
		static GameObject NPCPayloadPrefab()
		{
			GameObject payload = GameObject.CreatePrefab("NPCPayload");
			payload.AddComponent<NPCPayload>();
			GameObject chat = SceneFiller.Child(payload, "ChatTrigger");
			chat.AddComponent<SphereCollider>().isTrigger = true;
			// Its own kinematic body: the interact sensor looks the trigger up on the collider's rigidbody, which would
			// otherwise be the NPC's.
			chat.AddComponent<Rigidbody>().isKinematic = true;
			var remote = SceneFiller.Child(chat, "RemoteTrigger").AddComponent<SphereCollider>();
			remote.isTrigger = true;
			SceneFiller.Add<ChatTrigger>(chat, ("_remoteTrigger", remote));
			GameObject emotes = SceneFiller.Child(payload, "Emotes");
			foreach (EmoteType emote in Enum.GetValues(typeof(EmoteType)).Cast<EmoteType>().Where(e => e != EmoteType.None))
			{
				GameObject go = SceneFiller.Child(emotes, emote.ToString());
				go.AddComponent<ParticleSystem>();
				SceneFiller.Add<EmoteTag>(go, ("_emote", emote));
			}
			return payload;
		}
	}
}
