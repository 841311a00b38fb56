/*
 * Base component for a server-side damage area carried by a projectile. At a fixed interval it
 * finds each living body outside the zone's team that overlaps the zone, and passes each one to
 * the subclass's OnTick together with how long that body has stayed inside. Start caches the
 * projectile's controller, damage, team and owner, then calls the OnZoneStart hook. FixedUpdate
 * runs the tick clock and destroys the object once its lifetime runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using RoR2;
using RoR2.Projectile;

namespace ArtificerRework
{
    public abstract class AreaZone : MonoBehaviour
    {
        public float radius = 8f;
        public float lifetime = 6f;
        public float tickInterval = 0.5f;

        protected ProjectileController controller;
        protected ProjectileDamage projectileDamage;
        protected GameObject owner;
        protected CharacterBody ownerBody;
        protected TeamIndex team = TeamIndex.None;

        /// <summary>
        /// Seconds each victim has spent inside. A body gets an entry on its first tick in the zone
        /// and loses it on the first tick that finds it outside, so a body that re-enters counts
        /// from zero again.
        /// </summary>
        private readonly Dictionary<HealthComponent, float> timeInside = new Dictionary<HealthComponent, float>();
        private readonly List<HealthComponent> insideNow = new List<HealthComponent>();
        private readonly List<HealthComponent> toRemove = new List<HealthComponent>();
        private float age, tickTimer;

        protected abstract void OnTick(CharacterBody victim, float secondsInside);

        protected virtual void Start()
        {
            controller = GetComponent<ProjectileController>();
            projectileDamage = GetComponent<ProjectileDamage>();
            var tf = GetComponent<TeamFilter>();
            if (tf) team = tf.teamIndex;
            owner = controller ? controller.owner : null;
            ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;
            OnZoneStart();
        }

        protected virtual void OnZoneStart() { }

        protected float BaseTickDamage => projectileDamage ? projectileDamage.damage : 0f;
        protected bool IsCrit => projectileDamage && projectileDamage.crit;

        private void FixedUpdate()
        {
            // Ticks and self-destruction run only where NetworkServer is active, so clients skip
            // all of this.
            if (!UnityEngine.Networking.NetworkServer.active) return;
            float dt = Time.fixedDeltaTime;
            age += dt;
            tickTimer += dt;

            if (tickTimer >= tickInterval)
            {
                // Subtracting the interval, rather than resetting to zero, carries any leftover
                // time into the next tick. At most one tick fires per physics step.
                tickTimer -= tickInterval;
                Tick();
            }

            if (age >= lifetime) Destroy(gameObject);
        }

        private void Tick()
        {
            insideNow.Clear();
            Vector3 center = transform.position;

            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                if (body.teamComponent && body.teamComponent.teamIndex == team) continue;
                if (!FriendlyFireManager.ShouldDirectHitProceed(body.healthComponent, team)) continue;

                // Adding the body's radius makes a large body count once its edge reaches the
                // zone. With radius 8 and body radius 1, reach is 9; a core 9.5 away gives 90.25 >
                // 81 and is skipped, so no square root is needed.
                float reach = radius + body.radius;
                if ((body.corePosition - center).sqrMagnitude > reach * reach) continue;

                insideNow.Add(body.healthComponent);
            }

            for (int i = 0; i < insideNow.Count; i++)
            {
                var hc = insideNow[i];
                timeInside.TryGetValue(hc, out float prev);
                // For a new body TryGetValue leaves prev at 0, so its first tick reports 0.5
                // seconds with the default interval.
                float cur = prev + tickInterval;
                timeInside[hc] = cur;
                if (hc.body) OnTick(hc.body, cur);
            }

            toRemove.Clear();
            foreach (var kv in timeInside)
                if (!kv.Key || !insideNow.Contains(kv.Key)) toRemove.Add(kv.Key);
            for (int i = 0; i < toRemove.Count; i++) timeInside.Remove(toRemove[i]);
        }
    }
}
