using RoR2;
using UnityEngine;

namespace ArtificerRework
{
    /// <summary>Orienta el objeto hacia arriba al despertar.</summary>
    public class UprightOnAwake : MonoBehaviour
    {
        private void Awake()
        {
            // Rotation is set only once, at wake, and is not kept upright afterwards.
            this.transform.rotation = Util.QuaternionSafeLookRotation(Vector3.up);
        }
    }
}
