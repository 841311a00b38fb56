/*
 * Registers the rework's entity states and its Ember debuff with R2API, then builds content only
 * for skills whose config toggle is on. DamageEvents hooks the server's damage, death and
 * body-start events. Hits from marked tectonic fragments apply Oil. Hits landed while the
 * attacker's "Weapon" state machine is in the Flamethrower state apply Ember. A victim that dies
 * while carrying Ember is detonated. Content.EmberBuff links both classes: Init creates it,
 * OnGameLoaded fills its icon, and the death hook checks for it.
 */
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using ArtificerRework.Skills.ChainBolt;
using ArtificerRework.Skills.Fireball;
using ArtificerRework.Skills.Tectonic;
using ArtificerRework.Skills.FrostPillar;
using ArtificerRework.Skills.IonGlide;

namespace ArtificerRework
{
    /// <summary>Registra los estados y el buff propios del rework y construye el contenido de cada habilidad activa.</summary>
    internal static class Content
    {
        /// <summary>
        /// Stays null until RegisterBuffs runs in Init, which is why the death hook checks it
        /// before calling HasBuff.
        /// </summary>
        public static BuffDef EmberBuff;

        public static void Init()
        {
            RegisterStates();
            RegisterBuffs();

            // Each Build depends on its own toggle, but RegisterStates runs regardless, so every
            // state type is registered even when a skill's content is skipped.
            if (Cfg.ChainEnabled.Value)    ChainBoltContent.Build();
            if (Cfg.FireballEnabled.Value) FireballContent.Build();
            if (Cfg.TectonicEnabled.Value) TectonicContent.Build();
            if (Cfg.PillarEnabled.Value)   FrostPillarContent.Build();
            if (Cfg.IonEnabled.Value)      IonGlideContent.Build();
        }

        private static void RegisterStates()
        {
            // AddEntityState reports success through this out value, which is ignored throughout.
            bool dummy;

            // Estados propios — se registran SIEMPRE.
            ContentAddition.AddEntityState<FireChainBolt>(out dummy);
            ContentAddition.AddEntityState<ChargeFireball>(out dummy);
            ContentAddition.AddEntityState<ThrowFireball>(out dummy);
            ContentAddition.AddEntityState<ChargeTectonicBlast>(out dummy);
            ContentAddition.AddEntityState<FireTectonicBlast>(out dummy);
            ContentAddition.AddEntityState<FireFrostPillar>(out dummy);
            ContentAddition.AddEntityState<IonGlideState>(out dummy);
            ContentAddition.AddEntityState<IonLandingBlast>(out dummy);

            // Variantes VANILLA — también se registran SIEMPRE.
            ContentAddition.AddEntityState<FireChainBoltVanilla>(out dummy);
            ContentAddition.AddEntityState<ChargeFireballVanilla>(out dummy);
            ContentAddition.AddEntityState<ThrowFireballVanilla>(out dummy);
            ContentAddition.AddEntityState<ChargeTectonicVanilla>(out dummy);
            ContentAddition.AddEntityState<FireTectonicVanilla>(out dummy);
            ContentAddition.AddEntityState<ChargeFrostPillarVanilla>(out dummy);
            ContentAddition.AddEntityState<FireFrostPillarThrow>(out dummy);
            ContentAddition.AddEntityState<IonGlideVanilla>(out dummy);
        }

        private static void RegisterBuffs()
        {
            EmberBuff = ScriptableObject.CreateInstance<BuffDef>();
            EmberBuff.name = "bdArtiReworkEmber";
            EmberBuff.buffColor = new Color(0.95f, 0.12f, 0.05f);
            // With canStack false, reapplying Ember refreshes a single instance rather than adding
            // stacks. isDebuff marks it as a debuff on the victim.
            EmberBuff.canStack = false;
            EmberBuff.isDebuff = true;
            EmberBuff.isHidden = false;
            EmberBuff.isCooldown = false;
            EmberBuff.iconSprite = Assets.OnFireIcon;

            ContentAddition.AddBuffDef(EmberBuff);
        }

