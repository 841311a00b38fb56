/*
 * Builds the Ion Glide skill: optionally clones the FlyUpState configuration for IonGlideVanilla
 * using the configured blast values, and picks the blast effect. GlideLogic holds the launch and
 * per-tick glide math shared by IonGlideVanilla and IonGlideState, while GlideTilt leans the model
 * during the glide. Both glide states launch on enter, step the glide on the authority's fixed
 * updates, and switch to IonLandingBlast on touchdown, which fires IonBlast. IonGlideState also
 * fires a blast at takeoff. IonBlast deals damage and spawns its effect only on the server.
 */
using RoR2;
using UnityEngine;

namespace ArtificerRework.Skills.IonGlide
{
    /// <summary>
    /// Planear de Ion. Clona la ESC del FlyUpState vanilla para el estado
    /// IonGlideVanilla y le pasa el daño y el radio del blast de la config.
    /// Si no encuentra la ESC, queda el estado propio.
    /// </summary>
    public static class IonGlideContent
    {
        /// <summary>
        /// Stays null when the source configuration is missing, vanilla states are disabled, or
        /// cloning fails.
        /// </summary>
        public static EntityStateConfiguration vanillaEsc;
        public static GameObject blastEffect;

        public const string FlyUpEscKey = "RoR2/Base/Mage/EntityStates.Mage.FlyUpState.asset";

        public static void Build()
        {
            var escFlyUp = EscUtil.Load(FlyUpEscKey);
            if (!escFlyUp)
            {
                Log.Warn("Ion Glide: no encontré la ESC de FlyUpState; se usará el estado propio.");
                return;
            }
            Log.Info("FlyUpState ESC: " + EscUtil.Describe(escFlyUp));

            // El FX de explosion que muestra el vanilla en el impacto
            const string blastField = "blastAttackEffect";
            // The effect is looked up under three field names, and this runs before the
            // UseVanillaStates check, so blastEffect is set even when the vanilla state is not
            // used.
            blastEffect = EscUtil.FindGameObjectField(escFlyUp, new[] { blastField, "blasteffect", "effect" });
            if (!blastEffect) blastEffect = Assets.FxLightningExplosion;

            if (!Cfg.UseVanillaStates.Value) return;
            var esc = EscUtil.CloneFor(escFlyUp, typeof(IonGlideVanilla), "ArtiRework_ESC_IonGlide");
            if (!esc) return;
            // The configured damage and radius are written only if FlyUpState has those fields.
            if (EscUtil.HasField(escFlyUp, "blastDamageCoefficient"))
                EscUtil.Set(esc, "blastDamageCoefficient", Cfg.IonBlastDamage.Value);
            if (EscUtil.HasField(escFlyUp, "blastRadius"))
                EscUtil.Set(esc, "blastRadius", Cfg.IonBlastRadius.Value);
            EscUtil.Register(esc);
            vanillaEsc = esc;
        }
    }

    /// <summary>
    /// Criterio de planeo, compartido por los dos estados.
    /// Ver al frente = lanzado recto al frente; ver abajo = picado.
    /// </summary>
    internal static class GlideLogic
    {
        /// <summary>
        /// When the aim's vertical part reaches IonMinLaunchUpward, the aim itself is used.
        /// Otherwise the horizontal heading is kept and the vertical part is raised to exactly that
        /// minimum. With a minimum of 0.5 and level aim (1,0,0), the result is (0.866, 0.5, 0),
        /// about 30° above the horizon. The Max guard keeps the square root defined if the minimum
        /// exceeds 1.
        /// </summary>
        public static Vector3 LaunchDirection(Vector3 aim, CharacterDirection direction)
        {
            var up = Cfg.IonMinLaunchUpward.Value;
            if (aim.y >= up) return aim.normalized;
            var horiz = new Vector3(aim.x, 0f, aim.z);
            // Aiming straight down leaves no horizontal heading, so the character's facing is
            // used, or world forward if there is no CharacterDirection.
            if (horiz.sqrMagnitude < 0.0001f) horiz = direction ? direction.forward : Vector3.forward;
            horiz.Normalize();
            var y = Mathf.Sqrt(Mathf.Max(0.0001f, 1f - up * up));
            return (horiz * y + Vector3.up * up).normalized;
        }

