/*
 * Rewires Artificer SkillDefs from config. For each enabled skill whose content exists, it picks
 * an entity-state type: the "Vanilla" variant when the required game states were located,
 * otherwise the mod's own state. It then passes an edit callback to Rework. Rework either edits
 * the game's shared SkillDef (Replace) or clones it, registers the clone and appends it as a new
 * family variant. Fireball and the Tectonic fallback always add a variant, and Flamethrower is
 * edited directly. Block order matters: the Tectonic fallback clones Snapfreeze before Glacial
 * Pillar may edit it.
 */
using System;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using ArtificerRework.Skills.ChainBolt;
using ArtificerRework.Skills.Fireball;
using ArtificerRework.Skills.Tectonic;
using ArtificerRework.Skills.FrostPillar;
using ArtificerRework.Skills.IonGlide;

namespace ArtificerRework
{
    internal static class SkillSetup
    {
        /// <summary>
        /// Set once the in-place Tectonic edit has run, so repeat calls to ApplyTectonicInPlace do
        /// nothing. Nothing here resets it.
        /// </summary>
        public static bool tectonicApplied;

        public static void Init()
        {
            // The configured mode is only passed for Chain Bolt, Glacial Pillar and Ion Glide.
            var mode = Cfg.Mode.Value;

            // PRIMARIO — Chain Bolt.
            if (Cfg.ChainEnabled.Value && ChainBoltContent.projectilePrefab)
            {
                // vanillaEsc picks the state that uses the located game state. Otherwise the mod's
                // own FireChainBolt is used.
                var state = ChainBoltContent.vanillaEsc
                    ? typeof(FireChainBoltVanilla) : typeof(FireChainBolt);
                Log.Info("Chain Bolt usa estado: " + state.Name);
                Rework(Assets.PrimaryFamily, Assets.SdPlasmaBolt, mode, "ArtiRework_ChainBolt", def =>
                {
                    def.activationState = new SerializableEntityStateType(state);
                    def.activationStateMachineName = "Weapon";
                    def.skillNameToken = Tokens.ChainName;
                    def.skillDescriptionToken = Tokens.ChainDesc;
                    // Clears the keywords inherited from the Plasma Bolt def.
                    def.keywordTokens = Array.Empty<string>();
                });
            }

            // SECUNDARIO — Fireball: ataque cargable con daño escalado.
            if (Cfg.FireballEnabled.Value && FireballContent.projectilePrefab)
            {
                // The vanilla-based charge state needs both the charge and throw states. If either
                // is missing, the mod's own ChargeFireball is used.
                var state = FireballContent.chargeEsc && FireballContent.throwEsc
                    ? typeof(ChargeFireballVanilla) : typeof(ChargeFireball);
                Log.Info("Fireball usa estado: " + state.Name);
                // Always a new variant, so the Nano Bomb def itself is never edited here.
                Rework(Assets.SecondaryFamily, Assets.SdNanoBomb, ReworkMode.AddVariant,
                    "ArtiRework_Fireball", def =>
                    {
                        def.activationState = new SerializableEntityStateType(state);
                        def.activationStateMachineName = "Weapon";
                        def.skillNameToken = Tokens.FireballName;
                        def.skillDescriptionToken = Tokens.FireballDesc;
                        def.keywordTokens = new[] { "KEYWORD_IGNITE" };
                        // La recarga sale de la config.
                        def.baseRechargeInterval = Cfg.FireballCooldown.Value;
                        def.baseMaxStock = 1;
                        def.rechargeStock = 1;
                        def.requiredStock = 1;
                        def.stockToConsume = 1;
                        def.mustKeyPress = true;
                        def.beginSkillCooldownOnSkillEnd = true;
                        // Usar el icono de Fire Bolt.
                        if (Assets.SdFireBolt && Assets.SdFireBolt.icon)
                            def.icon = Assets.SdFireBolt.icon;
                    });
            }

            // UTILIDAD — Tectonic Blast: in-place si la vanilla ya esta localizada; si no,
            // variante propia.
            if (Cfg.TectonicEnabled.Value && TectonicContent.shardPrefab)
            {
                // Picked here only for logging and for the fallback clone. ApplyTectonicInPlace
                // recomputes it itself.
                var state = TectonicState();
                Log.Info("Tectonic Blast usa estado: " + state.Name);
                var vanillaTectonic = TectonicContent.vanillaSkill;
                if (vanillaTectonic)
                {
                    // Edits the game's own Tectonic def. Its name token is kept and only the
                    // description is replaced.
                    ApplyTectonicInPlace(vanillaTectonic);
                }
                else
                {
                    Log.Warn("Tectonic Blast vanilla todavía no localizada; creo una variante propia y reintento al terminar la carga.");
                    // The fallback clones Snapfreeze into the utility family with a config
                    // cooldown. Since this runs before the Glacial Pillar block, the clone copies
                    // Snapfreeze's unedited values.
                    Rework(Assets.UtilityFamily, Assets.SdSnapfreeze, ReworkMode.AddVariant,
                        "ArtiRework_TectonicBlast", def =>
                        {
                            def.activationState = new SerializableEntityStateType(state);
                            def.activationStateMachineName = "Weapon";
                            def.skillNameToken = Tokens.TectonicName;
                            def.skillDescriptionToken = Tokens.TectonicDesc;
                            def.keywordTokens = Array.Empty<string>();
                            def.baseRechargeInterval = Cfg.TectonicFallbackCooldown.Value;
                            def.baseMaxStock = 1;
                            def.rechargeStock = 1;
                            def.requiredStock = 1;
                            def.stockToConsume = 1;
                            def.mustKeyPress = true;
                            def.beginSkillCooldownOnSkillEnd = true;
                            // Sprinting neither stops nor cancels this skill.
                            def.cancelSprintingOnActivation = false;
                            def.canceledFromSprinting = false;
                        });
                }
            }

            // UTILIDAD — Glacial Pillar (Snapfreeze): carga = tormenta de nieve que congela
            // donde apuntas.
            if (Cfg.PillarEnabled.Value && FrostPillarContent.pillarPrefab)
            {
                // Same both-states rule as Fireball, falling back to FireFrostPillar.
                var state = FrostPillarContent.chargeEsc && FrostPillarContent.throwEsc
                    ? typeof(ChargeFrostPillarVanilla) : typeof(FireFrostPillar);
                Log.Info("Pilar Glacial usa estado: " + state.Name);
                Rework(Assets.UtilityFamily, Assets.SdSnapfreeze, mode, "ArtiRework_GlacialPillar", def =>
                {
                    def.activationState = new SerializableEntityStateType(state);
                    def.activationStateMachineName = "Weapon";
                    def.skillNameToken = Tokens.PillarName;
                    def.skillDescriptionToken = Tokens.PillarDesc;
                    def.keywordTokens = new[] { "KEYWORD_FREEZING" };
                    // With Replace this edits the shared Snapfreeze def, which the Tectonic
                    // fallback was cloned from earlier.
                    def.mustKeyPress = true;
                });
            }

            // ESPECIAL — Flamethrower: texto actualizado y, con Agile, no cancela el sprint.
            if (Cfg.FlameEnabled.Value && Assets.SdFlamethrower)
            {
                // Applies regardless of the configured mode. The name token is left as it is.
                Assets.SdFlamethrower.skillDescriptionToken = Tokens.FlameDesc;
                Assets.SdFlamethrower.keywordTokens = Cfg.FlameAgile.Value
                    ? new[] { "KEYWORD_AGILE", "KEYWORD_IGNITE", "KEYWORD_ARTIREWORK_EMBER" }
                    : new[] { "KEYWORD_IGNITE", "KEYWORD_ARTIREWORK_EMBER" };
                // Without Agile, the game's sprint-cancel settings are left unchanged.
                if (Cfg.FlameAgile.Value)
                {
                    Assets.SdFlamethrower.canceledFromSprinting = false;
                    Assets.SdFlamethrower.cancelSprintingOnActivation = false;
                }
            }

            // ESPECIAL — Ion Glide (Ion Surge).
            if (Cfg.IonEnabled.Value)
            {
                // Unlike the other blocks, this one does not check for a built prefab.
                var state = IonGlideContent.vanillaEsc
                    ? typeof(IonGlideVanilla) : typeof(IonGlideState);
                Log.Info("Ion Glide usa estado: " + state.Name);
                Rework(Assets.SpecialFamily, Assets.SdIonSurge, mode, "ArtiRework_IonGlide", def =>
                {
                    def.activationState = new SerializableEntityStateType(state);
                    // Runs on the "Body" state machine rather than "Weapon", at Skill interrupt
                    // priority.
                    def.activationStateMachineName = "Body";
                    def.skillNameToken = Tokens.IonName;
                    def.skillDescriptionToken = Tokens.IonDesc;
                    // The Stunning keyword is listed only when the config makes the blast stun.
                    def.keywordTokens = Cfg.IonBlastStuns.Value
                        ? new[] { "KEYWORD_STUNNING" } : Array.Empty<string>();
                    def.interruptPriority = InterruptPriority.Skill;
                    def.mustKeyPress = true;
                    def.canceledFromSprinting = false;
                    def.cancelSprintingOnActivation = false;
                    def.forceSprintDuringState = false;
                    def.beginSkillCooldownOnSkillEnd = true;
                });
            }
        }

