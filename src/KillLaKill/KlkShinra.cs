/*
 * Gives block-triggered rainbow synchronization effects. OnBlock opens a timed window, 0.1 to 4 s
 * long, read through Synced, and plays rings and a sound. DamageMult combines a flat bonus with a
 * per-copy bonus, counting copies only up to the cap. RPCA_KlkSyncHeal heals the named owner and
 * draws rainbow beams back to them from a given point.
 */
using System;
using UnityEngine;
using UnboundLib.Networking;
using OtherverseCards.Core;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.KillLaKill
{
	/// <summary>
	/// Shinra-Koketsu: blocking opens a short rainbow sync window.
	/// Each extra copy raises the damage multiplier, up to the configured copy cap.
	/// </summary>
	public class KlkShinra : BlockTechnique
	{
		private float syncedUntil;

		/// <summary>
		/// True until the time stored by the last block.
		/// </summary>
		internal bool Synced => Time.time < syncedUntil;

		internal static void ResetAll()
		{
			foreach (KlkShinra s in UnityEngine.Object.FindObjectsOfType<KlkShinra>()) s.syncedUntil = 0f;
		}

		internal static float DamageMult(Player p)
		{
			int c = Cards.Copies.Capped<KlkShinra>(p, KlkFinaleConfig.ShMaxCopies.Value);
			// For example, ShDamage 0.5, ShDamagePerCopy 0.25 and 3 counted copies give 1 + 0.5 +
			// 0.5 = 2.0. One copy adds no per-copy bonus.
			return 1f + Mathf.Max(0f, KlkFinaleConfig.ShDamage.Value) + Mathf.Max(0f, KlkFinaleConfig.ShDamagePerCopy.Value) * (c - 1);
		}

		protected override void OnBlock()
		{
			if (!Alive) return;
			syncedUntil = Time.time + Mathf.Clamp(KlkFinaleConfig.ShWindow.Value, 0.1f, 4f);
			if (BodyVisibility.Visible(player))
			{
				Vector2 at = player.transform.position;
				for (int i = 0; i < 3; i++)
					Core.Fx.Ring(at, 0.4f + i * 0.3f, 2.4f + i * 0.5f, KlkRainbow.At(Time.time * 2f + i * 0.33f, 0.8f), 0.30f + i * 0.05f);
			}
			Sfx.Play("klk_sync", 0.7f, UnityEngine.Random.Range(0.97f, 1.04f), 0f);
			if (IsLocal) KlkLog.Once("shinra", "Shinra-Koketsu synchronized your shots for the first time.");
		}

		/// <summary>
		/// Ends any open window when the component is disabled.
		/// </summary>
		private void OnDisable() { syncedUntil = 0f; }

		/// <summary>Heals the owner by the given amount and draws rainbow beams from the hit point back to them.</summary>
		[UnboundRPC]
		public static void RPCA_KlkSyncHeal(int ownerID, float amount, float x, float y)
		{
			Player owner = Players.ById(ownerID);
			if (owner == null || owner.data == null || owner.data.dead) return;
			// The heal sits in a try block, so a failed heal only logs and does not stop the
			// beams.
			try { if (amount > 0f && owner.data.healthHandler != null) owner.data.healthHandler.Heal(amount); }
			catch (Exception ex) { KlkLog.WarnOnce("syncheal", "Shinra-Koketsu heal failed: " + ex.Message); }
			if (!BodyVisibility.Visible(owner)) return;
			Vector2 at = new Vector2(x, y);
			Vector2 to = owner.transform.position;
			for (int i = 0; i < 3; i++)
				Core.Fx.Beam(at + UnityEngine.Random.insideUnitCircle * 0.3f, to, 0.07f, KlkRainbow.At(Time.time + i * 0.33f, 0.85f), 0.25f);
		}
	}
}