        /// <summary>El salto: despega del suelo y sale a la velocidad de
        /// lanzamiento en la direccion dada.</summary>
        public static void Launch(CharacterMotor motor, Vector3 dir, out float speed)
        {
            // The out speed seeds the speed that Step then changes each tick.
            speed = Cfg.IonLaunchSpeed.Value;
            // Forces the motor off the ground briefly so the new velocity is not cancelled by
            // ground snapping.
            motor.Motor.ForceUnground(0.1f);
            motor.velocity = dir * speed;
        }

        /// <summary>Un paso de planeo. Devuelve si sigue planeando.</summary>
        public static bool Step(CharacterMotor motor, CharacterDirection direction, Vector3 aim,
            ref float speed, ref float sink, float dt)
        {
            // Drag always slows the glide. Looking down adds speed in proportion to -aim.y, and
            // looking up removes it. With drag 2, dive 10 and aim.y -0.5, delta is +3 per second,
            // or +0.06 on a 0.02 s tick, clamped to 0..IonMaxSpeed.
            var delta = -Cfg.IonDrag.Value;
            if (aim.y < 0f) delta += -aim.y * Cfg.IonDiveAccel.Value;
            else delta -= aim.y * Cfg.IonClimbPenalty.Value;
            speed = Mathf.Clamp(speed + delta * dt, 0f, Cfg.IonMaxSpeed.Value);

            // The sink added on the last tick is taken back out, so steering turns from the glide's
            // own heading and the sink does not bend it down tick after tick.
            var glide = motor.velocity + Vector3.up * sink;
            // This is the positive size of world gravity, scaled for the glide.
            var grav = -Physics.gravity.y * Cfg.IonGravityScale.Value;
            // In a steep dive below -0.2 the sink drains to zero at twice the gravity rate;
            // otherwise it grows by gravity each tick, up to 14.
            if (aim.y < -0.2f) sink = Mathf.MoveTowards(sink, 0f, grav * 2f * dt);
            else sink = Mathf.Min(sink + grav * dt, 14f);

            // Near standstill there is no usable heading, so the glide turns from the aim
            // direction.
            var current = glide.sqrMagnitude > 0.01f ? glide.normalized : aim;
            // The heading turns toward the aim by IonSteerRate × dt per tick; at a rate of 3 and
            // dt 0.02 it covers 6% of the gap. Vector3.Slerp clamps the fraction to 1.
            var dir = Vector3.Slerp(current, aim, Cfg.IonSteerRate.Value * dt).normalized;
            motor.velocity = dir * speed + Vector3.down * sink;
            if (direction)
            {
                var flat = new Vector3(dir.x, 0f, dir.z);
                // The character faces the flat glide heading; near-vertical headings leave the
                // facing unchanged.
                if (flat.sqrMagnitude > 0.001f) direction.forward = flat.normalized;
            }
            // The glide ends once speed drops to IonMinSpeed or below.
            return speed > Cfg.IonMinSpeed.Value;
        }

        public static bool WantsCancel(InputBankTest input, float age)
        {
            // No cancel is possible without an input bank or within the first 0.3 s.
            if (!input || age < 0.3f) return false;
            if (Cfg.IonJumpCancels.Value && input.jump.justPressed) return true;
            if (Cfg.IonSpecialCancels.Value && input.skill4.justPressed) return true;
            return false;
        }
    }

    /// <summary>
    /// Inclinacion del modelo durante el planeo. Local y temporal: Reset
    /// devuelve la rotacion inicial.
    /// </summary>
    internal sealed class GlideTilt
    {
        private readonly Transform model;
        private readonly Quaternion initial;
        /// <summary>
        /// current is the applied tilt in degrees; it eases toward its target instead of jumping.
        /// </summary>
        private float current;

