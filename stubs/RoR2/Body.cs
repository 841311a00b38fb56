// Stand-in for the game's (Risk of Rain 2) characters in RoR2: CharacterBody (stats by level,
// buffs and timed buffs with one clock per stack, body flags, the global body list and start
// event), CharacterMaster, CharacterMotor (gravity, ground on the world layer), CharacterDirection,
// InputBankTest (aim and buttons), ModelLocator and ChildLocator, and the KinematicCharacterMotor
// that CharacterMotor hands out.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class CharacterMaster : MonoBehaviour { }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags : uint { None = 0, IgnoreFallDamage = 1 << 0 }

        private static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static IReadOnlyList<CharacterBody> readOnlyInstancesList => instances;
        public static event Action<CharacterBody> onBodyStartGlobal;

        public float baseMaxHealth = 100f, levelMaxHealth = 30f;
        public float baseDamage = 12f, levelDamage = 2.4f;
        public float baseAttackSpeed = 1f, baseCrit = 1f;
        public float radius = 0.5f;
        public BodyFlags bodyFlags;
        public float level = 1f;

        public float maxHealth { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public bool isSprinting;
        /// <summary>
        /// Fixed to true in this stub, unlike the game, where it depends on network authority.
        /// </summary>
        public bool hasEffectiveAuthority => true;

        public HealthComponent healthComponent { get; private set; }
        public TeamComponent teamComponent { get; private set; }
        public CharacterMaster master { get; private set; }
        public Vector3 corePosition => transform.position + Vector3.up * radius;

        private int[] buffs = new int[0];
        private readonly List<(BuffIndex index, float timer)> timedBuffs = new List<(BuffIndex, float)>();

        private void Awake()
        {
            healthComponent = GetComponent<HealthComponent>();
            teamComponent = GetComponent<TeamComponent>();
            master = GetComponent<CharacterMaster>();
        }

        private void OnEnable() => instances.Add(this);
        private void OnDisable() => instances.Remove(this);

        private void Start()
        {
            RecalculateStats();
            if (healthComponent && healthComponent.health < 0f) healthComponent.health = maxHealth;
            onBodyStartGlobal?.Invoke(this);
        }

        /// <summary>Stats from level: health and damage grow per level.</summary>
        private void RecalculateStats()
        {
            maxHealth = baseMaxHealth + levelMaxHealth * (level - 1f);
            damage = baseDamage + levelDamage * (level - 1f);
            attackSpeed = baseAttackSpeed;
            crit = baseCrit;
        }

        /// <summary>
        /// Empty in this stub, unlike the game, which records these values on the body.
        /// </summary>
        public void SetAimTimer(float duration) { }
        public void SetSpreadBloom(float value, bool canOnlyIncreaseBloom = true) { }

        private static int Index(BuffDef def) => def ? (int)def.buffIndex : -1;

        public int GetBuffCount(BuffDef def)
        {
            int i = Index(def);
            return i >= 0 && i < buffs.Length ? buffs[i] : 0;
        }

        public bool HasBuff(BuffDef def) => GetBuffCount(def) > 0;

        public void AddBuff(BuffDef def)
        {
            int i = Index(def);
            if (i < 0) return;
            if (i >= buffs.Length) Array.Resize(ref buffs, BuffCatalog.buffCount);
            buffs[i] = def.canStack ? buffs[i] + 1 : 1;
        }

        public void RemoveBuff(BuffDef def)
        {
            int i = Index(def);
            if (i < 0 || i >= buffs.Length || buffs[i] == 0) return;
            buffs[i]--;
        }

        /// <summary>A stacking buff gets a new stack with its own clock; another one is refreshed.</summary>
        public void AddTimedBuff(BuffDef def, float duration)
        {
            if (!def) return;
            if (!def.canStack)
            {
                for (int k = 0; k < timedBuffs.Count; k++)
                    if (timedBuffs[k].index == def.buffIndex)
                    {
                        timedBuffs[k] = (def.buffIndex, Mathf.Max(timedBuffs[k].timer, duration));
                        return;
                    }
                if (HasBuff(def)) return;
            }
            timedBuffs.Add((def.buffIndex, duration));
            AddBuff(def);
        }

        public void ClearTimedBuffs(BuffIndex index)
        {
            var def = BuffCatalog.GetBuffDef(index);
            for (int k = timedBuffs.Count - 1; k >= 0; k--)
                if (timedBuffs[k].index == index) { timedBuffs.RemoveAt(k); RemoveBuff(def); }
        }

        private void FixedUpdate()
        {
            for (int k = timedBuffs.Count - 1; k >= 0; k--)
            {
                var (index, timer) = timedBuffs[k];
                timer -= Time.fixedDeltaTime;
                if (timer > 0f) { timedBuffs[k] = (index, timer); continue; }
                timedBuffs.RemoveAt(k);
                RemoveBuff(BuffCatalog.GetBuffDef(index));
            }
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward
        {
            get => transform.forward;
            set { if (value.sqrMagnitude > 0f) transform.forward = value; }
        }
    }

    /// <summary>
    /// This stub moves the body with its own gravity and world-layer ground raycast, unlike the
    /// game, which drives movement through the KinematicCharacterMotor.
    /// </summary>
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public bool isGrounded { get; private set; }
        public KinematicCharacterController.KinematicCharacterMotor Motor { get; } = new KinematicCharacterController.KinematicCharacterMotor();

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var state = GetComponent<SetStateOnHurt>();
            if (state && (state.frozenTimer > 0f || state.stunTimer > 0f)) velocity = new Vector3(0f, velocity.y, 0f);
            Motor.unground = Mathf.Max(0f, Motor.unground - dt);
            if (!isGrounded || Motor.unground > 0f) velocity += Physics.gravity * dt;
            Vector3 next = transform.position + velocity * dt;
            bool falling = velocity.y <= 0f && Motor.unground <= 0f;
            if (falling && Physics.Raycast(next + Vector3.up * 0.5f, Vector3.down, out var hit, 0.5f + 0.05f,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                next.y = hit.point.y;
                velocity = isGrounded ? Vector3.zero : new Vector3(velocity.x, 0f, velocity.z);
                isGrounded = true;
            }
            else isGrounded = false;
            if (isGrounded) velocity = Vector3.MoveTowards(velocity, Vector3.zero, 40f * dt);
            transform.position = next;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public class ButtonState
        {
            public bool down;
            internal bool wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState) { wasDown = down; down = newState; }
        }

        public Vector3 aimDirection = Vector3.forward;
        public ButtonState skill1 = new ButtonState(), skill2 = new ButtonState(), skill3 = new ButtonState(),
            skill4 = new ButtonState(), jump = new ButtonState(), sprint = new ButtonState();

        /// <summary>
        /// Fixed at 1.5 units above the body in this stub, unlike the game, which takes the aim
        /// origin from a transform set on the body.
        /// </summary>
        public Vector3 aimOrigin => transform.position + Vector3.up * 1.5f;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);

        private void LateUpdate()
        {
            foreach (var b in new[] { skill1, skill2, skill3, skill4, jump, sprint }) b.wasDown = b.down;
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = new NameTransformPair[0];

        public Transform FindChild(string childName)
        {
            foreach (var p in transformPairs) if (p.name == childName) return p.transform;
            return null;
        }
    }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor
    {
        internal float unground;
        /// <summary>Keeps the motor off the ground for the given time, so a launch is not cancelled.</summary>
        public void ForceUnground(float time = 0.1f) => unground = Mathf.Max(unground, time);
    }
}
