/*
 * Adds a fan-of-needles attack that fires alongside the owner's gun. The component subscribes to
 * the current gun's ShootPojectileAction and rechecks which gun that is every 30 frames. On the
 * owner's machine, a shot made while the sibling KlkKamui reports IsAwake and after the cooldown
 * picks an origin and reserves a block of needle ids. It then runs RPCA_KlkNeedles locally and on
 * the other peers, so every machine spawns matching KlkNeedle objects. Only the owner's copy of
 * each needle tests for hits and deals damage; it then broadcasts RPCA_KlkNeedleEnd, which removes
 * that needle on every peer by owner and id. While Kamui is awake, LateUpdate also animates two
 * wing sprites.
 */
using System;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using OtherverseCards.Core;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.KillLaKill
{
	/// <summary>Senketsu Kisaragi: while Kamui is awake, each shot fans into a spread of needles.</summary>
	public class KlkKisaragi : Technique
	{
		/// <summary>
		/// Per-machine id counter. Each fan takes the next `count` ids, and the RPC carries them so
		/// every peer labels its needles with the owner's ids.
		/// </summary>
		private static int nextId;
		private Gun boundGun;
		/// <summary>
		/// Earliest Time.time at which another fan may fire.
		/// </summary>
		private float nextFan;

		/// <summary>
		/// Needle count per fan, limited to 1..7 whatever the config says.
		/// </summary>
		internal static int Needles => Mathf.Clamp(KlkFinaleConfig.KsNeedles.Value, 1, 7);
		private bool KamuiAwake
		{
			get { KlkKamui k = GetComponent<KlkKamui>(); return k != null && k.IsAwake; }
		}
		private void Start() { Bind(); }
		/// <summary>
		/// Polls every 30 frames, so a replaced gun is picked up within about half a second at 60
		/// fps.
		/// </summary>
		private void Update() { if (Time.frameCount % 30 == 0) Bind(); }
		private void Bind()
		{
			Gun g = Gun;
			// Unbinding the old gun before subscribing to the new one keeps OnShoot from being
			// attached twice or left on a stale gun.
			if (g == boundGun) return;
			Unbind();
			boundGun = g;
			if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
		}
		private void Unbind()
		{
			if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot;
			boundGun = null;
		}
		private void OnShoot(GameObject bullet)
		{
			try
			{
				// Only the owner's machine starts a fan. Peers learn of it through the RPC, so
				// firing on every machine would duplicate needles.
				if (!IsLocal || !Alive || boundGun == null || Time.time < nextFan || !KamuiAwake) return;
				// Covers the whole burst so a burst fans only once. For example, 3 bursts at 0.1 s
				// give a span of 0.2 s, so the cooldown is at least 0.25 s even if KsMinInterval
				// is smaller.
				float burstSpan = Mathf.Max(0, boundGun.bursts - 1) * Mathf.Max(0f, boundGun.timeBetweenBullets);
				nextFan = Time.time + Mathf.Max(Mathf.Max(0.05f, KlkFinaleConfig.KsMinInterval.Value), 0.05f + burstSpan);
				Vector2 forward = AimOwner();
				Vector2 from = transform.position;
				float r = Players.Radius(player) + 0.2f;
				float legal = CastTerrain(from, forward, r, out _); // clamp the front needle start out of terrain
				// Puts the origin up to r ahead but short of terrain. With r = 1.2 and a wall 0.5
				// away, the offset is 0.4; if the wall is closer than 0.1, the offset is 0.
				Vector2 origin = from + forward * Mathf.Max(0f, Mathf.Min(r, legal - 0.1f));
				int count = Needles;
				// For example, nextId 10 and count 5 reserve ids 11 to 15 and leave nextId at 15.
				int start = nextId + 1;
				nextId += count;
				float spread = Mathf.Clamp(KlkFinaleConfig.KsSpread.Value, 0f, 120f);

				// The direct call spawns the fan on this machine; RPC_Others repeats it for the
				// other peers only.
				RPCA_KlkNeedles(player.playerID, start, count, origin.x, origin.y, forward.x, forward.y, spread);
				if (Players.Networked) NetworkingManager.RPC_Others(typeof(KlkKisaragi), "RPCA_KlkNeedles", player.playerID, start, count, origin.x, origin.y, forward.x, forward.y, spread);
				KlkLog.Once("kisaragi", $"Senketsu Kisaragi fired its first needle fan ({count} needles).");
			}
			catch (Exception ex) { KlkLog.WarnOnce("kisaragi", "Senketsu Kisaragi fan failed: " + ex.Message); }
		}

		[UnboundRPC]
		public static void RPCA_KlkNeedles(int ownerID, int firstId, int count, float ox, float oy, float ax, float ay, float spread)
		{
			Player owner = Players.ById(ownerID);
			if (owner == null || owner.data == null || owner.data.dead) return;
			Vector2 origin = new Vector2(ox, oy);
			Vector2 forward = new Vector2(ax, ay);
			// A near-zero aim vector falls back to pointing right, so Atan2 gets a defined
			// direction.
			if (forward.sqrMagnitude < 0.0001f) forward = Vector2.right;
			float baseAngle = Mathf.Atan2(forward.y, forward.x) * Mathf.Rad2Deg;
			Sfx.Play("klk_needle", 0.7f, UnityEngine.Random.Range(0.95f, 1.08f), 0f);
			for (int i = 0; i < count; i++)
			{
				// Spreads the needles evenly across the spread angle. For example, 5 needles with
				// a 60° spread get offsets of −30, −15, 0, 15 and 30°, while a single needle flies
				// straight.
				float t = count == 1 ? 0f : (i / (float)(count - 1)) - 0.5f; // -0.5..0.5
				float a = (baseAngle + t * spread) * Mathf.Deg2Rad;
				KlkNeedle.Spawn(owner, firstId + i, origin, new Vector2(Mathf.Cos(a), Mathf.Sin(a)));
			}
			if (BodyVisibility.Visible(owner)) KlkFx.Threads(origin, 4, 6f, 0.30f, 0.2f);
		}

		// -------------------- wings --------------------

		private SpriteRenderer wingL;
		private SpriteRenderer wingR;

		private void LateUpdate()
		{
			bool show = KamuiAwake && player != null && BodyVisibility.Visible(player);
			if (!show) { SetWings(false); return; }

			if (wingL == null)
			{
				// The wings are built once, on the first visible frame, and are then only toggled.
				// ProcSprites.Wing is used when no "klk_wing" sprite is found.
				Sprite s = Core.Fx.Sprite("klk_wing", 0f, 0.5f) ?? ProcSprites.Wing;
				wingL = KlkFx.Make("KisaragiWingL", s, Color.white, 9, null);
				wingR = KlkFx.Make("KisaragiWingR", s, Color.white, 9, null);
				BodyVisibility.SortWithBody(player, wingL, true);
				BodyVisibility.SortWithBody(player, wingR, true);
			}
			SetWings(true);

			float r = Players.Radius(player);
			Vector2 at = (Vector2)player.transform.position + Vector2.up * r * 0.3f;
			// Flaps the wings ±12° at 7 rad/s, while the size pulses 4% at twice that rate.
			float beat = Mathf.Sin(Time.time * 7f) * 12f;
			float size = r * 2.6f * (1f + 0.04f * Mathf.Sin(Time.time * 14f));
			Place(wingR, at + Vector2.right * r * 0.25f, 25f + beat, size, false);
			// 155 − beat is 180 − (25 + beat), so the left wing mirrors the right wing across the
			// vertical.
			Place(wingL, at + Vector2.left * r * 0.25f, 155f - beat, size, true);
		}

		private static void Place(SpriteRenderer sr, Vector2 at, float angle, float size, bool mirror)
		{
			sr.transform.position = new Vector3(at.x, at.y, 0f);
			sr.transform.rotation = Quaternion.Euler(0f, 0f, angle);
			// A negative y scale flips the left wing's sprite to match its mirrored angle.
			sr.transform.localScale = new Vector3(size, mirror ? -size : size, 1f);
		}

		private void SetWings(bool on)
		{
			if (wingL != null) wingL.enabled = on;
			if (wingR != null) wingR.enabled = on;
		}

		private void OnDisable() { SetWings(false); }
		private void OnDestroy()
		{
			// The wings are not children of this object, so they must be destroyed here
			// explicitly.
			Unbind();
			if (wingL != null) Destroy(wingL.gameObject);
			if (wingR != null) Destroy(wingR.gameObject);
		}
	}

	/// <summary>A Senketsu Kisaragi needle: flies straight and, on the owner's machine, scores its hit on impact.</summary>
	public class KlkNeedle : MonoBehaviour
	{
		/// <summary>
		/// Every needle alive on this machine, used to find needles by owner and id for removal.
		/// Entries leave the list in OnDestroy.
		/// </summary>
		private static readonly System.Collections.Generic.List<KlkNeedle> Live = new System.Collections.Generic.List<KlkNeedle>();
		private Player owner;
		private int id;
		private bool local, done;
		private Vector2 dir;            // flight direction
		private float speed, range, travelled, age;
		private SpriteRenderer body;
		private SpriteRenderer glow;

		internal static void Spawn(Player owner, int id, Vector2 from, Vector2 dir)
		{
			var go = new GameObject("OV_KlkNeedle");
			go.transform.position = new Vector3(from.x, from.y, 0f);
			KlkNeedle n = go.AddComponent<KlkNeedle>();
			n.owner = owner;
			n.id = id;
			// Marks whether this machine is the owner's. Only that copy runs hit detection and
			// sends the end RPC.
			n.local = owner.data != null && Players.IsLocal(owner.data);
			n.dir = dir.normalized;
			// The speed floor of 5 and range floor of 1 keep the lifetime range/speed finite and
			// positive.
			n.speed = Mathf.Max(5f, KlkFinaleConfig.KsSpeed.Value);
			n.range = Mathf.Max(1f, KlkFinaleConfig.KsRange.Value);

			n.glow = KlkFx.Make("NeedleGlow", Visuals.GlowSprite, KlkColors.A(KlkColors.Crimson, 0.6f), 16, go.transform);
			n.glow.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
			Sprite spr = Core.Fx.Sprite("klk_needle", 0.5f, 0.5f) ?? KlkFx.Fiber;
			n.body = KlkFx.Make("NeedleBody", spr, Color.white, 17, go.transform);
			n.body.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
			n.body.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(n.dir.y, n.dir.x) * Mathf.Rad2Deg);
			Live.Add(n);
		}

		internal static void Remove(Player o, int needleId)
		{
			// Iterates a snapshot, because Kill leads to OnDestroy, which removes entries from
			// Live.
			foreach (KlkNeedle n in Live.ToArray()) if (n != null && n.owner == o && n.id == needleId) n.Kill();
		}

		internal static void ClearAll()
		{
			foreach (KlkNeedle n in Live.ToArray()) if (n != null) n.Kill();
			Live.Clear();
		}

		private void Kill()
		{
			done = true;
			Destroy(gameObject);
		}

		private void OnDestroy() { Live.Remove(this); }

		private void Update()
		{
			if (done) return;
			float dt = TimeHandler.deltaTime;
			// When time is frozen the needle neither moves nor ages, so its timeout also pauses.
			if (dt <= 0f) return; // time is frozen
			age += dt;
			if (owner == null) { Kill(); return; }

			float fly = speed * dt;
			Vector2 from = transform.position;
			float legal = Technique.CastTerrain(from, dir, fly + 0.1f, out _);
			// The cast reaches 0.1 past this frame's step; a shorter clear distance means terrain
			// lies ahead. The needle then stops 0.05 short of the terrain.
			bool blocked = legal < fly + 0.1f;
			Vector2 to = from + dir * (blocked ? Mathf.Max(0f, legal - 0.05f) : fly);
			transform.position = new Vector3(to.x, to.y, 0f);
			// Adds the full step even when blocked; a blocked needle ends this frame anyway.
			travelled += fly;
			if (glow != null) glow.transform.localScale = Vector3.one * (0.6f + 0.15f * Mathf.Sin(age * 50f));

			// Remote copies only fly and expire on their own if no end RPC arrives. For example,
			// range 20 at speed 40 expires after 1.5 s.
			if (!local) { if (age > range / speed + 1f) Kill(); return; } // local peer owns the impact

			// Local peer: find the impact point.
			Player hit = null;
			if (PlayerManager.instance != null)
				foreach (Player e in PlayerManager.instance.players)
				{
					if (e == null || e == owner || e.data == null || e.data.dead || e.teamID == owner.teamID) continue;
					if (!e.gameObject.activeInHierarchy) continue;
					// Tests the swept segment from the old to the new position, so a fast needle
					// cannot pass through a player between frames.
					if (Bullets.DistanceToSegment(e.transform.position, from, to) <= Players.Radius(e) + 0.15f) { hit = e; break; }
				}
			// A needle ends on the first enemy hit, on terrain, or after its range. Setting done
			// stops later frames from ending it twice.
			if (hit == null && !blocked && travelled < range) return; // still flying

			done = true;
			if (hit != null)
			{
				// A block within the last 0.3 s cancels the damage, but the needle still ends and
				// reports a hit.
				bool blocking = hit.data.block != null && hit.data.block.sinceBlock < 0.3f;
				if (!blocking)
				{
					Gun g = owner.data != null && owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
					// The damage scale from the owner's gun is clamped to 0.5–3 times KsDamage.
					float dmg = Mathf.Max(0f, KlkFinaleConfig.KsDamage.Value) * Mathf.Clamp(Technique.DamageScale(g), 0.5f, 3f);
					if (hit.data.healthHandler != null)
						hit.data.healthHandler.CallTakeDamage(dir * dmg, hit.transform.position, null, owner, true);
					KlkLog.Once("needlehit", "A Senketsu Kisaragi needle hit an enemy for the first time.");
				}
			}
			// −1 means no player was hit.
			int hitID = hit != null ? hit.playerID : -1;
			RPCA_KlkNeedleEnd(owner.playerID, id, to.x, to.y, hitID);
			if (Players.Networked) NetworkingManager.RPC_Others(typeof(KlkNeedle), "RPCA_KlkNeedleEnd", owner.playerID, id, to.x, to.y, hitID);
		}

		[UnboundRPC]
		public static void RPCA_KlkNeedleEnd(int ownerID, int needleId, float x, float y, int targetID)
		{
			// Destroys the needle with this id on every machine, including the owner's.
			Remove(Players.ById(ownerID), needleId);
			Vector2 at = new Vector2(x, y);
			// A miss makes crimson sparks; a player hit makes a flash and threads.
			if (targetID == -1) { Core.Fx.Sparks(at, Vector2.up, 360f, 3, 2f, 5f, KlkColors.Crimson, 0.15f, 0.08f); return; }
			Core.Fx.Flash(at, 1.2f, KlkColors.A(KlkColors.Crimson, 0.85f), 0.1f);
			KlkFx.Threads(at, 3, 7f, 0.28f, 0.22f);
		}
	}
}
