/*
 * Declares every tunable setting of the rework as a public static BepInEx config entry and binds
 * them all in one pass. Init takes a ConfigFile and calls Bind once per field. Each call gives a
 * numbered section for one skill, a key, a default value and a player-facing description. Bind
 * reads a value already saved in the file under the same section and key, and otherwise writes the
 * default, so after Init the fields carry the player's choices. Every field is null until Init has
 * run, so Init must be called before anything reads a .Value.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using EntityStates;
using HG;
using HG.BlendableTypes;
using R2API;
using R2API.ContentManagement;
using RoR2;
using RoR2.Skills;
using RoR2.Networking;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace ArtificerRework
{
    /// <summary>
    /// Static and internal, so one shared set of entries serves the whole assembly. The fields are
    /// plain assignable statics, and Init is the only code shown that ties each one to its saved
    /// entry in the file.
    /// </summary>
    internal static class Cfg
    {
        /// <summary>
        /// ReworkMode is an enum, and BepInEx writes enum entries to the file by member name.
        /// Replace and AddVariant are the two members the default and the description use.
        /// </summary>
        public static ConfigEntry<ReworkMode> Mode;
        /// <summary>
        /// Global switch that the description defines as a choice between inheriting the game's own
        /// skill states and using the mod's own states. It defaults to true.
        /// </summary>
        public static ConfigEntry<bool> UseVanillaStates;
        /// <summary>
        /// Seconds of fade for zones, pillars and embers. The description reads 0 as vanishing at
        /// once, and no lower bound is enforced on the value.
        /// </summary>
        public static ConfigEntry<float> FadeOutTime;

        /// <summary>
        /// Chain Bolt group. Each skill group has its own Enabled entry, and they stay distinct
        /// only because each is bound under a different section.
        /// </summary>
        public static ConfigEntry<bool> ChainEnabled;
        public static ConfigEntry<float> ChainDamage;
        public static ConfigEntry<float> ChainRange;
        public static ConfigEntry<float> ChainRangePerLevels;
        public static ConfigEntry<int> ChainArcs;
        /// <summary>
        /// Integer level step. The description reads levels 1 to 9 as no bounces and 10 to 19 as
        /// one bounce, so a level-25 character would read as 2 bounces. ChainMaxBounces caps this
        /// at 6 by default.
        /// </summary>
        public static ConfigEntry<int> ChainLevelsPerBounce;
        public static ConfigEntry<int> ChainMaxBounces;
        public static ConfigEntry<float> ChainArcDamageMult;
        /// <summary>
        /// Multiplier applied to each bounce relative to the previous arc. By the description, a
        /// value of 0.8 would give arcs of 1.0, 0.8 and 0.64 along a chain. The default of 1 keeps
        /// every bounce equal.
        /// </summary>
        public static ConfigEntry<float> ChainBounceDamageMult;
        public static ConfigEntry<bool> ChainOnWorldHit;
        /// <summary>
        /// The description documents 0 as no splash. Bind sets no range, so a negative radius saved
        /// in the file is passed on unchanged.
        /// </summary>
        public static ConfigEntry<float> ChainSplashRadius;
        public static ConfigEntry<float> ChainCastDuration;

        /// <summary>
        /// Fireball group. Its description says it adds a new secondary skill rather than replacing
        /// one.
        /// </summary>
        public static ConfigEntry<bool> FireballEnabled;
        public static ConfigEntry<float> FireballCooldown;
        public static ConfigEntry<float> FireballChargeTime;
        public static ConfigEntry<float> FireballMaxHoldTime;
        /// <summary>
        /// Damage coefficients in which 1.0 means 100% base damage. The defaults span 3.5 uncharged
        /// to 16 at full charge.
        /// </summary>
        public static ConfigEntry<float> FireballMinDamage;
        public static ConfigEntry<float> FireballMaxDamage;
        public static ConfigEntry<float> FireballBlastRadius;
        public static ConfigEntry<float> FireballSpeed;
        public static ConfigEntry<float> FireballLifetime;
        public static ConfigEntry<float> FireballVisualScale;
        /// <summary>
        /// Free-text setting. The description lists ElderLemurian, Lemurian and FlameBolt, but Bind
        /// sets no list of allowed values, so any string, including a typo, is saved and handed on.
        /// </summary>
        public static ConfigEntry<string> FireballBaseProjectile;
        public static ConfigEntry<float> FireballGravity;
        /// <summary>
        /// Both values multiply FireballVisualScale. With defaults the ball's size runs from 1.4 ×
        /// 0.6 = 0.84 to 1.4 × 1.3 = 1.82 of the base projectile.
        /// </summary>
        public static ConfigEntry<float> FireballMinChargeScale;
        public static ConfigEntry<float> FireballMaxChargeScale;
        public static ConfigEntry<float> FireballRecoil;
        public static ConfigEntry<bool> FireballScreenShake;
        public static ConfigEntry<float> FirePatchVisualScale;
        public static ConfigEntry<bool> FirePatchEnabled;
        public static ConfigEntry<float> FirePatchRadius;
        public static ConfigEntry<float> FirePatchDuration;
        public static ConfigEntry<float> FirePatchTickInterval;
        /// <summary>
        /// With defaults the patch deals 0.5 every 0.5 s, which is 100% base damage per second at
        /// full charge. The description says minimum charge deals half of that.
        /// </summary>
        public static ConfigEntry<float> FirePatchTickDamage;
        public static ConfigEntry<float> FirePatchProcCoefficient;

        /// <summary>
        /// Tectonic Blast group. The Oil entries sit in this section because the description ties
        /// the debuff to the shards.
        /// </summary>
        public static ConfigEntry<bool> TectonicEnabled;
        public static ConfigEntry<float> TectonicChargeTime;
        public static ConfigEntry<bool> TectonicAutoFire;
        public static ConfigEntry<int> TectonicShardCount;
        public static ConfigEntry<float> TectonicShardDamage;
        public static ConfigEntry<float> TectonicSpreadAngle;
        public static ConfigEntry<float> TectonicVerticalSpread;   // extra ángulo vertical aleatorio por fragmento
        public static ConfigEntry<bool> TectonicUseVanillaShard;
        public static ConfigEntry<float> TectonicShardSpeed;
        public static ConfigEntry<float> TectonicBaseRange;
        /// <summary>
        /// Range grows from BaseRange uncharged to BaseRange × MaxRangeMult at full charge, so the
        /// defaults give 30 m to 60 m.
        /// </summary>
        public static ConfigEntry<float> TectonicMaxRangeMult;
        public static ConfigEntry<float> TectonicShardBlastRadius;
        public static ConfigEntry<float> TectonicShardForce;
        public static ConfigEntry<float> TectonicBaseSelfForce;
        /// <summary>
        /// Added on top of BaseSelfForce, and by its description only while airborne. A full
        /// airborne charge therefore reads as 18 + 26 = 44 m/s with defaults.
        /// </summary>
        public static ConfigEntry<float> TectonicChargedSelfForce;
        public static ConfigEntry<float> TectonicGroundedMinUpward;
        public static ConfigEntry<float> OilDuration;
        /// <summary>
        /// Internal buff name stored as free text. Bind checks only the type, so a mistyped name is
        /// saved without error.
        /// </summary>
        public static ConfigEntry<string> OilBuffName;
        public static ConfigEntry<float> TectonicFallbackCooldown;   // solo se usa si hay que crear la skill a mano

        /// <summary>
        /// Frost Pillar group. Each Min/Max pair here spans uncharged to full charge over
        /// PillarChargeTime.
        /// </summary>
        public static ConfigEntry<bool> PillarEnabled;
        public static ConfigEntry<float> PillarRange;
        public static ConfigEntry<float> PillarCastDelay;
        public static ConfigEntry<float> PillarCastDuration;
        public static ConfigEntry<float> PillarChargeTime;
        public static ConfigEntry<float> PillarMaxHoldTime;
        /// <summary>
        /// Scales are multiples of a normal pillar, so with defaults the central pillar grows from
        /// 3.5× to 6×.
        /// </summary>
        public static ConfigEntry<float> PillarScaleMin;
        public static ConfigEntry<float> PillarScaleMax;
        public static ConfigEntry<float> PillarDuration;
        public static ConfigEntry<float> PillarBurstDamage;
        public static ConfigEntry<float> PillarBurstDamageMax;
        public static ConfigEntry<float> PillarBurstRadius;
        public static ConfigEntry<float> PillarBurstEffectScale;
        /// <summary>
        /// Integer count of ring pillars. Zero disables the ring, and a negative value in the file
        /// is not rejected here.
        /// </summary>
        public static ConfigEntry<int> SnowRingPillars;
        public static ConfigEntry<float> SnowRingPillarScale;
        public static ConfigEntry<float> SnowVisualScale;
        public static ConfigEntry<bool> PillarEffectZUp;
        public static ConfigEntry<float> SnowRadius;
        public static ConfigEntry<float> SnowRadiusMax;
        public static ConfigEntry<float> SnowDuration;
        public static ConfigEntry<float> SnowTickInterval;
        public static ConfigEntry<float> SnowTickDamage;
        /// <summary>
        /// Both thresholds count time spent inside the zone. With defaults an enemy is slowed after
        /// 1 s and frozen after 2.5 s.
        /// </summary>
        public static ConfigEntry<float> SnowSlowAfter;
        public static ConfigEntry<float> SnowFreezeAfter;
        public static ConfigEntry<float> SnowFreezeDuration;
        /// <summary>
        /// With a 2 s freeze and the default 3 s cooldown after thawing, the description reads as
        /// no refreeze until 5 s after the freeze began.
        /// </summary>
        public static ConfigEntry<float> SnowRefreezeCooldown;

        /// <summary>
        /// Flamethrower group. The Ember entries share this section.
        /// </summary>
        public static ConfigEntry<bool> FlameEnabled;
        public static ConfigEntry<float> FlameRange;
        public static ConfigEntry<float> FlameTotalDamage;
        public static ConfigEntry<float> FlameRadius;
        public static ConfigEntry<bool> FlameAgile;
        /// <summary>
        /// Thrust in m/s² at attack speed 1.0, which the description scales with attack speed.
        /// FlameMaxThrustSpeed caps the speed it can add, 35 m/s by default, and 0 turns it off.
        /// </summary>
        public static ConfigEntry<float> FlameAirThrust;
        public static ConfigEntry<float> FlameMaxThrustSpeed;
        public static ConfigEntry<float> EmberTickInterval;
        /// <summary>
        /// 0.06 every 0.5 s is 0.06 / 0.5 = 0.12, the 12% base damage per second that the
        /// description quotes. Halving the interval would double that rate.
        /// </summary>
        public static ConfigEntry<float> EmberTickDamage;
        public static ConfigEntry<float> EmberExplosionDamage;
        public static ConfigEntry<float> EmberExplosionRadius;
        public static ConfigEntry<float> EmberExplosionProc;
        /// <summary>
        /// Defaults to false because the description warns it would let the death explosion keep
        /// spreading Ember to new targets.
        /// </summary>
        public static ConfigEntry<bool> EmberExplosionSpreadsEmber;
        public static ConfigEntry<bool> EmberVisual;

        /// <summary>
        /// Ion Glide group. Unlike every other Enabled entry here, this one defaults to false.
        /// </summary>
        public static ConfigEntry<bool> IonEnabled;
        public static ConfigEntry<float> IonLaunchSpeed;
        public static ConfigEntry<float> IonMinLaunchUpward;
        public static ConfigEntry<float> IonBlastDamage;
        public static ConfigEntry<float> IonBlastRadius;
        public static ConfigEntry<bool> IonBlastStuns;
        public static ConfigEntry<float> IonGlideMaxTime;
        /// <summary>
        /// Glide physics values: a gravity fraction, then drag, dive and climb rates in m/s², all
        /// bounded by IonMinSpeed and IonMaxSpeed.
        /// </summary>
        public static ConfigEntry<float> IonGravityScale;
        public static ConfigEntry<float> IonDrag;
        public static ConfigEntry<float> IonDiveAccel;
        public static ConfigEntry<float> IonClimbPenalty;
        public static ConfigEntry<float> IonMaxSpeed;
        /// <summary>
        /// By the description, dropping below this speed ends the glide, so with defaults a glide
        /// runs between 6 and 75 m/s.
        /// </summary>
        public static ConfigEntry<float> IonMinSpeed;
        public static ConfigEntry<float> IonSteerRate;
        /// <summary>
        /// Two independent cancel inputs. Only the special key defaults to cancelling the glide.
        /// </summary>
        public static ConfigEntry<bool> IonJumpCancels;
        public static ConfigEntry<bool> IonSpecialCancels;
        public static ConfigEntry<bool> IonIgnoreFallDamage;
        public static ConfigEntry<float> IonTiltAngle;

        /// <summary>
        /// Binds every field in declaration order. Each section and key pair must stay stable:
        /// renaming either one leaves the player's saved value behind under the old name, and the
        /// field falls back to its default.
        /// </summary>
        public static void Init(ConfigFile c)
        {
            // Section names begin with a number so that, sorted by name, they run in skill-slot
            // order from 0. General to 6. Special.
            Mode = c.Bind("0. General", "ReworkMode", ReworkMode.Replace,
                "Replace = cambia las habilidades vanilla (Plasma Bolt, Tectonic Blast, Snapfreeze, Ion Surge) en su lugar.\n" +
                "AddVariant = deja las vanilla y agrega las versiones rework como variantes extra para poder compararlas.");
            // Descriptions may span lines through \n and string concatenation. BepInEx writes them
            // as comment lines above the key in the .cfg file.
            UseVanillaStates = c.Bind("0. General", "UseVanillaAnimationStates", true,
                "true = las habilidades heredan de los estados vanilla (animaciones/sonidos/VFX exactos del juego).\n" +
                "false = usa los estados propios del mod (respaldo por si tu versión del juego no es compatible con el truco anterior).");
            FadeOutTime = c.Bind("0. General", "FadeOutSeconds", 1f,
                "Segundos de desvanecido antes de que desaparezcan zonas, pilares y brasas (0 = de golpe).");

            // Keys such as Enabled, ChargeTime, MaxHoldTime and GravityScale repeat across
            // sections and stay distinct only through the section. Moving a bind to another
            // section changes which saved value it reads.
            ChainEnabled = c.Bind("1. Primary - Chain Bolt", "Enabled", true,
                "Activa el rework de Plasma Bolt (ya no explota; el impacto hace daño y desde el enemigo golpeado saltan rayos a los de alrededor).");
            ChainDamage = c.Bind("1. Primary - Chain Bolt", "Damage", 2.8f, "Daño del impacto directo (vanilla 2.8 = 280%).");
            ChainRange = c.Bind("1. Primary - Chain Bolt", "ChainRange", 13f, "Rango (m) de cada salto del rayo desde el enemigo golpeado, a nivel 1.");
            // Default of 2 m per step of LevelsPerExtraBounce levels. With the 13 m base range and
            // 10-level steps, two steps read as 13 + 2 × 2 = 17 m.
            ChainRangePerLevels = c.Bind("1. Primary - Chain Bolt", "ChainRangePerLevelStep", 2f,
                "Metros extra de rango de salto por cada LevelsPerExtraBounce niveles (por defecto +2 m cada 10 niveles).");
            // Counts distinct enemies that receive arcs from the struck one. The description
            // excludes the struck enemy itself.
            ChainArcs = c.Bind("1. Primary - Chain Bolt", "ArcsFromImpact", 3, "Cuántos enemigos distintos reciben un rayo desde el enemigo impactado (el impactado nunca se incluye).");
            ChainLevelsPerBounce = c.Bind("1. Primary - Chain Bolt", "LevelsPerExtraBounce", 10,
                "Cada cuántos niveles cada rayo puede seguir rebotando a 1 enemigo más (nivel 1-9: no rebotan; 10-19: 1 rebote; ...).");
            ChainMaxBounces = c.Bind("1. Primary - Chain Bolt", "MaxBounces", 6, "Tope de rebotes por rayo.");
            ChainArcDamageMult = c.Bind("1. Primary - Chain Bolt", "ArcDamageMultiplier", 1f, "Daño de cada rayo respecto al impacto directo (1.0 = igual).");
            ChainBounceDamageMult = c.Bind("1. Primary - Chain Bolt", "BounceDamageMultiplier", 1f, "Multiplicador de daño de cada rebote respecto al rayo anterior.");
            ChainOnWorldHit = c.Bind("1. Primary - Chain Bolt", "ArcsOnWorldHit", false,
                "Si el proyectil pega en el piso/pared sin tocar a nadie con el splash, ¿lanza igual los rayos a los enemigos cercanos?");
            ChainSplashRadius = c.Bind("1. Primary - Chain Bolt", "SplashRadius", 3f,
                "Radio (m) del splash pequeño del impacto (facilita acertar). Todos los alcanzados reciben el daño del impacto; los rayos salen del más cercano al punto de impacto. 0 = sin splash.");
            ChainCastDuration = c.Bind("1. Primary - Chain Bolt", "CastDuration", 0.35f,
                "(Solo estados propios) duración de la animación de disparo.");

            FireballEnabled = c.Bind("2. Secondary - Fireball", "Enabled", true,
                "Agrega Fireball como nueva secundaria (no reemplaza nada).");
            FireballCooldown = c.Bind("2. Secondary - Fireball", "Cooldown", 5f, "Cooldown (s). Nano-Bomb/Nano-Spear usan 5.");
            // Seconds before the attack-speed division that the description mentions, so 2 s at
            // attack speed 2.0 reads as 1 s to full charge. The pillar's ChargeTime is described
            // the same way.
            FireballChargeTime = c.Bind("2. Secondary - Fireball", "ChargeTime", 2f, "Segundos para carga completa (se divide entre attack speed).");
            // Hold cap in seconds, after which the description says the shot releases itself. The
            // default is 6 s here and 5 s for the pillar.
            FireballMaxHoldTime = c.Bind("2. Secondary - Fireball", "MaxHoldTime", 6f, "Si la mantienes cargada más de esto, se dispara sola.");
            FireballMinDamage = c.Bind("2. Secondary - Fireball", "MinDamage", 3.5f, "Daño sin carga (3.5 = 350%).");
            FireballMaxDamage = c.Bind("2. Secondary - Fireball", "MaxDamage", 16f, "Daño con carga completa (16.0 = 1600%).");
            FireballBlastRadius = c.Bind("2. Secondary - Fireball", "BlastRadius", 7f, "Radio (m) de la explosión de impacto.");
            // At the default 90 m/s with a 4 s lifetime, the projectile covers at most 90 × 4 =
            // 360 m of straight-line travel before it expires.
            FireballSpeed = c.Bind("2. Secondary - Fireball", "ProjectileSpeed", 90f, "Velocidad del proyectil (m/s). Sin gravedad.");
            FireballLifetime = c.Bind("2. Secondary - Fireball", "ProjectileLifetime", 4f, "Vida máxima del proyectil (s).");
            FireballBaseProjectile = c.Bind("2. Secondary - Fireball", "BaseProjectile", "ElderLemurian",
                "Proyectil base para el visual: ElderLemurian (bola de fuego grande), Lemurian (bola pequeña) o FlameBolt (el de Artificer).");
            // The description says a FlameBolt base multiplies this by 3, so the default 1.4 would
            // read as 4.2 with that choice.
            FireballVisualScale = c.Bind("2. Secondary - Fireball", "VisualScale", 1.4f,
                "Escala visual del proyectil respecto al proyectil base (con FlameBolt se multiplica x3 automáticamente).");
            // Fraction of normal gravity. The description reads 0 as straight flight and 0.5 as a
            // mortar arc.
            FireballGravity = c.Bind("2. Secondary - Fireball", "GravityScale", 0.25f,
                "Caída del proyectil como fracción de la gravedad normal (0 = recta; 0.25 = arco leve; 0.5 = mortero).");
            FireballMinChargeScale = c.Bind("2. Secondary - Fireball", "MinChargeSizeMultiplier", 0.6f, "Tamaño de la bola sin carga (multiplica a VisualScale).");
            FireballMaxChargeScale = c.Bind("2. Secondary - Fireball", "MaxChargeSizeMultiplier", 1.3f, "Tamaño de la bola con carga completa (multiplica a VisualScale).");
            FireballRecoil = c.Bind("2. Secondary - Fireball", "RecoilSpeed", 9f, "Velocidad (m/s) con la que te empuja hacia atrás al lanzar con carga completa (escala con la carga).");
            FireballScreenShake = c.Bind("2. Secondary - Fireball", "ScreenShake", true, "Temblor de pantalla al lanzar y al impactar.");
            FirePatchVisualScale = c.Bind("2. Secondary - Fireball", "FirePatchVisualScale", 1f, "Multiplicador del tamaño del visual del charco de fuego.");
            FirePatchEnabled = c.Bind("2. Secondary - Fireball", "FirePatchEnabled", true, "Deja una zona ardiendo donde impacta.");
            FirePatchRadius = c.Bind("2. Secondary - Fireball", "FirePatchRadius", 6f, "Radio (m) de la zona de fuego.");
            FirePatchDuration = c.Bind("2. Secondary - Fireball", "FirePatchDuration", 5f, "Duración (s) de la zona de fuego.");
            FirePatchTickInterval = c.Bind("2. Secondary - Fireball", "FirePatchTickInterval", 0.5f, "Cada cuántos segundos hace daño la zona.");
            FirePatchTickDamage = c.Bind("2. Secondary - Fireball", "FirePatchTickDamage", 0.5f,
                "Daño por tick de la zona con carga completa (0.5 = 50% daño base; con carga mínima hace la mitad). Cada tick aplica Ignite.");
            FirePatchProcCoefficient = c.Bind("2. Secondary - Fireball", "FirePatchProcCoefficient", 0.3f, "Proc coefficient de cada tick de la zona.");

            TectonicEnabled = c.Bind("3. Utility - Tectonic Blast", "Enabled", true,
                "Reimplementa Tectonic Blast con carga: tap = vanilla; cargado = más alcance y más impulso hacia atrás (solo en el aire).");
            // Plain seconds. Unlike the fireball and pillar charge descriptions, this one mentions
            // no attack-speed division.
            TectonicChargeTime = c.Bind("3. Utility - Tectonic Blast", "ChargeTime", 1f, "Segundos para carga completa.");
            TectonicAutoFire = c.Bind("3. Utility - Tectonic Blast", "AutoFireAtFullCharge", true, "Dispara sola al llegar a carga completa.");
            TectonicShardCount = c.Bind("3. Utility - Tectonic Blast", "ShardCount", 8, "Número de fragmentos (vanilla 8).");
            TectonicShardDamage = c.Bind("3. Utility - Tectonic Blast", "ShardDamage", 1f, "Daño por fragmento (vanilla 1.0 = 100%).");
            // Half-angle, so the default 18 spreads the shards across 36 degrees horizontally
            // before the random jitter is added.
            TectonicSpreadAngle = c.Bind("3. Utility - Tectonic Blast", "SpreadAngle", 18f, "Medio ángulo horizontal del abanico (grados). Cada fragmento además recibe un jitter aleatorio.");
            TectonicVerticalSpread = c.Bind("3. Utility - Tectonic Blast", "VerticalSpread", 7f, "Medio ángulo vertical aleatorio (grados).");
            TectonicUseVanillaShard = c.Bind("3. Utility - Tectonic Blast", "UseVanillaShardPrefab", true,
                "Usa el proyectil de fragmento del Tectonic Blast vanilla (leído de tu juego). Si no se encuentra, usa un respaldo.");
            TectonicShardSpeed = c.Bind("3. Utility - Tectonic Blast", "ShardSpeed", 70f, "Velocidad base de los fragmentos (m/s).");
            TectonicBaseRange = c.Bind("3. Utility - Tectonic Blast", "BaseRange", 30f, "Alcance (m) sin carga.");
            // At full charge the range is BaseRange times this value. A value below 1 would make
            // charging shorten the range, since no range is enforced.
            TectonicMaxRangeMult = c.Bind("3. Utility - Tectonic Blast", "MaxRangeMultiplier", 2f, "Multiplicador de alcance con carga completa.");
            TectonicShardBlastRadius = c.Bind("3. Utility - Tectonic Blast", "ShardBlastRadius", 1.5f, "Radio (m) de la mini-explosión de cada fragmento.");
            TectonicShardForce = c.Bind("3. Utility - Tectonic Blast", "ShardKnockback", 300f, "Fuerza de empuje a enemigos por fragmento.");
            TectonicBaseSelfForce = c.Bind("3. Utility - Tectonic Blast", "BaseSelfKnockback", 18f, "Velocidad (m/s) con la que te empuja hacia atrás sin carga (en tierra y aire).");
            TectonicChargedSelfForce = c.Bind("3. Utility - Tectonic Blast", "ChargedBonusSelfKnockback", 26f,
                "Velocidad extra (m/s) con carga completa. SOLO se aplica si estás en el aire.");
            TectonicGroundedMinUpward = c.Bind("3. Utility - Tectonic Blast", "GroundedMinUpwardSpeed", 7f, "Si estás en el piso, mínimo de velocidad vertical para despegar.");
            OilDuration = c.Bind("3. Utility - Tectonic Blast", "OilDuration", 6f, "Duración (s) del debuff Oil aplicado por los fragmentos.");
            OilBuffName = c.Bind("3. Utility - Tectonic Blast", "OilBuffInternalName", "bdOiled",
                "Nombre interno del BuffDef de Oil de CHEF. Si no se encuentra, el mod busca cualquier buff cuyo nombre contenga 'oil'.");
            // The description says this is read only when the skill must be built from scratch.
            // Otherwise the existing skill's cooldown stays.
            TectonicFallbackCooldown = c.Bind("3. Utility - Tectonic Blast", "FallbackCooldown", 12f,
                "Cooldown usado SOLO si el mod no encuentra la Tectonic Blast vanilla y tiene que crear la skill desde cero.");

            PillarEnabled = c.Bind("4. Utility - Frost Pillar", "Enabled", true,
                "Rework de Snapfreeze: un solo pilar grande que explota al salir y deja una zona de nieve.");
            PillarRange = c.Bind("4. Utility - Frost Pillar", "Range", 45f, "Alcance máximo (m) para colocar el pilar donde apuntas.");
            PillarCastDelay = c.Bind("4. Utility - Frost Pillar", "CastDelay", 0.2f, "Retardo (s) desde que presionas hasta que sale el pilar.");
            PillarCastDuration = c.Bind("4. Utility - Frost Pillar", "CastDuration", 0.6f, "Duración total de la animación (s).");
            // A tap gives the minimum values and a full charge the maximums: pillar scale 3.5 to
            // 6, burst damage 3 to 5, and storm radius 8 to 14 m.
            PillarChargeTime = c.Bind("4. Utility - Frost Pillar", "ChargeTime", 1.5f,
                "Segundos para carga completa (se divide entre attack speed). Tap = pilar y tormenta mínimos.");
            PillarMaxHoldTime = c.Bind("4. Utility - Frost Pillar", "MaxHoldTime", 5f, "Si mantienes más de esto, se dispara sola.");
            PillarScaleMin = c.Bind("4. Utility - Frost Pillar", "PillarScaleMin", 3.5f,
                "Escala del pilar central sin carga (respecto a un pilar normal de Snapfreeze).");
            PillarScaleMax = c.Bind("4. Utility - Frost Pillar", "PillarScaleMax", 6f, "Escala del pilar central con carga completa.");
            PillarDuration = c.Bind("4. Utility - Frost Pillar", "PillarDuration", 8f, "Segundos que vive el pilar (es sólido: bloquea).");
            PillarBurstDamage = c.Bind("4. Utility - Frost Pillar", "BurstDamage", 3f,
                "Daño de la explosión al emerger sin carga (3.0 = 300%). Congela como Snapfreeze.");
            PillarBurstDamageMax = c.Bind("4. Utility - Frost Pillar", "BurstDamageMax", 5f, "Daño de la explosión al emerger con carga completa (5.0 = 500%).");
            // By its description this radius applies only uncharged. A full charge uses
            // SnowRadiusMax instead, which is 14 m rather than 7 m with defaults.
            PillarBurstRadius = c.Bind("4. Utility - Frost Pillar", "BurstRadius", 7f,
                "Radio (m) de la explosión al emerger sin carga; con carga completa usa el radio de la tormenta.");
            PillarBurstEffectScale = c.Bind("4. Utility - Frost Pillar", "BurstEffectScale", 2.5f,
                "Tamaño fijo del efecto visual de la explosión (antes escalaba con el radio y tapaba todo).");
            SnowRingPillars = c.Bind("4. Utility - Frost Pillar", "RingPillars", 6,
                "Pilares de hielo (sin daño, sólidos) alrededor del borde de la zona (0 = ninguno).");
            SnowRingPillarScale = c.Bind("4. Utility - Frost Pillar", "RingPillarScale", 0.6f,
                "Escala de los pilares del anillo respecto a un pilar normal de Snapfreeze.");
            // A value of 1.0 makes the frost sphere match SnowRadius exactly. Values above 1 draw
            // it larger than the zone radius.
            SnowVisualScale = c.Bind("4. Utility - Frost Pillar", "AuraVisualScale", 1f,
                "Multiplicador del tamaño de la esfera de escarcha respecto al radio real de la zona (1.0 = coincide exactamente).");
            // Sets the axis of the burst effect. true reads as the Z axis pointing up.
            PillarEffectZUp = c.Bind("4. Utility - Frost Pillar", "PillarEffectZUp", true,
                "Orientación del efecto de explosión del pilar. true = eje Z hacia arriba.");
            SnowRadius = c.Bind("4. Utility - Frost Pillar", "SnowRadius", 8f, "Radio (m) de la tormenta sin carga.");
            SnowRadiusMax = c.Bind("4. Utility - Frost Pillar", "SnowRadiusMax", 14f, "Radio (m) de la tormenta con carga completa.");
            SnowDuration = c.Bind("4. Utility - Frost Pillar", "SnowDuration", 8f, "Duración (s) de la zona de nieve.");
            SnowTickInterval = c.Bind("4. Utility - Frost Pillar", "SnowTickInterval", 0.5f, "Cada cuántos segundos hace daño la zona.");
            // 0.25 every 0.5 s is 0.5 base damage per second with the default interval.
            SnowTickDamage = c.Bind("4. Utility - Frost Pillar", "SnowTickDamage", 0.25f, "Daño por tick (0.25 = 25% daño base; poco, como pediste).");
            SnowSlowAfter = c.Bind("4. Utility - Frost Pillar", "SlowAfterSeconds", 1f,
                "Tras estar este tiempo dentro, el enemigo se ralentiza (Slow 60%).");
            SnowFreezeAfter = c.Bind("4. Utility - Frost Pillar", "FreezeAfterSeconds", 2.5f, "Tras estar este tiempo dentro, el enemigo se congela.");
            SnowFreezeDuration = c.Bind("4. Utility - Frost Pillar", "FreezeDuration", 2f, "Duración (s) del congelamiento.");
            SnowRefreezeCooldown = c.Bind("4. Utility - Frost Pillar", "RefreezeCooldown", 3f,
                "Tiempo (s) tras descongelarse antes de poder volver a congelarse en la zona.");

            FlameEnabled = c.Bind("5. Special - Flamethrower", "Enabled", true,
                "Más alcance, 1800% total y aplica Ember (fuego permanente que explota al morir).");
            FlameRange = c.Bind("5. Special - Flamethrower", "Range", 32f, "Alcance (m). Vanilla ≈ 20.");
            FlameTotalDamage = c.Bind("5. Special - Flamethrower", "TotalDamage", 18f, "Daño total del canal (vanilla 20 = 2000%).");
            // 0 keeps the vanilla cone thickness rather than giving a zero-width cone.
            FlameRadius = c.Bind("5. Special - Flamethrower", "Radius", 0f, "Grosor del cono. 0 = dejar el vanilla.");
            FlameAgile = c.Bind("5. Special - Flamethrower", "Agile", true, "Se puede correr (sprint) mientras lanzas fuego.");
            FlameAirThrust = c.Bind("5. Special - Flamethrower", "AirThrust", 12f,
                "Empuje (m/s² a attack speed 1.0) en dirección contraria a donde apuntas mientras lanzas fuego EN EL AIRE. " +
                "Escala con attack speed: con mucho attack speed, apuntar al piso te hace volar. 0 = desactivado.");
            FlameMaxThrustSpeed = c.Bind("5. Special - Flamethrower", "AirThrustMaxSpeed", 35f,
                "Velocidad máxima (m/s) que puede darte el empuje.");
            EmberTickInterval = c.Bind("5. Special - Flamethrower", "EmberTickInterval", 0.5f, "Cada cuántos segundos hace daño Ember.");
            EmberTickDamage = c.Bind("5. Special - Flamethrower", "EmberTickDamage", 0.06f,
                "Daño por tick de Ember (0.06 cada 0.5s = 12% daño base/s, parecido a un stack normal de Ignite del lanzallamas). No stackea, no expira.");
            EmberExplosionDamage = c.Bind("5. Special - Flamethrower", "DeathExplosionDamage", 1.5f, "Daño de la explosión tipo Gasolina al morir un enemigo con Ember (1.5 = 150%).");
            // 1.5 damage over a 12 m radius per death. The proc coefficient of 0.5 is a separate
            // key bound below.
            EmberExplosionRadius = c.Bind("5. Special - Flamethrower", "DeathExplosionRadius", 12f, "Radio (m) de la explosión (Gasolina = 12m). Aplica Ignite a los alcanzados.");
            EmberExplosionProc = c.Bind("5. Special - Flamethrower", "DeathExplosionProcCoefficient", 0.5f, "Proc coefficient de la explosión.");
            EmberExplosionSpreadsEmber = c.Bind("5. Special - Flamethrower", "DeathExplosionSpreadsEmber", false,
                "Si true, la explosión también contagia Ember (reacción en cadena infinita; muy fuerte).");
            EmberVisual = c.Bind("5. Special - Flamethrower", "EmberVisual", true, "Muestra partículas de brasas en los enemigos con Ember.");

            // Because this defaults to false, the other Ion entries are still bound and saved
            // while the glide is off.
            IonEnabled = c.Bind("6. Special - Ion Glide", "Enabled", false,
                "Rework de Ion Surge (experimental): te lanza hacia donde miras y planeas tipo élitros; explosión al despegar y al aterrizar. " +
                "Desactivado por defecto: deja Ion Surge vanilla.");
            IonLaunchSpeed = c.Bind("6. Special - Ion Glide", "LaunchSpeed", 42f, "Velocidad inicial (m/s) hacia donde apuntas.");
            // Floor on the vertical component of the launch direction, from 0 to 1 by the
            // description. At 0.25, even a level aim launches with some upward push.
            IonMinLaunchUpward = c.Bind("6. Special - Ion Glide", "MinLaunchUpward", 0.25f,
                "Componente vertical mínima de la dirección de lanzamiento (0 = puedes lanzarte horizontal; 1 = siempre vertical).");
            IonBlastDamage = c.Bind("6. Special - Ion Glide", "BlastDamage", 4.5f, "Daño de CADA explosión (despegue y aterrizaje). 4.5 = 450%.");
            IonBlastRadius = c.Bind("6. Special - Ion Glide", "BlastRadius", 8f, "Radio (m) de las explosiones.");
            IonBlastStuns = c.Bind("6. Special - Ion Glide", "BlastStuns", true, "Las explosiones aturden (como Ion Surge vanilla).");
            IonGlideMaxTime = c.Bind("6. Special - Ion Glide", "MaxGlideTime", 5f, "Tiempo máximo (s) planeando; después caes.");
            // Fraction of normal gravity while gliding, 0.35 by default. The description says
            // diving offsets it.
            IonGravityScale = c.Bind("6. Special - Ion Glide", "GravityScale", 0.35f,
                "Fracción de la gravedad que te afecta mientras planeas (0 = vuelo libre; 1 = caes como siempre). Picar la compensa.");
            IonDrag = c.Bind("6. Special - Ion Glide", "Drag", 1.5f, "Pérdida de velocidad por segundo (m/s²) mientras planeas en horizontal.");
            IonDiveAccel = c.Bind("6. Special - Ion Glide", "DiveAcceleration", 10f, "Aceleración (m/s²) al mirar hacia abajo (picar).");
            IonClimbPenalty = c.Bind("6. Special - Ion Glide", "ClimbPenalty", 5f, "Pérdida extra de velocidad (m/s²) al mirar hacia arriba (subir).");
            IonMaxSpeed = c.Bind("6. Special - Ion Glide", "MaxSpeed", 75f, "Velocidad máxima planeando.");
            IonMinSpeed = c.Bind("6. Special - Ion Glide", "MinSpeed", 6f, "Si bajas de esta velocidad pierdes el impulso y caes (conservando la velocidad que llevabas).");
            IonSteerRate = c.Bind("6. Special - Ion Glide", "SteerRate", 3.5f, "Qué tan rápido gira la trayectoria hacia donde miras (mayor = más ágil).");
            // Off by default because the description warns it would end the glide for players who
            // hold jump to hover.
            IonJumpCancels = c.Bind("6. Special - Ion Glide", "JumpCancelsGlide", false,
                "Presionar salto durante el planeo corta el impulso. OJO: si juegas Artificer manteniendo salto para flotar, déjalo en false.");
            IonSpecialCancels = c.Bind("6. Special - Ion Glide", "SpecialKeyCancelsGlide", true,
                "Volver a presionar la tecla de especial durante el planeo corta el impulso y caes.");
            IonIgnoreFallDamage = c.Bind("6. Special - Ion Glide", "IgnoreFallDamage", true,
                "Sin daño de caída al aterrizar del planeo (Ion Surge vanilla sí te lo hace).");
            // Degrees of forward model tilt while gliding. A negative value is allowed, and the
            // description gives it as the remedy when the tilt appears reversed.
            IonTiltAngle = c.Bind("6. Special - Ion Glide", "TiltAngle", 65f,
                "Grados que se inclina el modelo hacia adelante mientras planea (0 = sin inclinar; negativo si te sale al revés).");
        }
    }
}
