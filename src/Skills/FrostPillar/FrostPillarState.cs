using System;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using R2API;
using RoR2;
using RoR2.Projectile;
using EntityStates;
using EntityStates.Mage.Weapon;

namespace ArtificerRework.Skills.FrostPillar
{
    // Versión fiel: ChargeNovabomb (hold + leer aim) -> ThrowNovabomb (lanzando el pilar).
    // El pilar es Snapfreeze (inmóvil, se desvanece); su carga se comunica con grosor del hielo + tamaño de la burbuja.
    public static class FrostPillarContent
    {
        public static GameObject pillarPrefab;              // pilar principal
        public static GameObject ringPillarPrefab;          // pilar-pared del anillo
        public static GameObject snowZonePrefab;            // zona de nieve
        public static GameObject burstEffect;
        public static GameObject iceChargeVfx;              // carga hielo blanco (clon del efecto de carga)
        public static EntityStateConfiguration chargeEsc;
        public static EntityStateConfiguration throwEsc;

        public const string AuraKey = "RoR2/Base/Icicle/IcicleAura.prefab";

        public static void Build()
        {
            // Without the vanilla pillar every prefab stays null. Users check for null before
            // spawning.
            if (!Assets.IceWallPillarProjectile)
            {
                Log.Warn("Pilar Glacial: no se pudo cargar el pilar de Snapfreeze; la skill queda desactivada.");
                return;
            }

            LogPrefabStructure(Assets.IceWallPillarProjectile);   // diagnóstico: qué componentes trae

            // ---- Pilar principal (Snapfreeze) -------------------------
            pillarPrefab = MakePillar("ArtiRework_GlacialPillar", 1f, Cfg.PillarDuration.Value, false);
            pillarPrefab.AddComponent<GlacialPillarController>();
            ContentAddition.AddProjectile(pillarPrefab);

            // ---- Pilar del anillo (pared) ------------------------------
            if (Cfg.SnowRingPillars.Value > 0)
            {
                ringPillarPrefab = MakePillar("ArtiRework_RingPillar", Cfg.SnowRingPillarScale.Value,
                    Cfg.SnowDuration.Value, true);
                DestroyOnTimer t = ringPillarPrefab.GetComponent<DestroyOnTimer>();
                if (!t)
                {
                    t = ringPillarPrefab.AddComponent<DestroyOnTimer>();
                }
                t.duration = Cfg.SnowDuration.Value;
                ContentAddition.AddProjectile(ringPillarPrefab);
            }

            BuildSnowZone();
            BuildVanillaEsc();
        }

        // Hielo base: quita la explosión de impacto; la vida la fija FadeOut.
        private static GameObject MakePillar(string name, float scale, float duration, bool upright)
        {
            GameObject pillar = PrefabAPI.InstantiateClone(Assets.IceWallPillarProjectile, name, false);

            if (scale != 1f)
            {
                pillar.transform.localScale *= scale;
            }

            ProjectileImpactExplosion impact = pillar.GetComponent<ProjectileImpactExplosion>();
            if (impact)
            {
                if (!burstEffect)
                {
                    // The effect is taken from the first clone that has an impact explosion,
                    // before that component is removed.
                    burstEffect = impact.impactEffect;
                }
                // Removed immediately so the clone carries no impact explosion and the pillar
                // never bursts on contact.
                UnityEngine.Object.DestroyImmediate(impact);    // que no "muera" explotando
            }
            if (!burstEffect)
            {
                burstEffect = Assets.FxIceExplosion;
            }

            DestroyOnTimer timer = pillar.GetComponent<DestroyOnTimer>();
            if (timer)
            {
                // Goes off one second after the fade lifetime, so it only acts if nothing ended
                // the pillar first.
                timer.duration = duration + 1f;                 // la muerte real la fija FadeOut
            }

            ProjectileDamage pd = pillar.GetComponent<ProjectileDamage>();
            if (pd)
            {
                pd.damageType = Dmg.Combo(DamageType.Freeze2s, DamageSource.Utility);   // base: congela
            }

            FadeOut fade = pillar.AddComponent<FadeOut>();
            fade.lifetime = duration;
            // The fade is capped at 0.6 s for pillars, while the snow zone uses the full
            // configured fade.
            fade.fadeTime = Mathf.Min(Cfg.FadeOutTime.Value, 0.6f);

            // Pared pequeña: el hielo se alza recto desde el suelo.
            if (upright)
            {
                pillar.AddComponent<UprightOnAwake>();
            }

            return pillar;
        }

