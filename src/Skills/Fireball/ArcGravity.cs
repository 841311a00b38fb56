using UnityEngine;

namespace ArtificerRework.Skills.Fireball
{
    /// <summary>
    /// Gravedad reducida para el proyectil: se apaga la gravedad del Rigidbody y se aplica una fracción
    /// (gravityScale) de la gravedad de Unity, orientando el proyectil según su velocidad.
    /// </summary>
    public class ArcGravity : MonoBehaviour
    {
        Rigidbody rb;

        void Awake()
        {
            rb = GetComponent<Rigidbody>();
            // Unity's own gravity is turned off so it doesn't add on top of the scaled gravity
            // below.
            if (rb) rb.useGravity = false;
        }

        void FixedUpdate()
        {
            // Kinematic bodies, and a scale of zero or less, get no gravity at all; the latter fly
            // straight.
            if (!rb || rb.isKinematic || gravityScale <= 0f) return;
            // At 0.25 under Unity's default 9.81 downward, the bolt loses about 2.45 m/s of height
            // per second.
            rb.velocity += Physics.gravity * gravityScale * Time.fixedDeltaTime;   // fracción de la gravedad de Unity
            // Below 1 m/s the facing is left alone, so a near-zero velocity doesn't spin the
            // projectile.
            if (rb.velocity.sqrMagnitude > 1f) transform.forward = rb.velocity.normalized;   // sigue su trayectoria
        }

        /// <summary>
        /// Public, so each prefab can set its own fraction before spawning.
        /// </summary>
        public float gravityScale = 0.25f;
    }
}
