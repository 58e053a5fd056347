/*
 * Draws a pulsing rainbow glow with a white core that follows its host object. Both sprites are
 * created without a parent, so LateUpdate moves them to the host each frame. OnDisable and
 * OnDestroy hide and destroy them. A random phase offsets each instance's colour cycle.
 */
using UnityEngine;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.KillLaKill
{
	/// <summary>
	/// Visual only: a pulsing rainbow glow with a white core and a trail of sparks
	/// that follows the object it is attached to.
	/// </summary>
	public class KlkSyncBullet : MonoBehaviour
	{
		private SpriteRenderer glow, core;
		private float phase, sparkTimer;

		private void Start()
		{
			phase = UnityEngine.Random.value;
			glow = KlkFx.Make("SyncGlow", Visuals.GlowSprite, Color.white, 15, null);
			core = KlkFx.Make("SyncCore", Visuals.GlowSprite, Color.white, 16, null);
			// Placing the sprites at once keeps them from appearing for one frame at their
			// creation point.
			LateUpdate();
		}

		private void LateUpdate()
		{
			if (glow == null) return;
			Vector3 p = transform.position;
			float t = Time.time * 1.6f + phase;
			glow.enabled = core.enabled = true;
			glow.transform.position = core.transform.position = new Vector3(p.x, p.y, 0f);
			float size = 1.2f * (1f + 0.12f * Mathf.Sin(Time.time * 26f));
			glow.transform.localScale = new Vector3(size, size, 1f);
			core.transform.localScale = new Vector3(0.45f, 0.45f, 1f);
			glow.color = KlkRainbow.At(t, 0.7f);
			core.color = new Color(1f, 1f, 1f, 0.95f);

			sparkTimer -= Time.deltaTime;
			if (sparkTimer > 0f) return;
			// Drops a spark every 0.03 s at most, so the frequency is limited by frame rate.
			sparkTimer = 0.03f;
			Core.Fx.Spark(p, UnityEngine.Random.insideUnitCircle * 2f, 0.09f, KlkRainbow.At(t + 0.5f, 0.85f), 0.22f, 15);
		}

		private void OnDisable() { if (glow != null) glow.enabled = false; if (core != null) core.enabled = false; }

		private void OnDestroy()
		{
			if (glow != null) Destroy(glow.gameObject);
			if (core != null) Destroy(core.gameObject);
		}
	}
}