        // ---- Zona de nieve -------------------------------------------
        private static void BuildSnowZone()
        {
            float radius = Cfg.SnowRadius.Value;
            snowZonePrefab = ZonePrefab.Build(
                "ArtiRework_SnowZone",
                null, // Material opcional
                Dmg.Combo(DamageType.Generic, DamageSource.Utility), // Nieve: sin efecto extra
                0.2f,
                go =>
                {
                    SnowZone zone = go.AddComponent<SnowZone>();
                    zone.radius = radius;
                    zone.lifetime = Cfg.SnowDuration.Value;
                    zone.tickInterval = Cfg.SnowTickInterval.Value;

                    // Aura vanilla escalada al radio real.
                    GameObject aura = AuraSphere.Create(go.transform, "Aura");
                    // Sphere scale is a diameter: radius 8 at visual scale 1 gives 16.
                    aura.transform.localScale = Vector3.one * (2f * radius * Cfg.SnowVisualScale.Value);
                    
                    // Solo nieve
                    RuntimeVfx.AddEmitter(go.transform, "Snow", RuntimeVfx.SnowSpec(radius));

                    FadeOut fade = go.AddComponent<FadeOut>();
                    fade.lifetime = Cfg.SnowDuration.Value;
                    fade.fadeTime = Cfg.FadeOutTime.Value;
                });
        }

        // ---- ESC vanilla (clones de las de Nano-Bomb) ----------------
        private static void BuildVanillaEsc()
        {
            if (!Cfg.UseVanillaStates.Value)
            {
                return;
            }

            EntityStateConfiguration nova = EscUtil.Load("RoR2/Base/Mage/EntityStates.Mage.Weapon.ChargeNovabomb.asset");
            EntityStateConfiguration novaThrow = EscUtil.Load("RoR2/Base/Mage/EntityStates.Mage.Weapon.ThrowNovabomb.asset");

            // projectilePrefab is required. Without it the throw could not be redirected to the
            // pillar.
            if (!nova || !novaThrow || !EscUtil.HasField(novaThrow, "projectilePrefab"))
            {
                Log.Warn("Pilar Glacial: no pude clonar las ESC de Nano-Bomb; se usará el estado propio.");
                return;
            }

            EntityStateConfiguration chargeEsc = EscUtil.CloneFor(nova, typeof(ChargeFrostPillarVanilla), "ArtiRework_ESC_ChargeGlacialPillar");
            EntityStateConfiguration throwEsc = EscUtil.CloneFor(novaThrow, typeof(FireFrostPillarThrow), "ArtiRework_ESC_ThrowGlacialPillar");
            if (!chargeEsc || !throwEsc)
            {
                return;
            }

            // Each field is written only if the source asset has it, so a missing field is skipped
            // instead of set.
            if (EscUtil.HasField(nova, "baseDuration"))
            {
                EscUtil.Set(chargeEsc, "baseDuration", Cfg.PillarChargeTime.Value);
            }
            if (EscUtil.HasField(nova, "chargeSoundString"))
            {
                EscUtil.Set(chargeEsc, "chargeSoundString", "Play_mage_m2_charge");
            }
            GameObject vfx = EscUtil.GetObject(nova, "chargeEffectPrefab") as GameObject;
            if (vfx)
            {
                iceChargeVfx = Fx.RecoloredClone(vfx, "ArtiRework_ChargeGlacialPillarVfx", new Color(0.7f, 0.9f, 1f));
                if (iceChargeVfx)
                {
                    EscUtil.Set(chargeEsc, "chargeEffectPrefab", iceChargeVfx);
                }
            }

            // Needs pillarPrefab, which is why Build makes the pillar before this.
            EscUtil.Set(throwEsc, "projectilePrefab", pillarPrefab);   // reemplazo del proyectil
            if (EscUtil.HasField(novaThrow, "minDamageCoefficient"))
            {
                EscUtil.Set(throwEsc, "minDamageCoefficient", Cfg.PillarBurstDamage.Value);
            }
            if (EscUtil.HasField(novaThrow, "maxDamageCoefficient"))
            {
                EscUtil.Set(throwEsc, "maxDamageCoefficient", Cfg.PillarBurstDamageMax.Value);
            }
            if (EscUtil.HasField(novaThrow, "force"))
            {
                EscUtil.Set(throwEsc, "force", 0f);
            }
            if (EscUtil.HasField(novaThrow, "selfForce"))
            {
                EscUtil.Set(throwEsc, "selfForce", 0f);
            }
            if (EscUtil.HasField(novaThrow, "attackSoundString"))
            {
                EscUtil.Set(throwEsc, "attackSoundString", "Play_mage_shift_stop");
            }
            if (EscUtil.HasField(novaThrow, "muzzleflashEffectPrefab") && Assets.MuzzleIceLarge)
            {
                EscUtil.Set(throwEsc, "muzzleflashEffectPrefab", Assets.MuzzleIceLarge);
            }

            EscUtil.Register(chargeEsc);
            EscUtil.Register(throwEsc);
            // The static fields are set only after both clones are registered. On any early return
            // they stay null.
            FrostPillarContent.chargeEsc = chargeEsc;
            FrostPillarContent.throwEsc = throwEsc;
        }

