using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ArtificerRework.Skills.Flamethrower
{
    /// <summary>Empuje de retroceso en el aire mientras el Flamethrower está activo: acelera en sentido contrario
    /// a la mira, con la velocidad limitada.</summary>
    public class FlamethrowerThrust : MonoBehaviour
    {
        CharacterBody body;
        CharacterMotor motor;
        InputBankTest input;
        EntityStateMachine weapon;
        object lastState;
        float stateAge;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            input = GetComponent<InputBankTest>();
            weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
        }

        void FixedUpdate()
        {
            float baseThrust = Cfg.FlameAirThrust.Value;
            // Velocity is only written on the side that controls the body.
            if (baseThrust <= 0f || !body || !motor || !body.hasEffectiveAuthority) return;

            if (!weapon) weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            if (!weapon) return;
            var st = weapon.state;
            // Compared by reference, so a new state instance resets the age even when its type is
            // unchanged.
            if (st != lastState)
            {
                // Nuevo estado: se reinicia la edad.
                lastState = st;
                stateAge = 0f;
            }
            else stateAge += Time.fixedDeltaTime;

            if (!(st is EntityStates.Mage.Weapon.Flamethrower)) return;
            // El empuje empieza al terminar la entrada del lanzallamas (escalada por attack speed), sólo en el aire.
            float entry = FlamethrowerTweaks.EntryDuration / Mathf.Max(0.01f, body.attackSpeed);
            // The entry time scales with attack speed. For example, 0.6 / 1.5 = 0.4 s. The 0.01
            // floor avoids dividing by zero.
            if (stateAge < entry || motor.isGrounded) return;
            Vector3 aim = input ? input.aimDirection : transform.forward;
            // Thrust points opposite to the aim and grows with attack speed.
            Vector3 a = -aim * (baseThrust * body.attackSpeed * Time.fixedDeltaTime);
            Vector3 v = motor.velocity + a;                       // acumula
            // The cap is never lower than the current speed. Thrust can't push past the configured
            // limit, but faster motion such as a long fall is not braked.
            float cap = Mathf.Max(Cfg.FlameMaxThrustSpeed.Value, motor.velocity.magnitude);
            if (v.magnitude > cap) v = v.normalized * cap;
            motor.velocity = v;
        }
    }
}
