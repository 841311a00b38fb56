// Stand-in for the game's (Risk of Rain 2) entity-state system: EntityStates (EntityState,
// BaseState, BaseSkillState, InterruptPriority, SerializableEntityStateType, the character's main
// and idle states) and RoR2's EntityStateMachine, EntityStateConfiguration and EntityStateCatalog
// (states built from their type with the registered configuration's fields applied).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using HG.GeneralSerializer;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain }

    [Serializable]
    public struct SerializableEntityStateType
    {
        [SerializeField] private string _typeName;

        public SerializableEntityStateType(Type stateType) { _typeName = stateType?.AssemblyQualifiedName; }

        public Type stateType => string.IsNullOrEmpty(_typeName) ? null : Type.GetType(_typeName);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        public CharacterBody characterBody => gameObject ? gameObject.GetComponent<CharacterBody>() : null;
        public CharacterMotor characterMotor => gameObject ? gameObject.GetComponent<CharacterMotor>() : null;
        public CharacterDirection characterDirection => gameObject ? gameObject.GetComponent<CharacterDirection>() : null;
        public InputBankTest inputBank => gameObject ? gameObject.GetComponent<InputBankTest>() : null;
        public TeamComponent teamComponent => gameObject ? gameObject.GetComponent<TeamComponent>() : null;
        public SkillLocator skillLocator => gameObject ? gameObject.GetComponent<SkillLocator>() : null;
        /// <summary>
        /// Always true in this stub, so every state acts as the network authority, unlike the game,
        /// where this follows the object's network authority.
        /// </summary>
        public bool isAuthority => true;

        /// <summary>A new state takes the fields of its type's registered configuration.</summary>
        public EntityState() { EntityStateCatalog.InitializeStateFields(this); }

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        protected Transform GetModelTransform()
        {
            var ml = gameObject ? gameObject.GetComponent<ModelLocator>() : null;
            return ml ? ml.modelTransform : null;
        }

        protected Animator GetModelAnimator()
        {
            var t = GetModelTransform();
            return t ? t.GetComponent<Animator>() : null;
        }

        protected Transform FindModelChild(string childName)
        {
            var t = GetModelTransform();
            var locator = t ? t.GetComponent<ChildLocator>() : null;
            return locator ? locator.FindChild(childName) : null;
        }

        /// <summary>
        /// Does nothing in this stub, whereas the game plays the named animation on the model's
        /// Animator.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f) { }

        protected Ray GetAimRay() =>
            inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
    }

    public class BaseState : EntityState
    {
        protected float damageStat, attackSpeedStat = 1f, critStat;

        public override void OnEnter()
        {
            var body = characterBody;
            if (!body) return;
            damageStat = body.damage;
            attackSpeedStat = body.attackSpeed;
            critStat = body.crit;
        }

        protected bool RollCrit() => characterBody && Util.CheckRoll(critStat, characterBody.master);
        /// <summary>
        /// Does nothing in this stub, whereas the game applies camera recoil.
        /// </summary>
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;

        /// <summary>Whether the button of the skill slot that started this state is held.</summary>
        protected bool IsKeyDownAuthority()
        {
            var locator = skillLocator;
            var input = inputBank;
            if (!locator || !input || !activatorSkillSlot) return false;
            var button = locator.ButtonFor(activatorSkillSlot, input);
            return button != null && button.down;
        }
    }

    /// <summary>A weapon machine's main state: nothing happens until a skill sets another.</summary>
    public class Idle : EntityState { }

    /// <summary>The body's main state: runs the skills whose buttons are held, and the sprint rules.</summary>
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var input = inputBank;
            var locator = skillLocator;
            var body = characterBody;
            if (!input || !locator || !body) return;
            var hurt = gameObject.GetComponent<SetStateOnHurt>();
            if (hurt && (hurt.frozenTimer > 0f || hurt.stunTimer > 0f)) return;
            // A sprint starts on a press and lasts while held, unless a skill's activation ends it.
            body.isSprinting = input.sprint.down && (body.isSprinting || input.sprint.justPressed);
            foreach (var skill in locator.allSkills)
            {
                if (!skill || !skill.skillDef) continue;
                var button = locator.ButtonFor(skill, input);
                if (button == null) continue;
                bool wants = skill.skillDef.mustKeyPress ? button.justPressed : button.down;
                if (wants && skill.ExecuteIfReady() && skill.skillDef.cancelSprintingOnActivation) body.isSprinting = false;
                if (body.isSprinting && skill.skillDef.canceledFromSprinting) skill.CancelIfRunning();
            }
        }
    }
}

