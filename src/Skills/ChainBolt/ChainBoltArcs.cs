using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ArtificerRework.Skills.ChainBolt
{
    // Arcos del Chain Bolt: desde el punto de rebote saltan rayos a enemigos cercanos y cada
    // rayo sigue rebotando según el nivel del dueño.
    public partial class ChainBoltImpact
    {
        /// <summary>
        /// Up to ChainArcs distinct living enemies within range of the origin (nearest first) each
        /// take an arc of the bolt's damage times ChainArcDamageMult; each arc then bounces
        /// GetBounceDepth times to the nearest unvisited enemy within range of its last target, its
        /// damage multiplied by ChainBounceDamageMult at every bounce. Every target goes into
        /// visited, so no enemy is struck twice.
        /// </summary>
        private void FireArcs(Vector3 origin, TeamIndex teamIndex, GameObject owner, CharacterBody body,
            ProjectileDamage projectileDamage, float procCoefficient, List<HealthComponent> visited)
        {
            var range = ChainBoltContent.GetRange(body);
            var depth = ChainBoltContent.GetBounceDepth(body);
            var arcDamage = (projectileDamage ? projectileDamage.damage : 0f) * Cfg.ChainArcDamageMult.Value;
            var crit = projectileDamage && projectileDamage.crit;
            var dmgType = projectileDamage
                ? projectileDamage.damageType
                : Dmg.Combo(DamageType.Generic, DamageSource.Primary);
            var colorIndex = projectileDamage ? projectileDamage.damageColorIndex : DamageColorIndex.Default;
            var effect = impactEffect ? impactEffect : Assets.FxLightningExplosion;

            // Primero se eligen los objetivos de todos los arcos, así los rebotes no los repiten.
            var firstTargets = new List<CharacterBody>();
            for (var i = 0; i < Cfg.ChainArcs.Value; i++)
            {
                var target = Nearest(origin, range, teamIndex, visited);
                if (!target)
                {
                    break;
                }

                visited.Add(target.healthComponent);
                firstTargets.Add(target);
            }

            foreach (var first in firstTargets)
            {
                var target = first;
                var damage = arcDamage;
                for (var bounce = 0; ; bounce++)
                {
                    Dmg.Hit(target, owner, owner, damage, crit, procCoefficient, dmgType, colorIndex, true);
                    Dmg.Effect(effect, target.corePosition, 1f);
                    if (bounce >= depth)
                    {
                        break;
                    }

                    var next = Nearest(target.corePosition, range, teamIndex, visited);
                    if (!next)
                    {
                        break;
                    }

                    visited.Add(next.healthComponent);
                    target = next;
                    damage *= Cfg.ChainBounceDamageMult.Value;
                }
            }
        }

        // Enemigo vivo más cercano (de otro equipo, no visitado) dentro del rango.
        private static CharacterBody Nearest(Vector3 from, float range, TeamIndex teamIndex, List<HealthComponent> visited)
        {
            CharacterBody best = null;
            var bestSqr = range * range;
            foreach (var candidate in CharacterBody.readOnlyInstancesList)
            {
                if (!candidate || !candidate.healthComponent || !candidate.healthComponent.alive
                    || visited.Contains(candidate.healthComponent))
                {
                    continue;
                }

                if (candidate.teamComponent && candidate.teamComponent.teamIndex == teamIndex)
                {
                    continue;
                }

                var sqr = (candidate.corePosition - from).sqrMagnitude;
                if (sqr <= bestSqr)
                {
                    bestSqr = sqr;
                    best = candidate;
                }
            }

            return best;
        }
    }
}
