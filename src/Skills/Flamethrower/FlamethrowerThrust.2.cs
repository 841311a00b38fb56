using RoR2;
using UnityEngine;

namespace ArtificerRework.Skills.Flamethrower
{
    // En el aire, el chorro empuja al personaje en sentido contrario a donde apunta
    // (solo tras la fase de entrada del chorro).
    public class FlamethrowerThrust : MonoBehaviour
    {
        private CharacterBody body;
        private CharacterMotor motor;
        private InputBankTest input;
        private EntityStateMachine weapon;
        private object lastState;
        private float stateAge;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            input = GetComponent<InputBankTest>();
            weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
        }

        private void FixedUpdate()
        {
            float thrust = Cfg.FlameAirThrust.Value;
            if (thrust <= 0f || !body || !motor || !body.hasEffectiveAuthority) return;

            // El EntityStateMachine puede no estar disponible en Awake.
            if (!weapon) weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            if (!weapon) return;

            // el empuje no se aplica durante la fase de entrada del chorro.
            EntityStates.EntityState state = weapon.state;
            // A new state instance resets the age, even when it is another Flamethrower.
            if (!ReferenceEquals(state, lastState))
            {
                lastState = state;
                stateAge = 0f;
            }
            else
            {
                stateAge += Time.fixedDeltaTime;
            }

            if (!(state is EntityStates.Mage.Weapon.Flamethrower)) return;
            // Entry time shrinks with attack speed. Example: 0.6 s at 2x speed gives 0.3 s.
            float entryDuration = FlamethrowerTweaks.EntryDuration / Mathf.Max(0.01f, body.attackSpeed);
            if (stateAge < entryDuration || motor.isGrounded) return;

            Vector3 dir = input ? input.aimDirection : transform.forward;
            // Pushes against the aim direction, scaled by attack speed and per physics step.
            Vector3 push = -dir * (thrust * body.attackSpeed * Time.fixedDeltaTime);
            Vector3 beforeVelocity = motor.velocity;
            Vector3 velocity = beforeVelocity + push;

            // respeta la velocidad máxima del empuje, pero no recorta por debajo de la velocidad previa
            float cap = Mathf.Max(Cfg.FlameMaxThrustSpeed.Value, beforeVelocity.magnitude);
            if (velocity.magnitude > cap) velocity = velocity.normalized * cap;

            motor.velocity = velocity;
        }
    }
}
