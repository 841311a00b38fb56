using ArtificerRework.Skills.Tectonic;
using RoR2;
using ArtificerRework.Skills.FrostBolt;
using ArtificerRework.Skills.Flamethrower;
using UnityEngine.Networking;

namespace ArtificerRework
{
    /// <summary>
    /// Eventos de daño y muerte del mod. Todo corre solo en servidor.
    ///
    /// - Tectónica: si el golpe lo hizo un inflictor marcado, aplica Oil.
    /// - Ignición desde el lanzallamas: el daño del Operador mientras el
    ///   lanzallamas dispara (inflictor propio o ninguno, o fuente Special)
    ///   marca a cada víctima. Si la víctima muere con marca, detona.
    /// - Escarcha: el proyectil marcado añade un stack.
    /// </summary>
    internal static class DamageEvents
    {
        public static void Init()
        {
            // Each call subscribes again and would run every handler twice per event, so Init is
            // meant to run once.
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            // Cada body nuevo: añade la luz de la brasa y, si es el Operador,
            // el empuje en el aire.
            CharacterBody.onBodyStartGlobal += OnBodyStart;
        }

        private static void OnBodyStart(CharacterBody body)
        {
            if (!body)
                return;
            // With FlameEnabled off, neither component is added to any body.
            if (Cfg.FlameEnabled.Value && Cfg.EmberVisual.Value)
                body.gameObject.AddComponent<EmberVisual>();
            // Empuje hacia arriba mientras mantiene el disparo en el aire.
            if (Cfg.FlameEnabled.Value && Cfg.FlameAirThrust.Value > 0f
                && body.name.StartsWith("MageBody", System.StringComparison.Ordinal))
                body.gameObject.AddComponent<FlamethrowerThrust>();
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            if (!NetworkServer.active || report == null)
                return;
            // Exceptions are logged and swallowed so they never reach the game's damage dispatch;
            // the checks after the throwing one are skipped for that hit.
            try
            {
                var info = report.damageInfo;
                var victim = report.victimBody;
                if (info == null || !victim)
                    return;

                // --- Tectónica: Oil por el inflictor marcado ---
                if (Cfg.TectonicEnabled.Value && info.inflictor
                    && info.inflictor.GetComponent<OilOnHitMarker>())
                    OilBuff.Apply(victim, Cfg.OilDuration.Value);

                // --- Escarcha: un stack por golpe del proyectil marcado ---
                if (Cfg.FrostBoltEnabled.Value && info.inflictor
                    && info.inflictor.GetComponent<FrostbiteOnHitMarker>())
                    Frostbite.AddStacks(victim, report.attacker,
                        report.attackerBody ? report.attackerBody.damage : 0f,
                        1);

                // --- Ignición desde el lanzallamas ---
                if (Cfg.FlameEnabled.Value && report.attacker && report.attackerBody
                    && info.procCoefficient > 0f)
                {
                    // Dos fuentes de marca:
                    //  - inflictor = el propio atacante, o ninguno;
                    //  - daño con fuente Special.
                    bool ownInflictor = info.inflictor == report.attacker
                                   || info.inflictor == null;
                    // Any Special-source hit can mark, whatever its inflictor, as long as the
                    // attacker is flamethrowing.
                    bool specialSource = info.damageType.damageSource == DamageSource.Special;
                    // Hits with procCoefficient 0 never mark. The Weapon machine is checked at the
                    // moment the damage lands, not when it was launched.
                    if ((ownInflictor || specialSource)
                        && IsFlamethrowing(report.attacker))
                        Ember.Apply(victim, report.attacker, report.attackerBody.damage);
                }
            }
            catch (System.Exception e)
            {
                Log.Error("OnServerDamageDealt: " + e);
            }
        }

        /// <summary>
        /// ¿El estado en marcha de la máquina "Weapon" es el lanzallamas?
        /// </summary>
        private static bool IsFlamethrowing(UnityEngine.GameObject attacker)
        {
            // No machine named "Weapon" gives null and counts as not flamethrowing; the type test
            // also accepts subclasses of Flamethrower.
            var sm = EntityStateMachine.FindByCustomName(attacker, "Weapon");
            return sm && sm.state is EntityStates.Mage.Weapon.Flamethrower;
        }

        /// <summary>
        /// Muerte de una víctima: si lleva la marca de Ignición, detona.
        /// </summary>
        private static void OnCharacterDeath(DamageReport report)
        {
            if (!NetworkServer.active || report == null)
                return;
            try
            {
                var victim = report.victimBody;
                if (!victim)
                    return;

                // With EmberBuff still null, nothing detonates; Detonate receives the death report
                // itself.
                if (Content.EmberBuff && victim.HasBuff(Content.EmberBuff))
                    Ember.Detonate(victim, report);
            }
            catch (System.Exception e)
            {
                Log.Error("OnCharacterDeath: " + e);
            }
        }
    }
}
