/*
 * Declares the language token keys for the reworked skills and registers their text in English and
 * Spanish. Init builds each string once from the config values current at that moment, so later
 * config changes do not alter the text. P renders coefficients as whole percentages, and Add
 * registers one token under the default language and two Spanish locales.
 */
using R2API;

namespace ArtificerRework
{
    internal static class Tokens
    {
        /// <summary>
        /// These are the name and description keys that SkillSetup assigns to SkillDefs.
        /// </summary>
        public const string ChainName = "ARTIREWORK_CHAINBOLT_NAME";
        public const string ChainDesc = "ARTIREWORK_CHAINBOLT_DESC";
        public const string FrostBoltName = "ARTIREWORK_FROSTBOLT_NAME";
        public const string FrostBoltDesc = "ARTIREWORK_FROSTBOLT_DESC";
        public const string FrostbiteKeyword = "KEYWORD_ARTIREWORK_FROSTBITE";
        public const string FireballName = "ARTIREWORK_FIREBALL_NAME";
        public const string FireballDesc = "ARTIREWORK_FIREBALL_DESC";
        public const string TectonicName = "ARTIREWORK_TECTONIC_NAME";
        public const string TectonicDesc = "ARTIREWORK_TECTONIC_DESC";
        public const string PillarName = "ARTIREWORK_PILLAR_NAME";
        public const string PillarDesc = "ARTIREWORK_PILLAR_DESC";
        public const string FlameDesc = "ARTIREWORK_FLAMETHROWER_DESC";
        public const string IonName = "ARTIREWORK_IONGLIDE_NAME";
        public const string IonDesc = "ARTIREWORK_IONGLIDE_DESC";
        /// <summary>
        /// This matches the literal "KEYWORD_ARTIREWORK_EMBER" in SkillSetup's Flamethrower keyword
        /// list.
        /// </summary>
        public const string EmberKeyword = "KEYWORD_ARTIREWORK_EMBER";

        /// <summary>
        /// Multiplies by 100 and formats with no decimals: 2.5 becomes "250%", and 0.333 becomes
        /// "33%".
        /// </summary>
        private static string P(float coef) => $"{coef * 100f:0}%";