        /// <summary>Estado según qué quedó listo: el vanilla exige que ambos estados vanilla
        /// sean localizables; si no, per-pulse.</summary>
        private static Type TectonicState()
        {
            // If either game state is missing, the mod's own ChargeTectonicBlast is used. The
            // vanilla-based state needs both.
            if (!TectonicContent.chargeEsc || !TectonicContent.fireEsc)
                return typeof(ChargeTectonicBlast);
            return typeof(ChargeTectonicVanilla);
        }

        /// <summary>
        /// Aplica el rework de Tectonic Blast in-place sobre la skill vanilla: se sustituyen
        /// estado, pulsación y el texto.
        /// </summary>
        public static void ApplyTectonicInPlace(SkillDef vanilla)
        {
            // Returns without changes for a null or destroyed def, or after the first application.
            // The flag is set before any edit.
            if (!vanilla || tectonicApplied)
                return;
            tectonicApplied = true;
            var state = TectonicState();
            vanilla.activationState = new SerializableEntityStateType(state);
            vanilla.activationStateMachineName = "Weapon";
            vanilla.skillDescriptionToken = Tokens.TectonicDesc;

            // The game's recharge interval is kept and only reported in the log.
            vanilla.mustKeyPress = true;
            vanilla.beginSkillCooldownOnSkillEnd = true;
            Log.Info($"Tectonic Blast: rework aplicado a '{vanilla.skillName}' (estado {state.Name}, cooldown {vanilla.baseRechargeInterval}s).");
        }

