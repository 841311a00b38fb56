using UnityEngine;

namespace ArtificerRework.Skills.Tectonic
{
    /// <summary>Marcador de los fragmentos de Tectonic Blast.</summary>
    public class OilOnHitMarker : MonoBehaviour
    {
    }
}
