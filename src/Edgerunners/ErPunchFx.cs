/*
 * A self-destroying punch cosmetic. Init reads its start point from the transform, so the object
 * must be positioned first. It then flashes and throws sparks, more of them on a hit. Update moves
 * a fist sprite along the direction and spawns three shock rings within the 0.3 s life.
 */
using OtherverseCards.Core;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>
    /// Cosmetic-only punch effect: an extending fist and shock rings along the punch.
    /// </summary>
    public class ErPunchFx : MonoBehaviour
    {
        const float Life = 0.3f;

        Player owner;
        Vector2 dir, origin;
        float range, age;
        SpriteRenderer fist;
        int waves;
        bool landed;

        internal void Init(Player p, Vector2 d, float r, bool hit)
        {
            owner = p; dir = d; range = r; landed = hit;
            origin = transform.position;

            Sprite fistSprite = Fx.Sprite("er_fist", 0.5f, 0.5f);
            if (fistSprite != null)
                fist = Fx.MakeSprite("OV_ErFist", fistSprite, Color.white, 19);

            Fx.Flash(origin + dir * 1f, 2.2f, ErColors.A(ErColors.Yellow, 0.9f), 0.14f);
            Fx.Sparks(origin + dir * 1.2f, dir, 60f, landed ? 16 : 8, 10f, 22f, ErColors.Yellow, Life, 0.16f);
            Update();
        }

        void Update()
        {
            age += Time.deltaTime;
            if (age >= Life)
            {
                Destroy(gameObject);
                return;
            }
            float t = age / Life;
            Vector2 anchor = owner != null ? (Vector2)owner.transform.position : origin;

            if (fist != null)
            {
                // Extend fast, then hold and fade.
                float extend = t < 0.35f ? Mathf.Sin(t / 0.35f * Mathf.PI * 0.5f) : 1f - (t - 0.35f) / 0.65f * 0.6f;
                // The fist eases out to full reach by t = 0.35 and then slides back to 0.4 of it,
                // so its distance runs 0.4 → 2.0 → 1.04.
                fist.transform.position = anchor + dir * (0.4f + 1.6f * extend);
                fist.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
                // Flipping Y when aiming left keeps the rotated sprite upright.
                fist.flipY = dir.x < 0f;
                // The swell peaks at t = 0.175: 25 percent on a hit, 10 percent on a miss. Alpha
                // fades from t = 0.6 to zero at the end.
                float punch = 1.25f * (1f + (landed ? 0.25f : 0.1f) * Mathf.Sin(Mathf.Clamp01(t / 0.35f) * Mathf.PI));
                fist.transform.localScale = new Vector3(punch, punch, 1f);
                fist.color = new Color(1f, 1f, 1f, 1f - Mathf.Max(0f, t - 0.6f) / 0.4f);
            }

            // Shock rings travel out along the punch.
            Sprite ring = Fx.Sprite("er_shock", 0.5f, 0.5f);
            float ringRot = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // Rings are due at ages 0, 0.05 and 0.1, and the loop spawns every ring already due,
            // so a long frame drops none. Ring k sits 0.9 + 0.22·k·range along the punch.
            while (waves < 3 && age >= waves * 0.05f)
            {
                Vector2 at = anchor + dir * (0.9f + waves * range * 0.22f);
                if (ring != null)
                    Fx.Spawn(ring, at, ringRot, 1.2f + waves * 0.5f, 2.6f + waves * 0.9f,
                        ErColors.A(Color.white, 0.95f - waves * 0.25f), 0.28f, 17);
                else
                    Fx.Ring(at, 0.5f, 2.5f, ErColors.Yellow, 0.25f);
                waves++;
            }

        }

        void OnDestroy()
        {
            if (fist != null) Destroy(fist.gameObject);
        }
    }
}