        public GlideTilt(Transform model)
        {
            this.model = model;
            if (model) initial = model.localRotation;
        }

        public void Update(bool wantTilt, float dt)
        {
            if (!model) return;
            var target = wantTilt ? Cfg.IonTiltAngle.Value : 0f;
            // Tilt moves at 200° per second, so a 40° target is reached in 0.2 s.
            current = Mathf.MoveTowards(current, target, 200f * dt);
            // The pitch is applied on top of the rotation captured at construction, so Reset can
            // restore it exactly.
            model.localRotation = initial * Quaternion.Euler(-current, 0f, 0f);
        }

        public void Reset()
        {
            if (model) model.localRotation = initial;
        }
    }

    /// <summary>
    /// El planeo sobre el FlyUpState vanilla, reemplazando el vuelo en
    /// FixedUpdate. Al aterrizar, en vez de la salida del FlyUp va el
    /// blast de aterrizaje.
    /// </summary>
    public class IonGlideVanilla : EntityStates.Mage.FlyUpState
    {
        /// <summary>
        /// speed and sink carry over between ticks through GlideLogic.Step's ref parameters.
        /// </summary>
        private float speed;
        private float sink;
        private bool gliding;
        /// <summary>
        /// This records whether this state added the fall-damage flag, so OnExit never clears a
        /// flag the body already had.
        /// </summary>
        private bool addedFallFlag;
        private float stopwatch;
        private GlideTilt tilt;

        public override void OnEnter()
        {
            base.OnEnter();
            tilt = new GlideTilt(GetModelTransform());
            if (Cfg.IonIgnoreFallDamage.Value && characterBody &&
                (characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) == 0)
            {
                characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
                addedFallFlag = true;
            }
            // Only the authority launches; other instances only set gliding, so they show the tilt
            // while their speed stays zero.
            if (isAuthority && characterMotor)
            {
                var dir = GlideLogic.LaunchDirection(GetAimRay().direction, characterDirection);
                GlideLogic.Launch(characterMotor, dir, out speed);
                gliding = true;
            }
            else gliding = true;   // los proxies animan planeando
        }

        public override void Update()
        {
            base.Update();
            tilt?.Update(gliding, Time.deltaTime);
        }

        /// <summary>
        /// base.FixedUpdate is not called, so FlyUpState's own flight does not run; the state times
        /// itself with stopwatch.
        /// </summary>
        public override void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            if (!isAuthority || !characterMotor) return;

            if (gliding)
            {
                gliding = GlideLogic.Step(characterMotor, characterDirection, GetAimRay().direction,
                    ref speed, ref sink, Time.fixedDeltaTime);
                // Ending the glide does not end the state: the character keeps falling until it
                // lands or the failsafe triggers.
                if (stopwatch >= Cfg.IonGlideMaxTime.Value || GlideLogic.WantsCancel(inputBank, stopwatch))
                    gliding = false;
            }

            // Without the 0.25 s wait, the motor could still report grounded on the first ticks
            // after takeoff and end the state at once.
            if (stopwatch > 0.25f && characterMotor.isGrounded)
            {
                // Reemplaza la salida del FlyUp: en el suelo va el blast
                // propio de la skill.
                outer.SetNextState(new IonLandingBlast());
            }
            else if (!gliding && stopwatch > Cfg.IonGlideMaxTime.Value + 12f)
            {
                // Salvaguarda por si algo deja el estado colgado en el aire
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            tilt?.Reset();
            if (addedFallFlag && characterBody) characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            base.OnExit();
        }

        /// <summary>
        /// Once the glide starts, only Pain-priority interrupts or higher can end it.
        /// </summary>
        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => EntityStates.InterruptPriority.Pain;
    }

    /// <summary>
    /// A standalone glide built on BaseSkillState that times itself with fixedAge and fires a blast
    /// at takeoff as well as on landing.
    /// </summary>
    public class IonGlideState : EntityStates.BaseSkillState
    {
        private bool gliding;
        private float speed;
        private float sink;
        private bool addedFallFlag;
        private GlideTilt tilt;

