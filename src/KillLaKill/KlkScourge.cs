/*
 * Turns health lost to damage into a charge that releases as an area burst. A Harmony patch on
 * HealthHandler.DoDamage compares health before and after each call and passes any loss to Charge
 * on the victim's KlkScourge. Charge and LateUpdate release once the stored amount reaches Need,
 * the cooldown has passed and the machine is the owner's. Release damages and launches nearby
 * enemies, then runs RPCA_KlkScourge on all peers. That RPC resets the stored charge everywhere
 * and draws the effects. LateUpdate also keeps a ring of eight orbiting dots that light up in
 * proportion to the charge.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using OtherverseCards.Core;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.KillLaKill
{
	/// <summary>
	/// Scourge Regalia: HP lost to damage feeds a charge; a full charge is a short burst of
	/// crimson pain that launches and damages enemies near the user.
	/// </summary>
	public class KlkScourge : MonoBehaviour
	{
		private const int Links = 8;
		private Player player;
		private CharacterData data;
		private float stored, readyAt;
		private readonly List<SpriteRenderer> links = new List<SpriteRenderer>();

		/// <summary>
		/// Health loss needed for one release, at least 1.
		/// </summary>
		private float Need => Mathf.Max(1f, KlkFinaleConfig.ScCharge.Value);

		private void Awake() { player = GetComponent<Player>(); data = GetComponent<CharacterData>(); }

		internal static void ResetAll()
		{
			// Clears charge and cooldown on every KlkScourge in the scene.
			foreach (KlkScourge s in UnityEngine.Object.FindObjectsOfType<KlkScourge>()) { s.stored = 0f; s.readyAt = 0f; }
		}

		internal void Charge(float lost)
		{
			if (data == null || data.dead || data.health <= 0f) return;
			stored = Mathf.Min(stored + lost, Need * 2f); // bank up to two releases' worth
			// Only the owner's machine releases; the others only accumulate charge for the dot
			// display.
			if (stored >= Need && Time.time >= readyAt && Players.IsLocal(data)) Release();
		}

		private void Release()
		{
			// Sets the cooldown first, at least 0.3 s, so the LateUpdate check cannot release
			// again at once.
			readyAt = Time.time + Mathf.Max(0.3f, KlkFinaleConfig.ScCooldown.Value);
			int copies = Cards.Copies.Capped<KlkScourge>(player, KlkFinaleConfig.ScMaxCopies.Value);
			// For example, ScDamage 30, ScPerCopy 0.5 and 3 copies give 30 × (1 + 0.5 × 2) = 60.
			float damage = Mathf.Max(0f, KlkFinaleConfig.ScDamage.Value) * (1f + Mathf.Max(0f, KlkFinaleConfig.ScPerCopy.Value) * (copies - 1));
			float radius = Mathf.Max(1f, KlkFinaleConfig.ScRadius.Value);
			Vector2 center = transform.position;

			int hit = 0;
			if (PlayerManager.instance != null)
				foreach (Player e in PlayerManager.instance.players)
				{
					if (e == null || e == player || e.data == null || e.data.dead || e.teamID == player.teamID) continue;
					if (!e.gameObject.activeInHierarchy) continue;
					Vector2 d = (Vector2)e.transform.position - center;
					// Compares against the radius plus the enemy's own radius, so a touching edge
					// counts as inside.
					if (d.magnitude > radius + Players.Radius(e)) continue;
					// An enemy who blocked within the last 0.3 s takes neither damage nor launch.
					if (e.data.block != null && e.data.block.sinceBlock < 0.3f) continue;
					// An enemy on the centre is pushed straight up, because normalizing a
					// near-zero vector gives no usable direction.
					Vector2 dir = d.sqrMagnitude > 0.01f ? d.normalized : Vector2.up;
					if (e.data.healthHandler != null)
						e.data.healthHandler.CallTakeDamage(dir * damage, e.transform.position, null, player, true);
					// Adds lift. An enemy directly to the right is launched along (1, 0.4)
					// normalized, about 22° above horizontal.
					KlkNet.Launch(e, (dir + Vector2.up * 0.4f).normalized * Mathf.Max(0f, KlkFinaleConfig.ScLaunch.Value));
					hit++;
				}

			RPCA_KlkScourge(player.playerID, radius);
			if (Players.Networked) NetworkingManager.RPC_Others(typeof(KlkScourge), "RPCA_KlkScourge", player.playerID, radius);
			KlkLog.Once("scourge", $"Scourge Regalia whipped for the first time ({damage:0} damage, {hit} enemies hit).");
		}

		[UnboundRPC]
		public static void RPCA_KlkScourge(int ownerID, float radius)
		{
			Player owner = Players.ById(ownerID);
			KlkScourge s = owner != null ? owner.GetComponent<KlkScourge>() : null;
			// Sets the stored charge to zero on every machine, the releasing one included.
			if (s != null) s.stored = 0f;
			Sfx.Play("klk_scourge", 0.95f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
			// The sound always plays; the visuals are skipped for a missing or hidden owner.
			if (owner == null || !BodyVisibility.Visible(owner)) return;
			Vector2 center = owner.transform.position;
			for (int i = 0; i < 10; i++)
			{
				// Ten whip strands sit 36° apart, each jittered ±0.15 rad.
				float a = i * Mathf.PI * 2f / 10f + UnityEngine.Random.Range(-0.15f, 0.15f);
				Vector2 dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
				Vector2 side = new Vector2(-dir.y, dir.x) * UnityEngine.Random.Range(-0.8f, 0.8f);
				Vector2 start = center + dir * radius * 0.5f + side;
				Vector2 end = center + dir * radius * UnityEngine.Random.Range(0.8f, 1f);
				Color col = i % 2 == 0 ? KlkColors.Crimson : KlkColors.White;
				Core.Fx.Beam(center, start, 0.12f, KlkColors.A(col, 0.9f), 0.22f);
				Core.Fx.Beam(start, end, 0.08f, KlkColors.A(col, 0.85f), 0.20f);
				Core.Fx.Spark(end, dir * 6f, 0.14f, KlkColors.Hot, 0.25f, 18);
			}
			Core.Fx.Flash(center, radius * 0.8f, KlkColors.A(KlkColors.Crimson, 0.7f), 0.18f);
			Core.Fx.Ring(center, 0.5f, radius * 2f, KlkColors.A(KlkColors.White, 0.8f), 0.28f);
			Core.Fx.Shake(Vector2.up * 1.6f);
		}

		private void LateUpdate()
		{
			// Retries the release each frame, for a charge that became full while the cooldown was
			// running.
			if (stored >= Need && Time.time >= readyAt && data != null && !data.dead && data.health > 0f && Players.IsLocal(data)) Release();

			// The dots are created lazily and are shown only once more than 0.5 charge is stored.
			bool show = player != null && BodyVisibility.Visible(player) && stored > 0.5f;
			while (show && links.Count < Links)
				links.Add(KlkFx.Make("ScourgeLink", Visuals.DotSprite, Color.white, 23, null));
			if (!show) { Hide(); return; }

			float frac = Mathf.Clamp01(stored / Need);
			// Rounds down with a small epsilon so float error does not drop a dot. For example,
			// half charge lights 4 of 8 dots, and a ratio like 2.9999 still lights 3.
			int lit = Mathf.FloorToInt(frac * Links + 0.001f);
			Vector2 center = player.transform.position;
			float ringR = Players.Radius(player) + 0.45f;
			// Dots pulse only when a full release is banked.
			float pulse = frac >= 1f ? 1f + 0.25f * Mathf.Sin(Time.time * 18f) : 1f;
			for (int i = 0; i < links.Count; i++)
			{
				SpriteRenderer s = links[i];
				s.enabled = true;
				float a = Time.time * 1.2f + i * Mathf.PI * 2f / Links;
				s.transform.position = center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * ringR;
				bool on = i < lit;
				float sz = (on ? 0.20f : 0.11f) * pulse;
				s.transform.localScale = new Vector3(sz, sz, 1f);
				s.color = on ? KlkColors.Crimson : new Color(1f, 1f, 1f, 0.30f);
			}
		}

		private void Hide() { foreach (SpriteRenderer s in links) if (s != null) s.enabled = false; }
		private void OnDisable() { Hide(); }
		private void OnDestroy()
		{
			foreach (SpriteRenderer s in links) if (s != null) Destroy(s.gameObject);
		}
	}

	/// <summary>HP lost from damage charges the Scourge Regalia.</summary>
	[HarmonyPatch(typeof(HealthHandler), "DoDamage")]
	internal static class KlkScourgePatch
	{
		/// <summary>
		/// Records health before the damage is applied; Postfix receives it as __state.
		/// </summary>
		private static void Prefix(CharacterData ___data, out float __state) => __state = ___data != null ? ___data.health : 0f;

		private static void Postfix(CharacterData ___data, float __state)
		{
			if (___data == null) return;
			try
			{
				KlkScourge s = ___data.GetComponent<KlkScourge>();
				if (s == null) return;
				// The difference is the health actually lost. Losses of 0.01 or less are ignored.
				float lost = __state - ___data.health;
				if (lost > 0.01f) s.Charge(lost);
			}
			catch (Exception ex) { KlkLog.WarnOnce("scourgetally", "Scourge Regalia tally: " + ex.Message); }
		}
	}
}
