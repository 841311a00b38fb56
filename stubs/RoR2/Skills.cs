// Stand-in for the game's (Risk of Rain 2) skills: RoR2.Skills (SkillDef, SkillFamily) and RoR2's
// GenericSkill (stock, recharge, ExecuteIfReady on a press) and SkillLocator (the four slots and
// their buttons).
using System;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool beginSkillCooldownOnSkillEnd;
        public bool mustKeyPress;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public SkillDef defaultSkillDef => variants.Length > defaultVariantIndex ? variants[defaultVariantIndex].skillDef : null;
    }
}

namespace RoR2
{
    public class GenericSkill : MonoBehaviour
    {
        public SkillFamily skillFamily;
        [NonSerialized] public SkillDef skillDef;
        [NonSerialized] public int stock;
        private float rechargeStopwatch;
        private EntityState startedState;
        private EntityStateMachine machine;

        /// <summary>
        /// This counts only baseMaxStock. The game's GenericSkill also adds bonus stock granted by
        /// the body, which this stub leaves out.
        /// </summary>
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;

        private void Start()
        {
            if (!skillDef && skillFamily) SetBaseSkill(skillFamily.defaultSkillDef);
        }

        /// <summary>Puts a skill in this slot with full stock.</summary>
        public void SetBaseSkill(SkillDef def)
        {
            skillDef = def;
            stock = maxStock;
            rechargeStopwatch = 0f;
            machine = def ? EntityStateMachine.FindByCustomName(gameObject, def.activationStateMachineName) : null;
        }

        private bool Running => machine && startedState != null && machine.state == startedState;

        /// <summary>Starts the skill's state when the stock allows it and the machine can be interrupted.</summary>
        public bool ExecuteIfReady()
        {
            if (!skillDef || !machine || stock < skillDef.requiredStock) return false;
            if (!machine.CanInterruptState(skillDef.interruptPriority)) return false;
            var state = EntityStateCatalog.InstantiateState(skillDef.activationState.stateType);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            machine.SetNextState(state);
            startedState = state;
            stock -= skillDef.stockToConsume;
            return true;
        }

        internal void CancelIfRunning()
        {
            if (Running) machine.SetNextStateToMain();
        }

        /// <summary>Recharges one stock group per interval; with beginSkillCooldownOnSkillEnd not while its state runs.</summary>
        private void FixedUpdate()
        {
            if (!skillDef || stock >= maxStock) return;
            if (skillDef.beginSkillCooldownOnSkillEnd && machine && machine.state != null
                && startedState != null && machine.state.GetType() == startedState.GetType() && machine.state == startedState) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            // The interval is always the unmodified baseRechargeInterval. The game scales it by
            // the body's cooldown reductions, none of which apply in this stub.
            if (rechargeStopwatch < skillDef.baseRechargeInterval) return;
            rechargeStopwatch = 0f;
            stock = Mathf.Min(maxStock, stock + skillDef.rechargeStock);
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;

        internal GenericSkill[] allSkills => new[] { primary, secondary, utility, special };

        internal InputBankTest.ButtonState ButtonFor(GenericSkill skill, InputBankTest input) =>
            skill == primary ? input.skill1 : skill == secondary ? input.skill2
            : skill == utility ? input.skill3 : skill == special ? input.skill4 : null;
    }
}