        private static void Rework(SkillFamily family, SkillDef vanilla, ReworkMode mode,
            string newName, Action<SkillDef> edit)
        {
            // Without a family or def, the skill is skipped and the edit callback never runs.
            if (!family || !vanilla)
            {
                Log.Warn(newName + ": falta la familia o el SkillDef vanilla; se omite.");
                return;
            }

            // In Replace mode the callback runs directly on the game def, so everything using that
            // def sees the change, and no clone or variant is made.
            if (mode == ReworkMode.Replace)
            {
                edit(vanilla);                       // muta el SkillDef compartido
                Log.Info(newName + ": reemplazada en su lugar (vanilla: " + vanilla.skillName + ").");
                return;
            }

            // Instantiate copies the def's serialized fields. The clone gets newName as both asset
            // and skill name, and it is edited before being registered with ContentAddition.
            var def = UnityEngine.Object.Instantiate(vanilla);
            def.name = newName;
            def.skillName = newName;
            edit(def);
            ContentAddition.AddSkillDef(def);

            // The variants field is passed by ref because ArrayAppend replaces the array with a
            // longer copy. The new variant has no unlockable and uses the name token set by the
            // edit.
            ref var variants = ref family.variants;
            HG.ArrayUtils.ArrayAppend(ref variants, new SkillFamily.Variant
            {
                skillDef = def,
                unlockableDef = null,
                viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false, null)
            });
            Log.Info(newName + ": agregada como variante nueva.");
        }
    }
}