        public override void Update()
        {
            base.Update();
            // gliding is only set on the authority, so other instances always show the tilt.
            tilt?.Update(gliding || !isAuthority, Time.deltaTime);
        }

        public override void OnEnter()
        {
            base.OnEnter();
            tilt = new GlideTilt(GetModelTransform());
            Util.PlaySound("Play_mage_R_lightningBlast", gameObject);
            if (Cfg.IonIgnoreFallDamage.Value && characterBody &&
                (characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) == 0)
            {
                characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
                addedFallFlag = true;
            }
            // The takeoff blast hits at the launch position; IonBlast.Fire does nothing off the
            // server.
            IonBlast.Fire(gameObject, characterBody, teamComponent, transform.position);

            if (isAuthority && characterMotor)
            {
                var dir = GlideLogic.LaunchDirection(GetAimRay().direction, characterDirection);
                GlideLogic.Launch(characterMotor, dir, out speed);
                gliding = true;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor) return;

            if (gliding)
            {
                gliding = GlideLogic.Step(characterMotor, characterDirection, GetAimRay().direction,
                    ref speed, ref sink, Time.fixedDeltaTime);
                if (fixedAge >= Cfg.IonGlideMaxTime.Value || GlideLogic.WantsCancel(inputBank, fixedAge))
                    gliding = false;
            }

            if (fixedAge > 0.25f && characterMotor.isGrounded)
            {
                outer.SetNextState(new IonLandingBlast());
            }
            else if (!gliding && fixedAge > Cfg.IonGlideMaxTime.Value + 12f)
            {
                // Salvaguarda por si algo deja el estado colgado en el aire
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            tilt?.Reset();
            if (addedFallFlag && characterBody) characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => EntityStates.InterruptPriority.Pain;
    }

    public class IonLandingBlast : EntityStates.BaseSkillState
    {
        private const float Duration = 0.3f;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("Play_mage_R_lightningBlast", gameObject);
            IonBlast.Fire(gameObject, characterBody, teamComponent, transform.position);
            if (characterMotor && isAuthority)
            {
                var v = characterMotor.velocity;
                // Vertical velocity is zeroed and horizontal velocity is scaled by Duration (0.3);
                // for example (10, -5, 0) becomes (3, 0, 0).
                characterMotor.velocity = new Vector3(v.x * Duration, 0f, v.z * Duration);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority returns to the main state, after 0.3 s.
            if (fixedAge >= Duration && isAuthority) outer.SetNextStateToMain();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => EntityStates.InterruptPriority.PrioritySkill;
    }

    internal static class IonBlast
    {
        /// <summary>
        /// Without a body, the blast deals zero damage and cannot crit; without a team component it
        /// uses TeamIndex.None. With no falloff, every target within the radius takes full damage.
        /// The effect call comes after the server check, so the effect is also spawned only on the
        /// server.
        /// </summary>
        public static void Fire(GameObject attacker, CharacterBody body, TeamComponent team, Vector3 position)
        {
            if (!UnityEngine.Networking.NetworkServer.active) return;
            var radius = Cfg.IonBlastRadius.Value;
            new BlastAttack
            {
                attacker = attacker,
                inflictor = attacker,
                teamIndex = team ? team.teamIndex : TeamIndex.None,
                baseDamage = body ? body.damage * Cfg.IonBlastDamage.Value : 0f,
                baseForce = 1500f,
                position = position,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                crit = body ? Util.CheckRoll(body.crit, body.master) : false,
                procCoefficient = 1f,
                damageType = Dmg.Combo(Cfg.IonBlastStuns.Value ? DamageType.Stun1s : DamageType.Generic, DamageSource.Special),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageColorIndex = DamageColorIndex.Default
            }.Fire();
            // Falls back to the lightning explosion when no effect was found on the FlyUp
            // configuration.
            Dmg.Effect(IonGlideContent.blastEffect ? IonGlideContent.blastEffect : Assets.FxLightningExplosion,
                position, radius);
        }
    }
}
