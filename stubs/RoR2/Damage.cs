// Stand-in for the game's (Risk of Rain 2) damage model in RoR2: damage types and sources,
// DamageInfo and DamageReport, teams and friendly fire, hurtboxes, HealthComponent.TakeDamage,
// the global damage and death events, SetStateOnHurt (freeze, stun) and BlastAttack.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        Stun1s = 1 << 2,
        IgniteOnHit = 1 << 7,
        Freeze2s = 1 << 8,
        DoT = 1 << 14
    }

    [Flags]
    public enum DamageSource : byte
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8
    }

    public enum DamageColorIndex : byte { Default, Item, Void }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;

        public static implicit operator DamageTypeCombo(DamageType type) => new DamageTypeCombo { damageType = type };
        public override string ToString() => damageType + "/" + damageSource;
    }

    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player = 1, Monster = 2 }

    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public static class FriendlyFireManager
    {
        /// <summary>No friendly fire: a hit goes through only against another team.</summary>
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeam)
        {
            var team = victim && victim.body && victim.body.teamComponent ? victim.body.teamComponent.teamIndex : TeamIndex.None;
            return attackerTeam == TeamIndex.None || team != attackerTeam;
        }
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody;
        public readonly GameObject attacker;
        public readonly CharacterBody attackerBody;
        public readonly float damageDealt;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            victimBody = victim ? victim.body : null;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            this.damageDealt = damageDealt;
        }
    }

    /// <summary>The collider through which a body takes hits.</summary>
    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public TeamIndex teamIndex => healthComponent && healthComponent.body && healthComponent.body.teamComponent
            ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
    }

    public class HealthComponent : MonoBehaviour
    {
        public CharacterBody body;
        public float health = -1f;
        public bool alive => health > 0f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        /// <summary>
        /// Unlike the game, this stub applies no armor, block or invincibility, and a crit always
        /// doubles damage instead of using the attacker's crit multiplier.
        /// </summary>
        public void TakeDamage(DamageInfo info)
        {
            if (!alive || info.damage <= 0f) return;
            float dealt = info.damage * (info.crit ? 2f : 1f);
            health = Mathf.Max(0f, health - dealt);
            var state = GetComponent<SetStateOnHurt>();
            if (state)
            {
                // This stub only sets timers on SetStateOnHurt, unlike the game, which also puts
                // the victim into a frozen or stunned entity state.
                if ((info.damageType.damageType & DamageType.Freeze2s) != 0) state.SetFrozen(2f);
                if ((info.damageType.damageType & DamageType.Stun1s) != 0) state.SetStun(1f);
            }
            var report = new DamageReport(info, this, dealt);
            GlobalEventManager.onServerDamageDealt?.Invoke(report);
            if (!alive)
            {
                GlobalEventManager.onCharacterDeathGlobal?.Invoke(report);
                Destroy(gameObject, 2f);
            }
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance;
        public static Action<DamageReport> onServerDamageDealt;
        public static Action<DamageReport> onCharacterDeathGlobal;

        private void Awake() { instance = this; }

        /// <summary>On-hit rules for a hit on an enemy: Ignite sets OnFire on the victim.</summary>
        public void OnHitEnemy(DamageInfo info, GameObject victim)
        {
            var body = victim ? victim.GetComponent<CharacterBody>() : null;
            if (!body || info.procCoefficient <= 0f) return;
            // This stub only adds the OnFire buff, unlike the game, which inflicts a burn
            // damage-over-time through its DotController.
            if ((info.damageType.damageType & DamageType.IgniteOnHit) != 0 && RoR2Content.Buffs.OnFire)
                body.AddTimedBuff(RoR2Content.Buffs.OnFire, 4f * info.procCoefficient);
        }

        /// <summary>On-hit rules for any hit (the items that use it are not in play).</summary>
        public void OnHitAll(DamageInfo info, GameObject hitObject) { }
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public bool canBeFrozen = true;
        public bool canBeStunned = true;
        public float frozenTimer, stunTimer;

        public void SetFrozen(float duration)
        {
            if (canBeFrozen) frozenTimer = Mathf.Max(frozenTimer, duration);
        }

        public void SetStun(float duration)
        {
            if (canBeStunned) stunTimer = Mathf.Max(stunTimer, duration);
        }

        private void FixedUpdate()
        {
            frozenTimer = Mathf.Max(0f, frozenTimer - Time.fixedDeltaTime);
            stunTimer = Mathf.Max(0f, stunTimer - Time.fixedDeltaTime);
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public struct HitPoint
        {
            public HurtBox hurtBox;
            public Vector3 hitPosition;
            public float distanceSqr;
        }

        public struct Result
        {
            public HitPoint[] hitPoints;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public float baseDamage;
        public float baseForce;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel;
        public bool crit;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public AttackerFiltering attackerFiltering;
        public DamageColorIndex damageColorIndex;

        /// <summary>Hits each living body of another team once, through its nearest hurtbox in the radius.</summary>
        public Result Fire()
        {
            var hits = new Dictionary<HealthComponent, HitPoint>();
            foreach (var col in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask))
            {
                var hb = col.GetComponent<HurtBox>();
                if (!hb || !hb.healthComponent || !hb.healthComponent.alive) continue;
                if (attackerFiltering == AttackerFiltering.NeverHitSelf && hb.healthComponent.gameObject == attacker) continue;
                if (!FriendlyFireManager.ShouldDirectHitProceed(hb.healthComponent, teamIndex)) continue;
                Vector3 p = col.ClosestPoint(position);
                float d = (p - position).sqrMagnitude;
                if (hits.TryGetValue(hb.healthComponent, out var prev) && prev.distanceSqr <= d) continue;
                hits[hb.healthComponent] = new HitPoint { hurtBox = hb, hitPosition = p, distanceSqr = d };
            }
            var points = hits.Values.OrderBy(h => h.distanceSqr).ToArray();
            foreach (var hp in points)
            {
                float falloff = falloffModel == FalloffModel.None ? 1f
                    : falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(Mathf.Sqrt(hp.distanceSqr) / radius)
                    : 1f - (Mathf.Sqrt(hp.distanceSqr) > radius / 2f ? 0.75f : 0f);
                var info = new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * falloff, crit = crit,
                    position = hp.hitPosition, force = (hp.hitPosition - position).normalized * baseForce,
                    procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex
                };
                var victim = hp.hurtBox.healthComponent;
                victim.TakeDamage(info);
                GlobalEventManager.instance?.OnHitEnemy(info, victim.gameObject);
                GlobalEventManager.instance?.OnHitAll(info, victim.gameObject);
            }
            return new Result { hitPoints = points };
        }
    }
}