        // Punto en el suelo: donde golpea el rayo (o su final), bajado luego
        // hasta el suelo desde un poco más arriba.
        public static Vector3 GroundPoint(Ray aimRay)
        {
            float range = Cfg.PillarRange.Value;
            Vector3 point = aimRay.origin + aimRay.direction * range;

            // If the aim ray hits nothing, the point at full range is used.
            if (Physics.Raycast(aimRay, out RaycastHit hit, range, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                point = hit.point;
            }
            // Drops from 2 above the point by up to 120. If that also misses, the point may stay
            // in the air.
            if (Physics.Raycast(point + Vector3.up * 2f, Vector3.down, out RaycastHit groundHit, 120f,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                point = groundHit.point;
            }

            return point;
        }

        // ---- Diagnóstico: qué trae el pilar vanilla de Snapfreeze -------
        private static void LogPrefabStructure(GameObject prefab)
        {
            // Only diagnostics, so any exception is swallowed and Build carries on.
            try
            {
                StringBuilder sb = new StringBuilder("Pilar vanilla '" + prefab.name + "': ");
                Component[] comps = prefab.GetComponents<Component>();
                for (int i = 0; i < comps.Length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(comps[i] ? comps[i].GetType().Name : "null");
                }
                Rigidbody rb = prefab.GetComponent<Rigidbody>();
                if (rb)
                {
                    sb.Append($" | rb: kinematic={rb.isKinematic}, gravity={rb.useGravity}");
                }
                Log.Info(sb.ToString());
            }
            catch { }
        }
    }

    // ================== Pilar de hielo (Release) ==================
    // El pilar de Snapfreeze ya es inmóvil y dura; aquí: fijarlo al suelo,
    // escalarlo según la carga y, al nacer, ráfaga + anillo de pilares +
    // zona de nieve; al terminar, efecto final y destrucción.
    public class GlacialPillarController : MonoBehaviour
    {
        private float age;
        private bool started;
        private float charge;
        private float snowRadius;       // radio real del hielo y la nieve

        private void Awake()
        {
            if (NetworkServer.active)
            {
                // The spawn forward is used as the aim. Thrown pillars keep the aim direction,
                // while the fallback cast spawns just above the ground facing down, so both end on
                // GroundPoint. Only the server moves it.
                Ray ray = new Ray(transform.position, transform.forward);
                transform.position = FrostPillarContent.GroundPoint(ray);
            }
            // Orientación FIJA: ignora la rotación previa y queda mirando hacia arriba.
            transform.rotation = Util.QuaternionSafeLookRotation(Vector3.up);
        }

        private void Start()
        {
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage pd = GetComponent<ProjectileDamage>();
            GameObject owner = controller ? controller.owner : null;
            CharacterBody ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;
            float baseDamage = ownerBody ? ownerBody.damage : 0f;

            charge = 0f;
            if (pd && baseDamage > 0f)
            {
                // Recovers the 0-1 charge from the projectile damage. With base damage 12,
                // coefficients 4 and 8 and projectile damage 72, the range is 48 to 96 and charge
                // is 0.5. InverseLerp clamps, and it returns 0 when both coefficients are equal.
                charge = Mathf.InverseLerp(
                    Cfg.PillarBurstDamage.Value * baseDamage, Cfg.PillarBurstDamageMax.Value * baseDamage, pd.damage);
            }
            snowRadius = Mathf.Lerp(Cfg.SnowRadius.Value, Cfg.SnowRadiusMax.Value, charge);

            float scale = Mathf.Lerp(Cfg.PillarScaleMin.Value, Cfg.PillarScaleMax.Value, charge);
            transform.localScale = Vector3.one * scale;

            FadeOut fade = GetComponent<FadeOut>();
            if (fade)
            {
                fade.Restart(Cfg.PillarDuration.Value);
            }

            // Scale and fade above run on every instance so clients see the charged size. Burst,
            // ring and zone run once, on the server only.
            if (!NetworkServer.active || started)
            {
                return;
            }
            started = true;

            TeamIndex team = (controller && controller.teamFilter) ? controller.teamFilter.teamIndex : TeamIndex.None;
            // At charge 0 this is the configured burst radius. At charge 1 it equals the snow
            // radius, so the freeze covers the whole zone.
            float burstRadius = Mathf.Lerp(Cfg.PillarBurstRadius.Value, snowRadius, charge);

            // 1) Ráfaga congelante en todo lo abarcado.
            //    El radio sigue a la carga y cubre lo que van a ser nieve + pilares.
            Vector3 at = transform.position;
            new BlastAttack
            {
                attacker = owner,
                inflictor = gameObject,
                teamIndex = team,
                baseDamage = (pd && pd.damage > 0f) ? pd.damage : baseDamage * Cfg.PillarBurstDamage.Value,
                baseForce = 1500f,
                position = at,
                radius = burstRadius,
                falloffModel = BlastAttack.FalloffModel.None,    // sin caída lejos del impacto
                crit = pd && pd.crit,
                procCoefficient = 1f,
                damageType = Dmg.Combo(DamageType.Freeze2s, DamageSource.Utility),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageColorIndex = DamageColorIndex.Default
            }.Fire();

            // El efecto se orienta al Z-Up del mundo (el eje vertical del prefab es Y).
            Quaternion zUp = Cfg.PillarEffectZUp.Value ? Util.QuaternionSafeLookRotation(Vector3.up) : Quaternion.identity;

            if (FrostPillarContent.burstEffect)
            {
                EffectManager.SpawnEffect(FrostPillarContent.burstEffect, new EffectData
                {
                    origin = at,
                    scale = Cfg.PillarBurstEffectScale.Value,
                    rotation = zUp
                }, true);
            }

            // Anillo de hielo blanco explotando en el disparo: escala con la carga (si hay ring vanilla).
            Dmg.Effect(Assets.FxIceRing ? Assets.FxIceRing : Assets.FxIceExplosion, at, burstRadius * 0.35f);
            // Shake strength follows the charge, from 0.8 to 1.8.
            Fx.Shake(at, Mathf.Lerp(0.8f, 1.8f, charge), 0.4f, 35f);

            // 2) Anillo de pilares: alrededor del AREA DE NIEVE REAL (justo dentro
            //    de su borde), no alrededor del pilar.
            int ringCount = Cfg.SnowRingPillars.Value;
            if (ringCount > 0 && FrostPillarContent.ringPillarPrefab)
            {
                // Just inside the snow edge. With snowRadius 10 the ring sits at 9.2. With 8
                // pillars, angles step by 45 degrees starting on +X.
                float ringRadius = snowRadius * 0.92f;
                for (int i = 0; i < ringCount; i++)
                {
                    float angle = ((float)i / ringCount) * Mathf.PI * 2f;
                    Vector3 sp = at + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * ringRadius;
                    Ray ringRay = new Ray(sp + Vector3.up * 4f, Vector3.down);
                    // Drops each wall from 4 above to at most 10 below the centre height. If
                    // nothing is hit, the wall stays at the pillar's height.
                    if (Physics.Raycast(ringRay, out RaycastHit gh, 14f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        sp = gh.point;     // al suelo, también los del anillo
                    }

                    ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                    {
                        projectilePrefab = FrostPillarContent.ringPillarPrefab,
                        position = sp,
                        rotation = Util.QuaternionSafeLookRotation(Vector3.up),
                        owner = owner,
                        damage = 0f,                    // ya hizo la ráfaga; aquí solo forma el hielo
                        force = 0f,
                        crit = false,
                        damageColorIndex = DamageColorIndex.Default
                    });
                }
            }

            // 3) Zona de nieve: tick de daño + ralentizar + congelar.
            if (FrostPillarContent.snowZonePrefab)
            {
                // force carries the charge, not a push, and the zone reads it back to size itself.
                // The tick damage is 0 when the owner has no body.
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = FrostPillarContent.snowZonePrefab,
                    position = at,
                    rotation = Quaternion.identity,
                    owner = owner,
                    damage = baseDamage * Cfg.SnowTickDamage.Value,
                    force = charge,       // guarda el 0-1 (tamaño real) para la zona
                    crit = pd && pd.crit,
                    damageColorIndex = DamageColorIndex.Default
                });
            }
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active)
            {
                return;
            }