        public static void Init()
        {
            Add(ChainName, "Chain Bolt", "Rayo Encadenado");

            // Arc damage is the base coefficient times the arc multiplier: 1.2 × 0.5 = 0.6, shown
            // as "60%". The range is shown without decimals. The four-charge limit is fixed text,
            // not read from config.
            Add(ChainDesc,
                $"Fire a plasma bolt that bursts for <style=cIsDamage>{P(Cfg.ChainDamage.Value)} damage</style>. " +
                $"Lightning then <style=cIsDamage>arcs to up to {Cfg.ChainArcs.Value} other enemies</style> within {Cfg.ChainRange.Value:0}m " +
                $"for {P(Cfg.ChainDamage.Value * Cfg.ChainArcDamageMult.Value)} damage each. " +
                $"<style=cIsUtility>Every {Cfg.ChainLevelsPerBounce.Value} levels: +1 bounce per arc and +{Cfg.ChainRangePerLevels.Value:0}m arc range.</style> " +
                "No enemy is struck twice. Hold up to 4 charges.",
                $"Dispara un rayo de plasma que estalla por <style=cIsDamage>{P(Cfg.ChainDamage.Value)} de daño</style>. " +
                $"Después, relámpagos <style=cIsDamage>saltan hasta a {Cfg.ChainArcs.Value} enemigos distintos</style> en {Cfg.ChainRange.Value:0}m " +
                $"por {P(Cfg.ChainDamage.Value * Cfg.ChainArcDamageMult.Value)} de daño cada uno. " +
                $"<style=cIsUtility>Cada {Cfg.ChainLevelsPerBounce.Value} niveles: +1 rebote por rayo y +{Cfg.ChainRangePerLevels.Value:0}m de alcance de salto.</style> " +
                "Ningún enemigo recibe dos rayos. Hasta 4 cargas.");

            Add(FrostBoltName, "Frost Bolt", "Rayo de Escarcha");
            // Shows the bolt damage and the configured charge count.
            Add(FrostBoltDesc,
                $"Fire an ice bolt for <style=cIsDamage>{P(Cfg.FrostBoltDamage.Value)} damage</style> that applies <style=cIsUtility>Frostbite</style>. " +
                $"Hold up to {Cfg.FrostBoltCharges.Value} charges.",
                $"Dispara un rayo de hielo que causa <style=cIsDamage>{P(Cfg.FrostBoltDamage.Value)} de daño</style> y aplica <style=cIsUtility>Frostbite</style>. " +
                $"Hasta {Cfg.FrostBoltCharges.Value} cargas.");
            // The "0.#" format shows at most one decimal and drops a trailing zero: 2.0 becomes
            // "2", 1.5 stays "1.5".
            Add(FrostbiteKeyword,
                $"<style=cKeywordName>Frostbite</style><style=cSub>Each hit adds a stack that lasts {Cfg.FrostbiteDuration.Value:0.#}s and slows. " +
                $"At {Cfg.FrostbiteStacksToShatter.Value} stacks the enemy shatters: <style=cIsUtility>frozen</style> for {Cfg.FrostbiteShatterFreeze.Value:0.#}s " +
                $"and a burst of <style=cIsDamage>{P(Cfg.FrostbiteShatterDamage.Value)} damage</style> in {Cfg.FrostbiteShatterRadius.Value:0.#}m.</style>",
                $"<style=cKeywordName>Frostbite</style><style=cSub>Cada golpe suma un stack que dura {Cfg.FrostbiteDuration.Value:0.#}s y ralentiza. " +
                $"Con {Cfg.FrostbiteStacksToShatter.Value} stacks el enemigo se quiebra: queda <style=cIsUtility>congelado</style> {Cfg.FrostbiteShatterFreeze.Value:0.#}s " +
                $"y un estallido hace <style=cIsDamage>{P(Cfg.FrostbiteShatterDamage.Value)} de daño</style> en {Cfg.FrostbiteShatterRadius.Value:0.#}m.</style>");

            Add(FireballName, "Fireball", "Bola de Fuego");
            // Shows the damage as a min-max range from the two config coefficients: 1.0 and 4.0
            // give "100%-400%".
            Add(FireballDesc,
                $"<style=cIsDamage>Ignite</style>. Charge up a fireball that flies straight and explodes " +
                $"for <style=cIsDamage>{P(Cfg.FireballMinDamage.Value)}-{P(Cfg.FireballMaxDamage.Value)} damage</style>, " +
                $"leaving the area <style=cIsDamage>burning</style> for {Cfg.FirePatchDuration.Value:0}s.",
                $"<style=cIsDamage>Ignite</style>. Carga una bola de fuego que vuela recto y explota por " +
                $"<style=cIsDamage>{P(Cfg.FireballMinDamage.Value)}-{P(Cfg.FireballMaxDamage.Value)} de daño</style>, " +
                $"dejando la zona <style=cIsDamage>ardiendo</style> durante {Cfg.FirePatchDuration.Value:0}s.");

            Add(TectonicName, "Tectonic Blast", "Explosión Tectónica");
            // The shard count appears twice, as the spread size and as a multiplier. For example,
            // 5 shards at 0.8 read "5x80%".
            Add(TectonicDesc,
                $"Fire a spread of {Cfg.TectonicShardCount.Value} shards that deal <style=cIsDamage>" +
                $"{Cfg.TectonicShardCount.Value}x{P(Cfg.TectonicShardDamage.Value)} damage</style> and <style=cIsUtility>Oil</style> " +
                "enemies, pushing you back. <style=cIsUtility>Hold to charge</style>: " +
                $"up to {Cfg.TectonicMaxRangeMult.Value:0.#}x range, and a much stronger push if you are airborne.",
                $"Dispara un abanico de {Cfg.TectonicShardCount.Value} fragmentos que hacen <style=cIsDamage>" +
                $"{Cfg.TectonicShardCount.Value}x{P(Cfg.TectonicShardDamage.Value)} de daño</style> y aplican " +
                $"<style=cIsUtility>Oil</style>, empujándote hacia atrás. <style=cIsUtility>Mantén para cargar</style>: " +
                $"hasta {Cfg.TectonicMaxRangeMult.Value:0.#}x de alcance y un empuje mucho mayor si estás en el aire.");

            Add(PillarName, "Glacial Storm", "Tormenta Glacial");
            // Radius, burst damage and timing values are each read from their own config entry,
            // and the radius and damage are shown as min-max ranges.
            Add(PillarDesc,
                "<style=cIsUtility>Freezing</style>. <style=cIsUtility>Charge</style> to summon a <style=cIsUtility>snowstorm</style> of " +
                $"{Cfg.SnowRadius.Value:0}-{Cfg.SnowRadiusMax.Value:0}m where you aim: a massive ice pillar erupts at its center for <style=cIsDamage>" +
                $"{P(Cfg.PillarBurstDamage.Value)}-{P(Cfg.PillarBurstDamageMax.Value)} damage</style>, ringed by ice pillars. " +
                $"For {Cfg.SnowDuration.Value:0}s the storm deals {P(Cfg.SnowTickDamage.Value)} damage per tick, " +
                $"<style=cIsUtility>slows</style> enemies after {Cfg.SnowSlowAfter.Value:0.#}s inside and " +
                $"<style=cIsUtility>freezes</style> them after {Cfg.SnowFreezeAfter.Value:0.#}s.",
                $"<style=cIsUtility>Congelante</style>. <style=cIsUtility>Carga</style> para invocar una <style=cIsUtility>tormenta de nieve</style> de " +
                $"{Cfg.SnowRadius.Value:0}-{Cfg.SnowRadiusMax.Value:0}m donde apuntas: en el centro emerge un pilar de hielo gigante que causa <style=cIsDamage>" +
                $"{P(Cfg.PillarBurstDamage.Value)}-{P(Cfg.PillarBurstDamageMax.Value)} de daño</style>, rodeado de pilares de hielo. " +
                $"Durante {Cfg.SnowDuration.Value:0}s la tormenta hace {P(Cfg.SnowTickDamage.Value)} de daño por tick, " +
                $"<style=cIsUtility>ralentiza</style> a los enemigos tras {Cfg.SnowSlowAfter.Value:0.#}s dentro y los " +
                $"<style=cIsUtility>congela</style> tras {Cfg.SnowFreezeAfter.Value:0.#}s.");

            // The prefix appears only with Agile, matching the Agile keyword and sprint flags set
            // in SkillSetup. Otherwise the text starts directly with Ignite.
            var agileText = Cfg.FlameAgile.Value ? "<style=cIsUtility>Agile</style>. " : "";
            var agileTextEs = Cfg.FlameAgile.Value ? "<style=cIsUtility>Ágil</style>. " : "";
            // A thrust of zero or less leaves out the airborne sentence in both languages.
            var airText = Cfg.FlameAirThrust.Value > 0f
                ? " While airborne, the flames <style=cIsUtility>push you back</style>; the push grows with attack speed."
                : "";
            var airTextEs = Cfg.FlameAirThrust.Value > 0f
                ? " En el aire, las llamas <style=cIsUtility>te empujan hacia atrás</style>; el empuje crece con attack speed."
                : "";
            Add(FlameDesc,
                agileText + $"<style=cIsDamage>Ignite</style>. Burn all enemies in front of you for <style=cIsDamage>{P(Cfg.FlameTotalDamage.Value)} damage</style> at long range, applying <style=cIsDamage>Ember</style>." + airText,
                agileTextEs + $"<style=cIsDamage>Ignite</style>. Quema a todos los enemigos frente a ti por <style=cIsDamage>{P(Cfg.FlameTotalDamage.Value)} de daño</style> a largo alcance, aplicando <style=cIsDamage>Ember</style>." + airTextEs);

            // The per-second figure is tick damage divided by tick interval: 0.5 every 0.5 s gives
            // 1.0, shown as "100%".
            Add(EmberKeyword,
                $"<style=cKeywordName>Ember</style><style=cSub>Permanent, non-stacking burn that deals {P(Cfg.EmberTickDamage.Value / Cfg.EmberTickInterval.Value)} base damage per second. " +
                $"When the victim dies it explodes for <style=cIsDamage>{P(Cfg.EmberExplosionDamage.Value)} damage</style> in {Cfg.EmberExplosionRadius.Value:0}m, igniting nearby enemies.</style>",
                $"<style=cKeywordName>Ember</style><style=cSub>Quemadura permanente que no stackea y hace {P(Cfg.EmberTickDamage.Value / Cfg.EmberTickInterval.Value)} de daño base por segundo. " +
                $"Cuando la víctima muere, explota por <style=cIsDamage>{P(Cfg.EmberExplosionDamage.Value)} de daño</style> en {Cfg.EmberExplosionRadius.Value:0}m, prendiendo fuego a los enemigos cercanos.</style>");

            Add(IonName, "Ion Glide", "Planeo Iónico");
            // Built with plain concatenation, and the same blast coefficient is shown for both the
            // launch and the landing.
            Add(IonDesc,
                "<style=cIsDamage>Stunning</style>. Blast off <style=cIsUtility>toward where you aim</style> for <style=cIsDamage>" + P(Cfg.IonBlastDamage.Value) + " damage</style>, then <style=cIsUtility>glide</style>, steering with your aim. " +
                "Lose your momentum and you fall, exploding on landing for another <style=cIsDamage>" + P(Cfg.IonBlastDamage.Value) + " damage</style>.",
                "<style=cIsDamage>Aturde</style>. Sal disparada <style=cIsUtility>hacia donde apuntas</style> causando <style=cIsDamage>" + P(Cfg.IonBlastDamage.Value) + " de daño</style> y luego <style=cIsUtility>planea</style> controlando la dirección con la mira. " +
                "Si pierdes el impulso caes y explotas al aterrizar por otro <style=cIsDamage>" + P(Cfg.IonBlastDamage.Value) + " de daño</style>.");
        }

        /// <summary>
        /// Registers the English text under no language name, then the same Spanish text under the
        /// es-419 and es-ES codes.
        /// </summary>
        private static void Add(string token, string en, string es)
        {
            LanguageAPI.Add(token, en);
            LanguageAPI.Add(token, es, "es-419");
            LanguageAPI.Add(token, es, "es-ES");
        }
    }
}
