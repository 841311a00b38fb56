using UnityEngine;

namespace ArtificerRework.Skills.Fireball
{
    // Añade a la bola un arco suave con gravedad reducida si tiene Rigidbody
    // (desactiva la gravedad normal y la aplica escalada).
    public class ArcGravity : MonoBehaviour
    {
        public float gravityScale = 0.25f; // arco suave
        private Rigidbody rb;

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
            // Normal gravity is turned off and replaced by this scaled gravity.
            if (rb) rb.useGravity = false;
        }

        private void FixedUpdate()
        {
            if (!rb || rb.isKinematic || gravityScale <= 0f) return;
            // At 0.25 the ball falls at a quarter of normal gravity.
            rb.velocity += Physics.gravity * gravityScale * Time.fixedDeltaTime;
            // Below 1 unit/s the direction is too unstable to face along.
            if (rb.velocity.sqrMagnitude > 1f) transform.forward = rb.velocity.normalized;
        }
    }
}