        /// <summary>Si falta el icono, se toma de RoR2Content.Buffs.OnFire, que solo existe tras cargar el juego.</summary>
        public static void OnGameLoaded()
        {
            // Unity's bool conversion also treats destroyed objects as missing, so a destroyed
            // EmberBuff or base OnFire buff skips the copy.
            if (EmberBuff && !EmberBuff.iconSprite && RoR2Content.Buffs.OnFire)
                EmberBuff.iconSprite = RoR2Content.Buffs.OnFire.iconSprite;
        }
    }

    /// <summary>Lógica de daño que cruza varias habilidades: Oil y Ember.</summary>
    internal static class DamageEvents
    {
        public static void Init()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            CharacterBody.onBodyStartGlobal += OnBodyStart;
        }

        private static void OnBodyStart(CharacterBody body)
        {
            if (!body) return;
            // EmberVisual is added to every body that starts, not only Artificer, whenever both
            // toggles are on.
            if (Cfg.FlameEnabled.Value && Cfg.EmberVisual.Value)
                body.gameObject.AddComponent<Skills.Flamethrower.EmberVisual>();
            // The thrust component goes only on bodies whose GameObject name starts with
            // "MageBody" (ordinal, case-sensitive), and only when FlameAirThrust is above zero, so
            // 0 disables it.
            if (Cfg.FlameEnabled.Value && Cfg.FlameAirThrust.Value > 0f && body.name.StartsWith("MageBody", System.StringComparison.Ordinal))
                body.gameObject.AddComponent<Skills.Flamethrower.FlamethrowerThrust>();
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            // Damage handling is server-only. When the server isn't active, nothing is applied.
            if (!NetworkServer.active || report == null) return;
            try
            {
                DamageInfo dmg = report.damageInfo;
                CharacterBody victim = report.victimBody;
                if (dmg == null || !victim) return;

                // Los fragmentos tectónicos aplican Oil al impactar.
                if (Cfg.TectonicEnabled.Value && dmg.inflictor
                    && dmg.inflictor.GetComponent<Skills.Tectonic.OilOnHitMarker>())
                {
                    OilBuff.Apply(victim, Cfg.OilDuration.Value);
                }

                // Ember needs a proc coefficient above zero. The inflictor must be the attacker
                // itself, null, or the hit must be tagged with the Special source. The attacker
                // must also be flamethrowing right now. For example, a projectile with its own
                // inflictor and a Primary source is skipped even if it lands mid-flamethrower.
                if (Cfg.FlameEnabled.Value && report.attacker && report.attackerBody && dmg.procCoefficient > 0f
                    && (dmg.inflictor == report.attacker
                        || dmg.inflictor == null
                        || dmg.damageType.damageSource == DamageSource.Special)
                    && IsFlamethrowing(report.attacker))
                {
                    // Ember scales with the attacker's damage stat at the moment of this hit.
                    Skills.Flamethrower.Ember.Apply(victim, report.attacker, report.attackerBody.damage);
                }
            }
            catch (System.Exception e) { Log.Error("OnServerDamageDealt: " + e); }
        }

        /// <summary>
        /// Returns false when the attacker has no state machine named "Weapon".
        /// </summary>
        private static bool IsFlamethrowing(GameObject attacker)
        {
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(attacker, "Weapon");
            // The `is` test also accepts states derived from the Flamethrower state.
            return weapon && weapon.state is EntityStates.Mage.Weapon.Flamethrower;
        }

        private static void OnCharacterDeath(DamageReport report)
        {
            if (!NetworkServer.active || report == null) return;
            try
            {
                CharacterBody victim = report.victimBody;
                // Ember is checked at death time, and Detonate receives the full death report.
                if (victim && Content.EmberBuff && victim.HasBuff(Content.EmberBuff))
                    Skills.Flamethrower.Ember.Detonate(victim, report);
            }
            catch (System.Exception e) { Log.Error("OnCharacterDeath: " + e); }
        }
    }
}
