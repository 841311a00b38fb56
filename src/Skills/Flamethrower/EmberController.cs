using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Flamethrower
{
    // Recuerda quién hizo la última brasa (para atribuir y calcular la explosión final)
    // y aplica daño periódico mientras el buff de Ember esté presente.
    public class EmberController : MonoBehaviour
    {
        public GameObject attacker;
        public float lastAttackerDamage;

        private CharacterBody body;
        private float timer;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !body) return;
            // The controller removes itself once the buff ends, so it lives only as long as the
            // buff.
            if (!Content.EmberBuff || !body.HasBuff(Content.EmberBuff))
            {
                Destroy(this);
                return;
            }
            if (!body.healthComponent || !body.healthComponent.alive) return;

            timer += Time.fixedDeltaTime;
            // A floor of 0.1 s stops a zero or tiny config value from firing every frame.
            float interval = Mathf.Max(0.1f, Cfg.EmberTickInterval.Value);
            if (timer < interval) return;
            // Subtracting instead of resetting keeps the leftover time, so the average rate holds.
            timer -= interval;

            CharacterBody attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            // Refreshed every tick so the damage follows the attacker's current stats.
            if (attackerBody) lastAttackerDamage = attackerBody.damage;

            float dmg = lastAttackerDamage * Cfg.EmberTickDamage.Value;
            if (dmg <= 0f) return;

            // Tick de daño periódico, sin coeficiente de proc.
            Dmg.Hit(body, attacker, attacker, dmg,
                false, // el tick nunca es crítico
                0f, Dmg.Combo(DamageType.DoT, DamageSource.Special), DamageColorIndex.Void, false);
        }
    }
}