namespace RoR2
{
    public class EntityStateConfiguration : ScriptableObject
    {
        public EntityStates.SerializableEntityStateType targetType;
        public SerializedFieldCollection serializedFieldsCollection;
    }

    public static class EntityStateCatalog
    {
        private static readonly List<Type> stateTypes = new List<Type>();
        private static readonly Dictionary<Type, EntityStateConfiguration> configurations = new Dictionary<Type, EntityStateConfiguration>();

        /// <summary>Index of a registered state type, -1 when the catalog does not hold it.</summary>
        public static int GetStateIndex(Type stateType) => stateTypes.IndexOf(stateType);

        internal static void Init(IEnumerable<Type> types, IEnumerable<EntityStateConfiguration> escs)
        {
            stateTypes.Clear();
            stateTypes.AddRange(types.Distinct().OrderBy(t => t.FullName, StringComparer.Ordinal));
            configurations.Clear();
            foreach (var esc in escs)
            {
                var type = esc ? esc.targetType.stateType : null;
                if (type == null) continue;
                configurations[type] = esc;
                Apply(esc, null, type);
            }
        }

        public static EntityStates.EntityState InstantiateState(Type stateType) =>
            (EntityStates.EntityState)Activator.CreateInstance(stateType);

        internal static void InitializeStateFields(EntityStates.EntityState state)
        {
            if (configurations.TryGetValue(state.GetType(), out var esc)) Apply(esc, state, state.GetType());
        }

        /// <summary>Writes the configuration's fields: instance fields into a state, statics at load.</summary>
        private static void Apply(EntityStateConfiguration esc, object state, Type type)
        {
            var fields = esc.serializedFieldsCollection.serializedFields;
            if (fields == null) return;
            var flags = BindingFlags.Public | BindingFlags.NonPublic | (state == null ? BindingFlags.Static : BindingFlags.Instance);
            foreach (var sf in fields)
            {
                FieldInfo fi = null;
                for (var t = type; t != null && fi == null; t = t.BaseType)
                    fi = t.GetField(sf.fieldName, flags | BindingFlags.DeclaredOnly);
                if (fi == null) continue;
                object value;
                if (typeof(UnityEngine.Object).IsAssignableFrom(fi.FieldType)) value = sf.fieldValue.objectValue;
                else if (sf.fieldValue.stringValue == null) continue;
                else if (fi.FieldType == typeof(string)) value = sf.fieldValue.stringValue;
                else if (fi.FieldType.IsEnum) value = Enum.Parse(fi.FieldType, sf.fieldValue.stringValue);
                else value = Convert.ChangeType(sf.fieldValue.stringValue, fi.FieldType, CultureInfo.InvariantCulture);
                fi.SetValue(state, value);
            }
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public EntityStates.SerializableEntityStateType mainStateType;
        public EntityStates.EntityState state { get; private set; }
        private EntityStates.EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (var m in gameObject.GetComponents<EntityStateMachine>())
                if (m.customName == customName) return m;
            return null;
        }

        private void Start()
        {
            // Starts in mainStateType, or Idle when none is set. The game's machine instead starts
            // from its separate initial state type.
            if (state == null) SetState(EntityStateCatalog.InstantiateState(mainStateType.stateType ?? typeof(EntityStates.Idle)));
        }

        public void SetNextState(EntityStates.EntityState newState) => nextState = newState;

        public void SetNextStateToMain() =>
            nextState = EntityStateCatalog.InstantiateState(mainStateType.stateType ?? typeof(EntityStates.Idle));

        /// <summary>Whether a state of this priority may replace the running one now.</summary>
        public bool CanInterruptState(EntityStates.InterruptPriority priority) =>
            state == null || nextState == null && state.GetMinimumInterruptPriority() <= priority;

        /// <summary>Leaves the running state and enters the new one at once.</summary>
        public void SetState(EntityStates.EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update()
        {
            if (nextState != null) SetState(nextState);
            state?.Update();
        }

        private void OnDestroy()
        {
            state?.OnExit();
        }
    }
}
