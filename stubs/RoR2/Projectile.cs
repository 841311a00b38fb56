// Stand-in for the game's (Risk of Rain 2) projectiles in RoR2.Projectile and the
// ProjectileCatalog: firing a copy of a prefab with owner, team, damage and speed; flight through
// its Rigidbody; impact on the first collider that is not its owner's, handed to every
// IProjectileImpactBehavior; the impact explosion; the ghost; lifetime.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    public static class ProjectileCatalog
    {
        private static GameObject[] projectilePrefabs = new GameObject[0];
        public static int projectilePrefabCount => projectilePrefabs.Length;

        public static GameObject GetProjectilePrefab(int index) =>
            index >= 0 && index < projectilePrefabs.Length ? projectilePrefabs[index] : null;

        /// <summary>Orders the projectiles by name and writes each one's index into its controller.</summary>
        internal static void Init(IEnumerable<GameObject> prefabs)
        {
            projectilePrefabs = prefabs.Where(p => p).Distinct().OrderBy(p => p.name, StringComparer.Ordinal).ToArray();
            for (int i = 0; i < projectilePrefabs.Length; i++)
            {
                var pc = projectilePrefabs[i].GetComponent<ProjectileController>();
                if (pc) pc.catalogIndex = i;
            }
        }
    }
}

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
        public Vector3 estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public bool useSpeedOverride;
        public float speedOverride;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// This only instantiates the copy locally. The game's ProjectileManager spawns the
        /// projectile on the server over the network, and a client sends its fire request to the
        /// server; this stub does none of that.
        /// </summary>
        public void FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return;
            var go = UnityEngine.Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            var pc = go.GetComponent<ProjectileController>();
            if (pc) pc.owner = info.owner;
            var team = go.GetComponent<TeamFilter>();
            var ownerTeam = info.owner ? info.owner.GetComponent<TeamComponent>() : null;
            if (team) team.teamIndex = ownerTeam ? ownerTeam.teamIndex : TeamIndex.None;
            var pd = go.GetComponent<ProjectileDamage>();
            if (pd)
            {
                pd.damage = info.damage;
                pd.crit = info.crit;
                pd.force = info.force;
                pd.damageColorIndex = info.damageColorIndex;
            }
            var simple = go.GetComponent<ProjectileSimple>();
            if (simple && info.useSpeedOverride) simple.desiredForwardSpeed = info.speedOverride;
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public float procCoefficient = 1f;
        public int catalogIndex = -1;
        [NonSerialized] public GameObject owner;
        public ProjectileGhostController ghost { get; private set; }
        public TeamFilter teamFilter => GetComponent<TeamFilter>();
        private Vector3 lastPosition;

        private void Start()
        {
            lastPosition = transform.position;
            if (ghostPrefab)
            {
                var g = Instantiate(ghostPrefab, transform.position, transform.rotation);
                ghost = g.GetComponent<ProjectileGhostController>() ?? g.AddComponent<ProjectileGhostController>();
                ghost.authorityTransform = transform;
            }
        }

        /// <summary>Sweeps from the last position to this one; the first collider met that is not the owner's is the impact.</summary>
        private void FixedUpdate()
        {
            // The game learns of impacts from Unity's collision and trigger callbacks. This stub
            // instead tests nine evenly spaced points of the last step against every collider on
            // the world and entityPrecise layers. A kinematic projectile is never tested, so it
            // never impacts here.
            var rb = GetComponent<Rigidbody>();
            if (rb && rb.isKinematic) return;
            Vector3 now = transform.position, delta = now - lastPosition;
            float radius = 0.3f * Mathf.Max(0.1f, transform.lossyScale.x);
            int mask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
            Collider hitCol = null;
            Vector3 point = now, normal = -delta.normalized;
            float best = float.MaxValue;
            foreach (var c in Physics.Colliders(mask, QueryTriggerInteraction.Ignore))
            {
                if (IsOwners(c)) continue;
                for (int s = 0; s <= 8; s++)
                {
                    Vector3 p = lastPosition + delta * (s / 8f);
                    Vector3 cp = c.ClosestPoint(p);
                    if ((cp - p).sqrMagnitude > radius * radius) continue;
                    float d = (p - lastPosition).sqrMagnitude;
                    if (d < best) { best = d; hitCol = c; point = cp; normal = (p - cp).sqrMagnitude > 0f ? (p - cp).normalized : Vector3.up; }
                    break;
                }
            }
            lastPosition = now;
            if (!hitCol) return;
            var impact = new ProjectileImpactInfo { collider = hitCol, estimatedPointOfImpact = point, estimatedImpactNormal = normal };
            foreach (var b in GetComponents<IProjectileImpactBehavior>()) b.OnProjectileImpact(impact);
        }

        private bool IsOwners(Collider c)
        {
            if (!owner) return false;
            for (var t = c.transform; t != null; t = t.parent) if (t.gameObject == owner) return true;
            return false;
        }

        private void OnDestroy()
        {
            if (ghost) Destroy(ghost.gameObject);
        }
    }

    public class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;

        private void LateUpdate()
        {
            if (!authorityTransform) return;
            transform.position = authorityTransform.position;
            transform.rotation = authorityTransform.rotation;
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 60f;
        public float lifetime = 5f;
        private float age;

        private void Start()
        {
            var rb = GetComponent<Rigidbody>();
            if (rb) rb.velocity = transform.forward * desiredForwardSpeed;
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= lifetime && !GetComponent<ProjectileImpactExplosion>()) Destroy(gameObject);
        }
    }

    /// <summary>Blast on impact (enemy or world, as set) or when the lifetime runs out.</summary>
    public class ProjectileImpactExplosion : MonoBehaviour, IProjectileImpactBehavior
    {
        public float blastRadius = 2f;
        public float blastDamageCoefficient = 1f;
        public float blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public GameObject impactEffect;
        public float lifetime = 5f;
        public bool destroyOnEnemy = true;
        public bool destroyOnWorld = true;
        /// <summary>
        /// This is never read in this stub. In the game, when it is set, the explosion also fires
        /// its child projectiles.
        /// </summary>
        public bool fireChildren;
        public bool applyDot = true;
        private float age;
        private bool exploded;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            bool enemy = impactInfo.collider && impactInfo.collider.GetComponent<HurtBox>();
            if (enemy ? destroyOnEnemy : destroyOnWorld) Detonate(impactInfo.estimatedPointOfImpact);
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= lifetime) Detonate(transform.position);
        }

        private void Detonate(Vector3 at)
        {
            if (exploded) return;
            exploded = true;
            var pc = GetComponent<ProjectileController>();
            var pd = GetComponent<ProjectileDamage>();
            var team = GetComponent<TeamFilter>();
            var type = pd ? pd.damageType : default;
            if (!applyDot) type.damageType &= ~DamageType.IgniteOnHit;
            new BlastAttack
            {
                attacker = pc ? pc.owner : null, inflictor = gameObject,
                teamIndex = team ? team.teamIndex : TeamIndex.None,
                baseDamage = (pd ? pd.damage : 0f) * blastDamageCoefficient, baseForce = pd ? pd.force : 0f,
                position = at, radius = blastRadius, falloffModel = falloffModel, crit = pd && pd.crit,
                procCoefficient = (pc ? pc.procCoefficient : 1f) * blastProcCoefficient, damageType = type,
                attackerFiltering = AttackerFiltering.NeverHitSelf, damageColorIndex = pd ? pd.damageColorIndex : default
            }.Fire();
            EffectManager.SpawnEffect(impactEffect, new EffectData { origin = at, scale = blastRadius }, true);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// These four are empty here. The game's versions steer toward, find and hold targets, and the
    /// game's ProjectileSingleTargetImpact damages the one hurt box it hits and then destroys the
    /// projectile. None of that happens in this stub.
    /// </summary>
    public class ProjectileSteerTowardTarget : MonoBehaviour { }
    public class ProjectileDirectionalTargetFinder : MonoBehaviour { }
    public class ProjectileTargetComponent : MonoBehaviour { }
    public class ProjectileSingleTargetImpact : MonoBehaviour { }
}
