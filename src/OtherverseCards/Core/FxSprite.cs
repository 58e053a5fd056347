using UnityEngine;

namespace OtherverseCards.Core
{
    /// <summary>
    /// A short-lived effect sprite made by <see cref="Fx"/>: over its life it moves, spins, scales
    /// from its start to its end size and fades out, then destroys its object.
    /// </summary>
    public class FxSprite : MonoBehaviour
    {
        internal SpriteRenderer sr;
        internal Color color = Color.white;
        internal float life = 0.2f;
        internal float age;
        /// <summary>Scale at the start and at the end of the life (x and y apart, for beams).</summary>
        internal Vector2 scale0 = Vector2.one, scale1 = Vector2.one;
        internal Vector2 velocity;
        /// <summary>Velocity lost per second, as a fraction of itself.</summary>
        internal float drag;
        internal float angleDeg, spinDeg;
        /// <summary>Fraction of the life after which the fade starts (0 fades all the way).</summary>
        internal float fadeFrom;

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            if (age >= life)
            {
                Destroy(gameObject);
                return;
            }
            float t = life > 0f ? age / life : 1f;

            if (drag > 0f) velocity *= Mathf.Max(0f, 1f - drag * dt);
            if (velocity != Vector2.zero) transform.position += (Vector3)(velocity * dt);
            if (spinDeg != 0f)
            {
                angleDeg += spinDeg * dt;
                transform.rotation = Quaternion.Euler(0f, 0f, angleDeg);
            }

            Vector2 s = Vector2.Lerp(scale0, scale1, t);
            transform.localScale = new Vector3(s.x, s.y, 1f);

            if (sr != null)
            {
                float fade = t <= fadeFrom ? 1f : 1f - (t - fadeFrom) / (1f - fadeFrom);
                sr.color = new Color(color.r, color.g, color.b, color.a * fade);
            }
        }
    }
}