            age += Time.fixedDeltaTime;
            // Server side end of life. It spawns the closing burst 2 units up and then destroys
            // the pillar.
            if (age >= Cfg.PillarDuration.Value)
            {
                if (FrostPillarContent.burstEffect)
                {
                    EffectManager.SpawnEffect(FrostPillarContent.burstEffect, new EffectData
                    {
                        origin = transform.position + Vector3.up * 2f,
                        scale = 1.5f
                    }, true);
                }
                UnityEngine.Object.Destroy(gameObject);
            }
        }
    }

    // Zona de nieve: tick de daño en el área REAL, ralentiza a todo el que
    // esté dentro y lo congela si se queda.
    public class SnowZone : AreaZone
    {
        protected override void OnZoneStart()
        {
            // Radio por el tamaño real del hielo (según la carga).
            float charge = projectileDamage ? Mathf.Clamp01(projectileDamage.force) : 0f;
            // The pillar passes its charge through the projectile force, so this Lerp must match
            // the pillar's snowRadius. Without ProjectileDamage the zone uses the base radius.
            radius = Mathf.Lerp(Cfg.SnowRadius.Value, Cfg.SnowRadiusMax.Value, charge);

            // Child names must match the ones given in BuildSnowZone.
            Transform aura = transform.Find("Aura");   // rehacer con el radio real
            if (aura)
            {
                aura.localScale = Vector3.one * (2f * radius * Cfg.SnowVisualScale.Value);
            }

            Transform emitter = transform.Find("Snow");
            if (emitter)
            {
                ParticleSystem ps = emitter.GetComponent<ParticleSystem>();
                if (ps)
                {
                    ParticleSystem.ShapeModule shape = ps.shape;
                    shape.radius = radius;

                    ParticleSystem.EmissionModule em = ps.emission;
                    // Particle density follows the area. Radius 6 emits 60 per second.
                    em.rateOverTime = 10f * radius;
                }
            }
        }

        protected override void OnTick(CharacterBody victim, float secondsInside)
        {
            float amount = BaseTickDamage;
            if (amount > 0f)
            {
                Dmg.Hit(victim, owner, gameObject, amount, IsCrit, controller ? controller.procCoefficient : 0.2f,
                    Dmg.Combo(DamageType.Generic, DamageSource.Utility), DamageColorIndex.Default, true);
            }

            // Damage comes first, so a killing tick still hits, but a dead victim gets no slow or
            // freeze.
            if (!victim || !victim.healthComponent || !victim.healthComponent.alive)
            {
                return;
            }

            // Outlasts the tick a little so the slow never lapses between ticks. A 0.5 s interval
            // gives 0.65 s.
            float refresh = tickInterval + 0.15f;    // la ralentización sigue el ritmo del tic
            if (secondsInside >= Cfg.SnowSlowAfter.Value)
            {
                victim.AddTimedBuff(RoR2Content.Buffs.Slow60, refresh);
            }
            if (secondsInside >= Cfg.SnowFreezeAfter.Value)
            {
                // A victim with no entry reads 0, so its first freeze is allowed at once.
                nextFreezeAllowed.TryGetValue(victim, out float earliest);
                if (Time.fixedTime >= earliest)
                {
                    // La congelación VANILLA (SetStateOnHurt.freeze -> FrozenState): hielo
                    // azul y congelado de verdad.
                    SetStateOnHurt freeze = victim.GetComponent<SetStateOnHurt>();
                    // A victim that cannot be frozen gets a refreshed Slow80 on every tick past
                    // the threshold, because no cooldown is ever recorded for it.
                    if (freeze && freeze.canBeFrozen)
                    {
                        freeze.SetFrozen(Cfg.SnowFreezeDuration.Value);
                        // Blocks refreezing until the freeze and the cooldown have both passed.
                        // With 2 s and 3 s, the next freeze is allowed 5 s later.
                        nextFreezeAllowed[victim] = Time.fixedTime + Cfg.SnowFreezeDuration.Value
                            + Cfg.SnowRefreezeCooldown.Value;
                        // A frozen victim gets no Slow80 on this tick.
                        return;
                    }

                    // Fallback si no tiene máquina de congelamiento: slow pesado.
                    victim.AddTimedBuff(RoR2Content.Buffs.Slow80, refresh);
                }
            }
        }

        // Re-congelar seguirá permitido SOLO tras un colchón generado por la snowzone
        // (la vanilla no expone el instante de descongelación; el cooldown propio sí).
        private readonly System.Collections.Generic.Dictionary<CharacterBody, float> nextFreezeAllowed =
            new System.Collections.Generic.Dictionary<CharacterBody, float>();
    }
}
