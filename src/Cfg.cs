/*
 * Declares the mod's BepInEx configuration as one static ConfigEntry field per tunable value,
 * grouped by ability. Init creates every field through ConfigFile.Bind, passing a section, a key,
 * a default and a description shown to players. Bind either creates the entry with its default or
 * takes the value already stored in the file, so after Init each field's Value holds the player's
 * current setting. Init ends with MigrateOnUpdate, which compares a version stored in the file
 * with the version string in code. On a mismatch it can reset entries to their defaults, clears
 * orphaned records and saves once. Every field stays null until Init has run, so Init must be
 * called before any field is read.
 */
using BepInEx.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ArtificerRework
{
    /// <summary>
    /// Static holder with no instance state, so every reader sees the same entries, all bound
    /// against the single ConfigFile passed to Init.
    /// </summary>
    internal static class Cfg
    {
        // === 0. General ===
        public static ConfigEntry<ReworkMode> Mode;
        /// <summary>
        /// Bound under the key UseVanillaAnimationStates, not under the field's name. Field names
        /// and file keys differ in many places in this class, so go by the Bind call when matching
        /// a field to a line in a player's file.
        /// </summary>
        public static ConfigEntry<bool> UseVanillaStates;
        /// <summary>
        /// Stored as FadeOutSeconds, with a default of 1 second; its description treats 0 as
        /// instant removal.
        /// </summary>
        public static ConfigEntry<float> FadeOutTime;

        // === 1. Chain Bolt ===
        public static ConfigEntry<bool> ChainEnabled;
        /// <summary>
        /// A coefficient of base damage: the default 2.8 is described as 280%.
        /// </summary>
        public static ConfigEntry<float> ChainDamage;
        public static ConfigEntry<float> ChainRange;
        /// <summary>
        /// Stored as ChainRangePerLevelStep. Its description pairs it with LevelsPerExtraBounce, so
        /// with the defaults the hop range is described as growing by 2 m every 10 levels from the
        /// 13 m of ChainRange.
        /// </summary>
        public static ConfigEntry<float> ChainRangePerLevels;
        /// <summary>
        /// Stored as ArcsFromImpact, an integer count with a default of 3.
        /// </summary>
        public static ConfigEntry<int> ChainArcs;
        /// <summary>
        /// Stored as LevelsPerExtraBounce. The default of 10 is described as no bounces at levels
        /// 1-9 and one bounce at levels 10-19.
        /// </summary>
        public static ConfigEntry<int> ChainLevelsPerBounce;
        /// <summary>
        /// Described as the per-arc cap on bounces, default 6.
        /// </summary>
        public static ConfigEntry<int> ChainMaxBounces;
        /// <summary>
        /// Stored as ArcDamageMultiplier, and the next field as BounceDamageMultiplier. Both
        /// default to 1, which the descriptions equate with full impact damage.
        /// </summary>
        public static ConfigEntry<float> ChainArcDamageMult;
        public static ConfigEntry<float> ChainBounceDamageMult;
        /// <summary>
        /// Stored as ArcsOnWorldHit; off by default.
        /// </summary>
        public static ConfigEntry<bool> ChainOnWorldHit;
        /// <summary>
        /// Default 3 m; its description treats 0 as no splash.
        /// </summary>
        public static ConfigEntry<float> ChainSplashRadius;
        /// <summary>
        /// Described as applying only to the mod's own states, that is, when
        /// UseVanillaAnimationStates is false.
        /// </summary>
        public static ConfigEntry<float> ChainCastDuration;

        // === 2. Fireball ===
        public static ConfigEntry<bool> FireballEnabled;
        public static ConfigEntry<float> FireballCooldown;
        /// <summary>
        /// Described as divided by attack speed: the default 2 s at attack speed 1 would become 1 s
        /// at attack speed 2.
        /// </summary>
        public static ConfigEntry<float> FireballChargeTime;
        public static ConfigEntry<float> FireballMaxHoldTime;
        /// <summary>
        /// With MaxDamage this sets the ends of the charge range: 3.5 uncharged and 16 at full
        /// charge by default.
        /// </summary>
        public static ConfigEntry<float> FireballMinDamage;
        public static ConfigEntry<float> FireballMaxDamage;
        public static ConfigEntry<float> FireballBlastRadius;
        public static ConfigEntry<float> FireballSpeed;
        public static ConfigEntry<float> FireballLifetime;
        public static ConfigEntry<float> FireballVisualScale;
        /// <summary>
        /// A plain string, not an enum. The description names ElderLemurian, Lemurian and
        /// FlameBolt, but Bind stores any text.
        /// </summary>
        public static ConfigEntry<string> FireballBaseProjectile;
        /// <summary>
        /// A fraction of normal gravity; its description treats 0 as a straight shot.
        /// </summary>
        public static ConfigEntry<float> FireballGravity;
        /// <summary>
        /// Stored as MinChargeSizeMultiplier. Together with the next field it multiplies
        /// FireballVisualScale, so the defaults give 1.4 × 0.6 = 0.84 uncharged and 1.4 × 1.3 =
        /// 1.82 at full charge.
        /// </summary>
        public static ConfigEntry<float> FireballMinChargeScale;
        public static ConfigEntry<float> FireballMaxChargeScale;
        /// <summary>
        /// Stored as RecoilSpeed, in m/s at full charge.
        /// </summary>
        public static ConfigEntry<float> FireballRecoil;
        public static ConfigEntry<bool> FireballScreenShake;
        public static ConfigEntry<float> FirePatchVisualScale;
        public static ConfigEntry<bool> FirePatchEnabled;
        public static ConfigEntry<float> FirePatchRadius;
        /// <summary>
        /// The radius multiplier at full charge. Per the descriptions, the default patch is 6 m
        /// uncharged and 6 × 1.5 = 9 m at full charge.
        /// </summary>
        public static ConfigEntry<float> FirePatchMaxChargeRadiusMult;
        /// <summary>
        /// Stored as DirectHitAppliesEmber.
        /// </summary>
        public static ConfigEntry<bool> FireballDirectHitEmber;
        public static ConfigEntry<float> FirePatchDuration;
        public static ConfigEntry<float> FirePatchTickInterval;
        /// <summary>
        /// Described as the tick damage at full charge, with half of it at minimum charge, so 0.5
        /// and 0.25 with the defaults.
        /// </summary>
        public static ConfigEntry<float> FirePatchTickDamage;
        public static ConfigEntry<float> FirePatchProcCoefficient;

        // === 3. Tectonic Blast ===
        public static ConfigEntry<bool> TectonicEnabled;
        public static ConfigEntry<float> TectonicChargeTime;
        /// <summary>
        /// Stored as AutoFireAtFullCharge.
        /// </summary>
        public static ConfigEntry<bool> TectonicAutoFire;
        public static ConfigEntry<int> TectonicShardCount;
        public static ConfigEntry<float> TectonicShardDamage;
        /// <summary>
        /// A half-angle in degrees, so the default of 18 spans a 36-degree horizontal fan before
        /// jitter.
        /// </summary>
        public static ConfigEntry<float> TectonicSpreadAngle;
        /// <summary>
        /// Also a half-angle: up to 7 degrees up or down by default.
        /// </summary>
        public static ConfigEntry<float> TectonicVerticalSpread;
        /// <summary>
        /// Stored as UseVanillaShardPrefab.
        /// </summary>
        public static ConfigEntry<bool> TectonicUseVanillaShard;
        public static ConfigEntry<float> TectonicShardSpeed;
        public static ConfigEntry<float> TectonicBaseRange;
        /// <summary>
        /// Stored as MaxRangeMultiplier. With the defaults, reach is 30 m uncharged and 30 × 2 = 60
        /// m at full charge.
        /// </summary>
        public static ConfigEntry<float> TectonicMaxRangeMult;
        public static ConfigEntry<float> TectonicShardBlastRadius;
        public static ConfigEntry<float> TectonicShardForce;
        /// <summary>
        /// Stored as BaseSelfKnockback. The next field, stored as ChargedBonusSelfKnockback, is
        /// described as extra speed in the air only, giving 18 + 26 = 44 m/s airborne at full
        /// charge with the defaults.
        /// </summary>
        public static ConfigEntry<float> TectonicBaseSelfForce;
        public static ConfigEntry<float> TectonicChargedSelfForce;
        /// <summary>
        /// Stored as GroundedMinUpwardSpeed.
        /// </summary>
        public static ConfigEntry<float> TectonicGroundedMinUpward;
        public static ConfigEntry<float> OilDuration;
        /// <summary>
        /// Stored as OilBuffInternalName. Its description says any buff whose name contains 'oil'
        /// is searched for when this name is not found.
        /// </summary>
        public static ConfigEntry<string> OilBuffName;
        /// <summary>
        /// Stored as FallbackCooldown.
        /// </summary>
        public static ConfigEntry<float> TectonicFallbackCooldown;

        // === 4. Frost Pillar ===
        public static ConfigEntry<bool> PillarEnabled;
        public static ConfigEntry<float> PillarRange;
        public static ConfigEntry<float> PillarCastDelay;
        public static ConfigEntry<float> PillarCastDuration;
        /// <summary>
        /// Described as divided by attack speed, like FireballChargeTime.
        /// </summary>
        public static ConfigEntry<float> PillarChargeTime;
        public static ConfigEntry<float> PillarMaxHoldTime;
        /// <summary>
        /// A scale pair relative to a normal Snapfreeze pillar: 3.5 uncharged and 6 at full charge
        /// by default.
        /// </summary>
        public static ConfigEntry<float> PillarScaleMin;
        public static ConfigEntry<float> PillarScaleMax;
        public static ConfigEntry<float> PillarDuration;
        /// <summary>
        /// With BurstDamageMax this spans 3 uncharged to 5 at full charge.
        /// </summary>
        public static ConfigEntry<float> PillarBurstDamage;
        public static ConfigEntry<float> PillarBurstDamageMax;
        /// <summary>
        /// The uncharged radius only. At full charge the description uses the storm radius instead,
        /// which is SnowRadiusMax, 14 m by default.
        /// </summary>
        public static ConfigEntry<float> PillarBurstRadius;
        public static ConfigEntry<float> PillarBurstEffectScale;
        // === 1b. Frost Bolt (primary nueva) ===
        public static ConfigEntry<bool> FrostBoltEnabled;
        /// <summary>
        /// Stored as UseVanillaState and off by default, while the general
        /// UseVanillaAnimationStates defaults to true.
        /// </summary>
        public static ConfigEntry<bool> FrostBoltUseVanillaState;
        /// <summary>
        /// Stored as DamagePerBolt.
        /// </summary>
        public static ConfigEntry<float> FrostBoltDamage;
        public static ConfigEntry<int> FrostBoltCharges;
        /// <summary>
        /// Stored as ProjectileSpeed; 0 is described as keeping the speed of the vanilla bolt it is
        /// based on.
        /// </summary>
        public static ConfigEntry<float> FrostBoltSpeed;
        public static ConfigEntry<float> FrostBoltSplashRadius;
        /// <summary>
        /// Stored as IceSpearVisualScale.
        /// </summary>
        public static ConfigEntry<float> FrostBoltVisualScale;
        /// <summary>
        /// Stored as FrostbiteStackDuration; each stack is described as running its own timer.
        /// </summary>
        public static ConfigEntry<float> FrostbiteDuration;
        public static ConfigEntry<int> FrostbiteStacksToShatter;
        /// <summary>
        /// Stored as ShatterFreezeDuration; 0 is described as no freeze.
        /// </summary>
        public static ConfigEntry<float> FrostbiteShatterFreeze;
        public static ConfigEntry<float> FrostbiteShatterDamage;
        public static ConfigEntry<float> FrostbiteShatterRadius;
        /// <summary>
        /// Declared among the Frost Bolt fields but bound as RingPillars in section "4. Utility -
        /// Frost Pillar". The same holds for every Snow* field and PillarEffectZUp below.
        /// </summary>
        public static ConfigEntry<int> SnowRingPillars;
        public static ConfigEntry<float> SnowRingPillarScale;
        /// <summary>
        /// Stored as AuraVisualScale.
        /// </summary>
        public static ConfigEntry<float> SnowVisualScale;
        public static ConfigEntry<bool> PillarEffectZUp;
        /// <summary>
        /// With SnowRadiusMax this gives the storm radius uncharged and at full charge: 8 m and 14
        /// m by default.
        /// </summary>
        public static ConfigEntry<float> SnowRadius;
        public static ConfigEntry<float> SnowRadiusMax;
        public static ConfigEntry<float> SnowDuration;
        public static ConfigEntry<float> SnowTickInterval;
        public static ConfigEntry<float> SnowTickDamage;
        /// <summary>
        /// Stored as SlowAfterSeconds. With FreezeAfterSeconds, the defaults describe a slow after
        /// 1 s inside the zone and a freeze after 2.5 s.
        /// </summary>
        public static ConfigEntry<float> SnowSlowAfter;
        public static ConfigEntry<float> SnowFreezeAfter;
        public static ConfigEntry<float> SnowFreezeDuration;
        /// <summary>
        /// Stored as RefreezeCooldown.
        /// </summary>
        public static ConfigEntry<float> SnowRefreezeCooldown;

        // === 5. Flamethrower ===
        public static ConfigEntry<bool> FlameEnabled;
        public static ConfigEntry<float> FlameRange;
        /// <summary>
        /// Stored as TotalDamage, with a default of 22.
        /// </summary>
        public static ConfigEntry<float> FlameTotalDamage;
        /// <summary>
        /// Stored as Radius; 0 is described as keeping the vanilla width.
        /// </summary>
        public static ConfigEntry<float> FlameRadius;
        public static ConfigEntry<bool> FlameAgile;
        /// <summary>
        /// Stored as AirThrust; 0 is described as off. It is described as scaling with attack speed
        /// and as capped by the next field, stored as AirThrustMaxSpeed.
        /// </summary>
        public static ConfigEntry<float> FlameAirThrust;
        public static ConfigEntry<float> FlameMaxThrustSpeed;
        public static ConfigEntry<float> EmberTickInterval;
        /// <summary>
        /// Per its description, 0.45 every 0.5 s works out to 0.45 / 0.5 = 0.9 of base damage per
        /// second with the defaults.
        /// </summary>
        public static ConfigEntry<float> EmberTickDamage;
        /// <summary>
        /// The file keys DeathExplosionDamage, DeathExplosionRadius and
        /// DeathExplosionProcCoefficient back this field and the next two.
        /// </summary>
        public static ConfigEntry<float> EmberExplosionDamage;
        public static ConfigEntry<float> EmberExplosionRadius;
        public static ConfigEntry<float> EmberExplosionProc;
        /// <summary>
        /// Stored as DeathExplosionSpreadsEmber; off by default.
        /// </summary>
        public static ConfigEntry<bool> EmberExplosionSpreadsEmber;
        public static ConfigEntry<bool> EmberVisual;

        // === 6. Ion Glide (experimental) ===
        public static ConfigEntry<bool> IonEnabled;
        /// <summary>
        /// IonEnabled defaults to false, unlike every other Enabled entry bound here; its
        /// description says that leaves vanilla Ion Surge in place.
        /// </summary>
        public static ConfigEntry<float> IonLaunchSpeed;
        /// <summary>
        /// Its description gives the range: 0 allows a horizontal launch and 1 forces a vertical
        /// one.
        /// </summary>
        public static ConfigEntry<float> IonMinLaunchUpward;
        public static ConfigEntry<float> IonBlastDamage;
        public static ConfigEntry<float> IonBlastRadius;
        public static ConfigEntry<bool> IonBlastStuns;
        /// <summary>
        /// Stored as MaxGlideTime.
        /// </summary>
        public static ConfigEntry<float> IonGlideMaxTime;
        public static ConfigEntry<float> IonGravityScale;
        public static ConfigEntry<float> IonDrag;
        /// <summary>
        /// Stored as DiveAcceleration.
        /// </summary>
        public static ConfigEntry<float> IonDiveAccel;
        public static ConfigEntry<float> IonClimbPenalty;
        public static ConfigEntry<float> IonMaxSpeed;
        /// <summary>
        /// The floor below which the glide is described as ending; IonMaxSpeed is the ceiling.
        /// Defaults are 6 and 75 m/s.
        /// </summary>
        public static ConfigEntry<float> IonMinSpeed;
        public static ConfigEntry<float> IonSteerRate;
        /// <summary>
        /// Stored as JumpCancelsGlide and off by default; the next field is stored as
        /// SpecialKeyCancelsGlide and is on by default.
        /// </summary>
        public static ConfigEntry<bool> IonJumpCancels;
        public static ConfigEntry<bool> IonSpecialCancels;
        public static ConfigEntry<bool> IonIgnoreFallDamage;
        /// <summary>
        /// Degrees of forward tilt; its description allows negative values.
        /// </summary>
        public static ConfigEntry<float> IonTiltAngle;

        /// <summary>
        /// Excluded from the reset in MigrateOnUpdate, so the player's choice here survives a
        /// version change.
        /// </summary>
        public static ConfigEntry<bool> KeepCustomValues;
        /// <summary>
        /// Private version marker that only MigrateOnUpdate writes. It is also excluded from the
        /// reset, and its stored value decides whether migration runs at all.
        /// </summary>
        private static ConfigEntry<string> ConfigVersion;
        /// <summary>
        /// Binds every entry against the given file, then migrates. Each Bind looks up its section
        /// and key pair: a value already in the file wins, otherwise the default given here is
        /// used. The section and key strings, not the field names, identify a stored value, so
        /// renaming either one leaves the old value unmatched, and MigrateOnUpdate then discards it
        /// as an orphan. No acceptable-value ranges are passed, so any parseable value of the right
        /// type is taken as written.
        /// </summary>
        public static void Init(ConfigFile c)
        {
            // Bound before any balance entry; MigrateOnUpdate reads it to choose between resetting
            // values and keeping them.
            KeepCustomValues = c.Bind("0. General", "KeepCustomValuesOnUpdate", false,
                "false (recomendado) = cada vez que el mod se actualiza, todos los valores vuelven a los del mod (así recibes el balance nuevo sin tocar nada). " +
                "true = conserva tus valores editados a mano aunque el mod cambie su balance.");
            // Stored in the file beside the player's settings, so a hand edit to it changes
            // whether the next launch migrates.
            ConfigVersion = c.Bind("0. General", "ConfigVersion", "",
                "Uso interno: versión del mod que escribió este archivo. No lo edites.");

            // === 0. General ===
            Mode = c.Bind("0. General", "ReworkMode", ReworkMode.Replace,
                "Replace = cambia las habilidades vanilla (Plasma Bolt, Tectonic Blast, Snapfreeze, Ion Surge) en su lugar.\n" +
                "AddVariant = deja las vanilla y agrega las versiones rework como variantes extra para poder compararlas.");
            // Defaults to true; FrostBoltUseVanillaState is a separate per-ability switch with its
            // own default.
            UseVanillaStates = c.Bind("0. General", "UseVanillaAnimationStates", true,
                "true = las habilidades heredan de los estados vanilla (animaciones/sonidos/VFX exactos del juego).\n" +
                "false = usa los estados propios del mod (respaldo por si tu versión del juego no es compatible con el truco anterior).");
            FadeOutTime = c.Bind("0. General", "FadeOutSeconds", 1f,
                "Segundos de desvanecido antes de que desaparezcan zonas, pilares y brasas (0 = de golpe).");

            // === 1. Chain Bolt ===
            ChainEnabled = c.Bind("1. Primary - Chain Bolt", "Enabled", true,
                "Activa el rework de Plasma Bolt (ya no explota; el impacto hace daño y desde el enemigo golpeado saltan rayos a los de alrededor).");
            // Each section name, numeric prefix included, is repeated literally in every Bind. A
            // one-character difference would register the entry under a section of its own.
            ChainDamage = c.Bind("1. Primary - Chain Bolt", "Damage", 2.8f,
                "Daño del impacto directo (vanilla 2.8 = 280%).");
            ChainRange = c.Bind("1. Primary - Chain Bolt", "ChainRange", 13f,
                "Rango (m) de cada salto del rayo desde el enemigo golpeado, a nivel 1.");
            ChainRangePerLevels = c.Bind("1. Primary - Chain Bolt", "ChainRangePerLevelStep", 2f,
                "Metros extra de rango de salto por cada LevelsPerExtraBounce niveles (por defecto +2 m cada 10 niveles).");
            ChainArcs = c.Bind("1. Primary - Chain Bolt", "ArcsFromImpact", 3,
                "Cuántos enemigos distintos reciben un rayo desde el enemigo impactado (el impactado nunca se incluye).");
            ChainLevelsPerBounce = c.Bind("1. Primary - Chain Bolt", "LevelsPerExtraBounce", 10,
                "Cada cuántos niveles cada rayo puede seguir rebotando a 1 enemigo más (nivel 1-9: no rebotan; 10-19: 1 rebote; ...).");
            ChainMaxBounces = c.Bind("1. Primary - Chain Bolt", "MaxBounces", 6,
                "Tope de rebotes por rayo.");
            ChainArcDamageMult = c.Bind("1. Primary - Chain Bolt", "ArcDamageMultiplier", 1f,
                "Daño de cada rayo respecto al impacto directo (1.0 = igual).");
            ChainBounceDamageMult = c.Bind("1. Primary - Chain Bolt", "BounceDamageMultiplier", 1f,
                "Multiplicador de daño de cada rebote respecto al rayo anterior.");
            ChainOnWorldHit = c.Bind("1. Primary - Chain Bolt", "ArcsOnWorldHit", false,
                "Si el proyectil pega en el piso/pared sin tocar a nadie con el splash, ¿lanza igual los rayos a los enemigos cercanos?");
            ChainSplashRadius = c.Bind("1. Primary - Chain Bolt", "SplashRadius", 3f,
                "Radio (m) del splash pequeño del impacto (facilita acertar). Todos los alcanzados reciben el daño del impacto; los rayos salen del más cercano al punto de impacto. 0 = sin splash.");
            ChainCastDuration = c.Bind("1. Primary - Chain Bolt", "CastDuration", 0.35f,
                "(Solo estados propios) duración de la animación de disparo.");

            // === 1b. Frost Bolt (primary nueva, no reemplaza a nada) ===
            FrostBoltEnabled = c.Bind("1b. Primary - Frost Bolt", "Enabled", true,
                "Agrega Frost Bolt como tercera primaria (no reemplaza nada): ráfaga de hielo que aplica Frostbite.");
            // Bound between Chain Bolt and Fireball, although its fields are declared after Frost
            // Pillar. The order of the Bind calls, not of the declarations, sets the order in
            // which entries are registered.
            FrostBoltUseVanillaState = c.Bind("1b. Primary - Frost Bolt", "UseVanillaState", false,
                "true = hereda del estado de Plasma Bolt (animación exacta, pero en algunas versiones ignora el proyectil nuestro). " +
                "false = estado propio que dispara nuestro proyectil directamente.");
            FrostBoltDamage = c.Bind("1b. Primary - Frost Bolt", "DamagePerBolt", 2f,
                "Daño por bolt (2.0 = 200%). Flame Bolt vanilla: 2.8 con 4 cargas.");
            FrostBoltCharges = c.Bind("1b. Primary - Frost Bolt", "Charges", 5,
                "Cargas máximas (Flame Bolt vanilla: 4).");
            FrostBoltSpeed = c.Bind("1b. Primary - Frost Bolt", "ProjectileSpeed", 0f,
                "Velocidad del proyectil (m/s). 0 = la del bolt vanilla en que se basa.");
            FrostBoltSplashRadius = c.Bind("1b. Primary - Frost Bolt", "SplashRadius", 1.5f,
                "Radio (m) del impacto.");
            FrostBoltVisualScale = c.Bind("1b. Primary - Frost Bolt", "IceSpearVisualScale", 0.4f,
                "Tamaño del visual respecto a la Nano-Spear vanilla (0.4 = 40%).");
            FrostbiteDuration = c.Bind("1b. Primary - Frost Bolt", "FrostbiteStackDuration", 4f,
                "Segundos que dura CADA stack de Frostbite (cada uno con su propio reloj; los nuevos no refrescan los viejos).");
            FrostbiteStacksToShatter = c.Bind("1b. Primary - Frost Bolt", "StacksToShatter", 5,
                "Stacks necesarios para el quiebre.");
            FrostbiteShatterFreeze = c.Bind("1b. Primary - Frost Bolt", "ShatterFreezeDuration", 2f,
                "Segundos congelado al quebrarse (enemigos no congelables reciben Slow 80% ese tiempo). 0 = sin congelar.");
            FrostbiteShatterDamage = c.Bind("1b. Primary - Frost Bolt", "ShatterDamage", 1.5f,
                "Daño del estallido de escarcha al quebrarse (1.5 = 150%).");
            FrostbiteShatterRadius = c.Bind("1b. Primary - Frost Bolt", "ShatterRadius", 2.5f,
                "Radio (m) del estallido al quebrarse. 0 = sin estallido.");

            // === 2. Fireball ===
            FireballEnabled = c.Bind("2. Secondary - Fireball", "Enabled", true,
                "Agrega Fireball como nueva secundaria (no reemplaza nada).");
            FireballCooldown = c.Bind("2. Secondary - Fireball", "Cooldown", 5f,
                "Cooldown (s). Nano-Bomb/Nano-Spear usan 5.");
            FireballChargeTime = c.Bind("2. Secondary - Fireball", "ChargeTime", 2f,
                "Segundos para carga completa (se divide entre attack speed).");
            FireballMaxHoldTime = c.Bind("2. Secondary - Fireball", "MaxHoldTime", 6f,
                "Si la mantienes cargada más de esto, se dispara sola.");
            FireballMinDamage = c.Bind("2. Secondary - Fireball", "MinDamage", 3.5f,
                "Daño sin carga (3.5 = 350%).");
            FireballMaxDamage = c.Bind("2. Secondary - Fireball", "MaxDamage", 16f,
                "Daño con carga completa (16.0 = 1600%).");
            FireballBlastRadius = c.Bind("2. Secondary - Fireball", "BlastRadius", 7f,
                "Radio (m) de la explosión de impacto.");
            FireballSpeed = c.Bind("2. Secondary - Fireball", "ProjectileSpeed", 90f,
                "Velocidad del proyectil (m/s). Sin gravedad.");
            FireballLifetime = c.Bind("2. Secondary - Fireball", "ProjectileLifetime", 4f,
                "Vida máxima del proyectil (s).");
            FireballBaseProjectile = c.Bind("2. Secondary - Fireball", "BaseProjectile", "ElderLemurian",
                "Proyectil base para el visual: ElderLemurian (bola de fuego grande), Lemurian (bola pequeña) o FlameBolt (el de Artificer).");
            FireballVisualScale = c.Bind("2. Secondary - Fireball", "VisualScale", 1.4f,
                "Escala visual del proyectil respecto al proyectil base (con FlameBolt se multiplica x3 automáticamente).");
            FireballGravity = c.Bind("2. Secondary - Fireball", "GravityScale", 0.25f,
                "Caída del proyectil como fracción de la gravedad normal (0 = recta; 0.25 = arco leve; 0.5 = mortero).");
            FireballMinChargeScale = c.Bind("2. Secondary - Fireball", "MinChargeSizeMultiplier", 0.6f,
                "Tamaño de la bola sin carga (multiplica a VisualScale).");
            FireballMaxChargeScale = c.Bind("2. Secondary - Fireball", "MaxChargeSizeMultiplier", 1.3f,
                "Tamaño de la bola con carga completa (multiplica a VisualScale).");
            FireballRecoil = c.Bind("2. Secondary - Fireball", "RecoilSpeed", 9f,
                "Velocidad (m/s) con la que te empuja hacia atrás al lanzar con carga completa (escala con la carga).");
            FireballScreenShake = c.Bind("2. Secondary - Fireball", "ScreenShake", true,
                "Temblor de pantalla al lanzar y al impactar.");
            FirePatchVisualScale = c.Bind("2. Secondary - Fireball", "FirePatchVisualScale", 1f,
                "Multiplicador del tamaño del visual del charco de fuego.");
            FirePatchEnabled = c.Bind("2. Secondary - Fireball", "FirePatchEnabled", true,
                "Deja una zona ardiendo donde impacta.");
            FirePatchRadius = c.Bind("2. Secondary - Fireball", "FirePatchRadius", 6f,
                "Radio (m) de la zona de fuego sin carga.");
            FirePatchMaxChargeRadiusMult = c.Bind("2. Secondary - Fireball", "FirePatchMaxChargeRadiusMult", 1.5f,
                "Multiplicador del radio de la zona con carga completa (1.5 = 50% más grande).");
            FireballDirectHitEmber = c.Bind("2. Secondary - Fireball", "DirectHitAppliesEmber", true,
                "El enemigo que recibe el golpe directo de la bola queda con Ember. La explosión y la zona no lo aplican.");
            FirePatchDuration = c.Bind("2. Secondary - Fireball", "FirePatchDuration", 5f,
                "Duración (s) de la zona de fuego.");
            FirePatchTickInterval = c.Bind("2. Secondary - Fireball", "FirePatchTickInterval", 0.5f,
                "Cada cuántos segundos hace daño la zona.");
            FirePatchTickDamage = c.Bind("2. Secondary - Fireball", "FirePatchTickDamage", 0.5f,
                "Daño por tick de la zona con carga completa (0.5 = 50% daño base; con carga mínima hace la mitad). Cada tick aplica Ignite.");
            FirePatchProcCoefficient = c.Bind("2. Secondary - Fireball", "FirePatchProcCoefficient", 0.3f,
                "Proc coefficient de cada tick de la zona.");

            // === 3. Tectonic Blast ===
            TectonicEnabled = c.Bind("3. Utility - Tectonic Blast", "Enabled", true,
                "Reimplementa Tectonic Blast con carga: tap = vanilla; cargado = más alcance y más impulso hacia atrás (solo en el aire).");
            TectonicChargeTime = c.Bind("3. Utility - Tectonic Blast", "ChargeTime", 1f,
                "Segundos para carga completa.");
            TectonicAutoFire = c.Bind("3. Utility - Tectonic Blast", "AutoFireAtFullCharge", true,
                "Dispara sola al llegar a carga completa.");
            TectonicShardCount = c.Bind("3. Utility - Tectonic Blast", "ShardCount", 8,
                "Número de fragmentos (vanilla 8).");
            TectonicShardDamage = c.Bind("3. Utility - Tectonic Blast", "ShardDamage", 1f,
                "Daño por fragmento (vanilla 1.0 = 100%).");
            TectonicSpreadAngle = c.Bind("3. Utility - Tectonic Blast", "SpreadAngle", 18f,
                "Medio ángulo horizontal del abanico (grados). Cada fragmento además recibe un jitter aleatorio.");
            TectonicVerticalSpread = c.Bind("3. Utility - Tectonic Blast", "VerticalSpread", 7f,
                "Medio ángulo vertical aleatorio (grados).");
            TectonicUseVanillaShard = c.Bind("3. Utility - Tectonic Blast", "UseVanillaShardPrefab", true,
                "Usa el proyectil de fragmento del Tectonic Blast vanilla (leído de tu juego). Si no se encuentra, usa un respaldo.");
            TectonicShardSpeed = c.Bind("3. Utility - Tectonic Blast", "ShardSpeed", 70f,
                "Velocidad base de los fragmentos (m/s).");
            TectonicBaseRange = c.Bind("3. Utility - Tectonic Blast", "BaseRange", 30f,
                "Alcance (m) sin carga.");
            TectonicMaxRangeMult = c.Bind("3. Utility - Tectonic Blast", "MaxRangeMultiplier", 2f,
                "Multiplicador de alcance con carga completa.");
            TectonicShardBlastRadius = c.Bind("3. Utility - Tectonic Blast", "ShardBlastRadius", 1.5f,
                "Radio (m) de la mini-explosión de cada fragmento.");
            TectonicShardForce = c.Bind("3. Utility - Tectonic Blast", "ShardKnockback", 300f,
                "Fuerza de empuje a enemigos por fragmento.");
            TectonicBaseSelfForce = c.Bind("3. Utility - Tectonic Blast", "BaseSelfKnockback", 18f,
                "Velocidad (m/s) con la que te empuja hacia atrás sin carga (en tierra y aire).");
            TectonicChargedSelfForce = c.Bind("3. Utility - Tectonic Blast", "ChargedBonusSelfKnockback", 26f,
                "Velocidad extra (m/s) con carga completa. SOLO se aplica si estás en el aire.");
            TectonicGroundedMinUpward = c.Bind("3. Utility - Tectonic Blast", "GroundedMinUpwardSpeed", 7f,
                "Si estás en el piso, mínimo de velocidad vertical para despegar.");
            OilDuration = c.Bind("3. Utility - Tectonic Blast", "OilDuration", 6f,
                "Duración (s) del debuff Oil aplicado por los fragmentos.");
            OilBuffName = c.Bind("3. Utility - Tectonic Blast", "OilBuffInternalName", "bdOiled",
                "Nombre interno del BuffDef de Oil de CHEF. Si no se encuentra, el mod busca cualquier buff cuyo nombre contenga 'oil'.");
            TectonicFallbackCooldown = c.Bind("3. Utility - Tectonic Blast", "FallbackCooldown", 12f,
                "Cooldown usado SOLO si el mod no encuentra la Tectonic Blast vanilla y tiene que crear la skill desde cero.");

            // === 4. Frost Pillar ===
            PillarEnabled = c.Bind("4. Utility - Frost Pillar", "Enabled", true,
                "Rework de Snapfreeze: un solo pilar grande que explota al salir y deja una zona de nieve.");
            PillarRange = c.Bind("4. Utility - Frost Pillar", "Range", 45f,
                "Alcance máximo (m) para colocar el pilar donde apuntas.");
            PillarCastDelay = c.Bind("4. Utility - Frost Pillar", "CastDelay", 0.2f,
                "Retardo (s) desde que presionas hasta que sale el pilar.");
            PillarCastDuration = c.Bind("4. Utility - Frost Pillar", "CastDuration", 0.6f,
                "Duración total de la animación (s).");
            PillarChargeTime = c.Bind("4. Utility - Frost Pillar", "ChargeTime", 1.5f,
                "Segundos para carga completa (se divide entre attack speed). Tap = pilar y tormenta mínimos.");
            PillarMaxHoldTime = c.Bind("4. Utility - Frost Pillar", "MaxHoldTime", 5f,
                "Si mantienes más de esto, se dispara sola.");
            PillarScaleMin = c.Bind("4. Utility - Frost Pillar", "PillarScaleMin", 3.5f,
                "Escala del pilar central sin carga (respecto a un pilar normal de Snapfreeze).");
            PillarScaleMax = c.Bind("4. Utility - Frost Pillar", "PillarScaleMax", 6f,
                "Escala del pilar central con carga completa.");
            PillarDuration = c.Bind("4. Utility - Frost Pillar", "PillarDuration", 8f,
                "Segundos que vive el pilar (es sólido: bloquea).");
            PillarBurstDamage = c.Bind("4. Utility - Frost Pillar", "BurstDamage", 3f,
                "Daño de la explosión al emerger sin carga (3.0 = 300%). Congela como Snapfreeze.");
            PillarBurstDamageMax = c.Bind("4. Utility - Frost Pillar", "BurstDamageMax", 5f,
                "Daño de la explosión al emerger con carga completa (5.0 = 500%).");
            PillarBurstRadius = c.Bind("4. Utility - Frost Pillar", "BurstRadius", 7f,
                "Radio (m) de la explosión al emerger sin carga; con carga completa usa el radio de la tormenta.");
            PillarBurstEffectScale = c.Bind("4. Utility - Frost Pillar", "BurstEffectScale", 2.5f,
                "Tamaño fijo del efecto visual de la explosión (antes escalaba con el radio y tapaba todo).");
            SnowRingPillars = c.Bind("4. Utility - Frost Pillar", "RingPillars", 6,
                "Pilares de hielo (sin daño, sólidos) alrededor del borde de la zona (0 = ninguno).");
            SnowRingPillarScale = c.Bind("4. Utility - Frost Pillar", "RingPillarScale", 0.6f,
                "Escala de los pilares del anillo respecto a un pilar normal de Snapfreeze.");
            SnowVisualScale = c.Bind("4. Utility - Frost Pillar", "AuraVisualScale", 1f,
                "Multiplicador del tamaño de la esfera de escarcha respecto al radio real de la zona (1.0 = coincide exactamente).");
            PillarEffectZUp = c.Bind("4. Utility - Frost Pillar", "PillarEffectZUp", true,
                "Orientación del efecto de explosión del pilar. true = eje Z hacia arriba.");
            SnowRadius = c.Bind("4. Utility - Frost Pillar", "SnowRadius", 8f,
                "Radio (m) de la tormenta sin carga.");
            SnowRadiusMax = c.Bind("4. Utility - Frost Pillar", "SnowRadiusMax", 14f,
                "Radio (m) de la tormenta con carga completa.");
            SnowDuration = c.Bind("4. Utility - Frost Pillar", "SnowDuration", 8f,
                "Duración (s) de la zona de nieve.");
            SnowTickInterval = c.Bind("4. Utility - Frost Pillar", "SnowTickInterval", 0.5f,
                "Cada cuántos segundos hace daño la zona.");
            SnowTickDamage = c.Bind("4. Utility - Frost Pillar", "SnowTickDamage", 0.25f,
                "Daño por tick (0.25 = 25% daño base; poco, como pediste).");
            SnowSlowAfter = c.Bind("4. Utility - Frost Pillar", "SlowAfterSeconds", 1f,
                "Tras estar este tiempo dentro, el enemigo se ralentiza (Slow 60%).");
            SnowFreezeAfter = c.Bind("4. Utility - Frost Pillar", "FreezeAfterSeconds", 2.5f,
                "Tras estar este tiempo dentro, el enemigo se congela.");
            SnowFreezeDuration = c.Bind("4. Utility - Frost Pillar", "FreezeDuration", 2f,
                "Duración (s) del congelamiento.");
            SnowRefreezeCooldown = c.Bind("4. Utility - Frost Pillar", "RefreezeCooldown", 3f,
                "Tiempo (s) tras descongelarse antes de poder volver a congelarse en la zona.");

            // === 5. Flamethrower ===
            FlameEnabled = c.Bind("5. Special - Flamethrower", "Enabled", true,
                "Más alcance, 1800% total y aplica Ember (fuego permanente que explota al morir).");
            FlameRange = c.Bind("5. Special - Flamethrower", "Range", 32f,
                "Alcance (m). Vanilla ≈ 20.");
            FlameTotalDamage = c.Bind("5. Special - Flamethrower", "TotalDamage", 22f,
                "Daño total del canal (vanilla 20 = 2000%).");
            FlameRadius = c.Bind("5. Special - Flamethrower", "Radius", 0f,
                "Grosor del cono. 0 = dejar el vanilla.");
            FlameAgile = c.Bind("5. Special - Flamethrower", "Agile", true,
                "Se puede correr (sprint) mientras lanzas fuego.");
            FlameAirThrust = c.Bind("5. Special - Flamethrower", "AirThrust", 12f,
                "Empuje (m/s² a attack speed 1.0) en dirección contraria a donde apuntas mientras lanzas fuego EN EL AIRE. Escala con attack speed: con mucho attack speed, apuntar al piso te hace volar. 0 = desactivado.");
            FlameMaxThrustSpeed = c.Bind("5. Special - Flamethrower", "AirThrustMaxSpeed", 35f,
                "Velocidad máxima (m/s) que puede darte el empuje.");
            EmberTickInterval = c.Bind("5. Special - Flamethrower", "EmberTickInterval", 0.5f,
                "Cada cuántos segundos hace daño Ember.");
            EmberTickDamage = c.Bind("5. Special - Flamethrower", "EmberTickDamage", 0.45f,
                "Daño por tick de Ember (0.45 cada 0.5s = 90% daño base/s). No stackea, no expira.");
            EmberExplosionDamage = c.Bind("5. Special - Flamethrower", "DeathExplosionDamage", 2.5f,
                "Daño de la explosión tipo Gasolina al morir un enemigo con Ember (2.5 = 250%).");
            EmberExplosionRadius = c.Bind("5. Special - Flamethrower", "DeathExplosionRadius", 12f,
                "Radio (m) de la explosión (Gasolina = 12m). Aplica Ignite a los alcanzados.");
            EmberExplosionProc = c.Bind("5. Special - Flamethrower", "DeathExplosionProcCoefficient", 0.5f,
                "Proc coefficient de la explosión.");
            EmberExplosionSpreadsEmber = c.Bind("5. Special - Flamethrower", "DeathExplosionSpreadsEmber", false,
                "Si true, la explosión también contagia Ember (reacción en cadena infinita; muy fuerte).");
            EmberVisual = c.Bind("5. Special - Flamethrower", "EmberVisual", true,
                "Muestra partículas de brasas en los enemigos con Ember.");

            // === 6. Ion Glide ===
            IonEnabled = c.Bind("6. Special - Ion Glide", "Enabled", false,
                "Rework de Ion Surge (experimental): te lanza hacia donde miras y planeas tipo élitros; explosión al despegar y al aterrizar. Desactivado por defecto: deja Ion Surge vanilla.");
            IonLaunchSpeed = c.Bind("6. Special - Ion Glide", "LaunchSpeed", 42f, "Velocidad inicial (m/s) hacia donde apuntas.");
            IonMinLaunchUpward = c.Bind("6. Special - Ion Glide", "MinLaunchUpward", 0.25f,
                "Componente vertical mínima de la dirección de lanzamiento (0 = puedes lanzarte horizontal; 1 = siempre vertical).");
            IonBlastDamage = c.Bind("6. Special - Ion Glide", "BlastDamage", 4.5f, "Daño de CADA explosión (despegue y aterrizaje). 4.5 = 450%.");
            IonBlastRadius = c.Bind("6. Special - Ion Glide", "BlastRadius", 8f, "Radio (m) de las explosiones.");
            IonBlastStuns = c.Bind("6. Special - Ion Glide", "BlastStuns", true, "Las explosiones aturden (como Ion Surge vanilla).");
            IonGlideMaxTime = c.Bind("6. Special - Ion Glide", "MaxGlideTime", 5f, "Tiempo máximo (s) planeando; después caes.");
            IonGravityScale = c.Bind("6. Special - Ion Glide", "GravityScale", 0.35f,
                "Fracción de la gravedad que te afecta mientras planeas (0 = vuelo libre; 1 = caes como siempre). Picar la compensa.");
            IonDrag = c.Bind("6. Special - Ion Glide", "Drag", 1.5f, "Pérdida de velocidad por segundo (m/s²) mientras planeas en horizontal.");
            IonDiveAccel = c.Bind("6. Special - Ion Glide", "DiveAcceleration", 10f, "Aceleración (m/s²) al mirar hacia abajo (picar).");
            IonClimbPenalty = c.Bind("6. Special - Ion Glide", "ClimbPenalty", 5f, "Pérdida extra de velocidad (m/s²) al mirar hacia arriba (subir).");
            IonMaxSpeed = c.Bind("6. Special - Ion Glide", "MaxSpeed", 75f, "Velocidad máxima planeando.");
            IonMinSpeed = c.Bind("6. Special - Ion Glide", "MinSpeed", 6f, "Si bajas de esta velocidad pierdes el impulso y caes (conservando la velocidad que llevabas).");
            IonSteerRate = c.Bind("6. Special - Ion Glide", "SteerRate", 3.5f, "Qué tan rápido gira la trayectoria hacia donde miras (mayor = más ágil).");
            IonJumpCancels = c.Bind("6. Special - Ion Glide", "JumpCancelsGlide", false,
                "Presionar salto durante el planeo corta el impulso. OJO: si juegas Artificer manteniendo salto para flotar, déjalo en false.");
            IonSpecialCancels = c.Bind("6. Special - Ion Glide", "SpecialKeyCancelsGlide", true,
                "Volver a presionar la tecla de especial durante el planeo corta el impulso y caes.");
            IonIgnoreFallDamage = c.Bind("6. Special - Ion Glide", "IgnoreFallDamage", true,
                "Sin daño de caída al aterrizar del planeo (Ion Surge vanilla sí te lo hace).");
            IonTiltAngle = c.Bind("6. Special - Ion Glide", "TiltAngle", 65f,
                "Grados que se inclina el modelo hacia adelante mientras planea (0 = sin inclinar; negativo si te sale al revés).");

            // Must stay after the last Bind. The reset walks only the entries the file holds at
            // this moment, so anything bound later keeps its stored value across an update.
            MigrateOnUpdate(c);
        }

        // --- Migración del archivo de config al actualizar el mod ---
        // Al cambiar de versión: o forzamos los valores por defecto del mod
        // (KeepCustomValuesOnUpdate = false) o dejamos los del archivo (true).
        private static void MigrateOnUpdate(ConfigFile c)
        {
            // The version this code expects in the file; changing this string is what makes
            // existing files migrate. A changed default without a changed string leaves existing
            // files on their stored value, because Bind prefers what the file holds.
            string current = "1.3.0";
            // Matching versions return before anything is touched, so hand edits made after a
            // migration persist on later launches.
            if (ConfigVersion.Value == current) return; // misma versión: no tocar nada

            // With save-on-set off, the assignments below write nothing until the single Save
            // call; the previous setting is kept so finally can restore it.
            bool wasSaving = c.SaveOnConfigSet;
            c.SaveOnConfigSet = false;
            try
            {
                // Counts only entries whose value actually changes, for the log message.
                int reset = 0;
                // When KeepCustomValues is true this block is skipped, but the orphan cleanup,
                // version update and save below still run.
                if (!KeepCustomValues.Value)
                {
                    // snapshot de las entradas antes de forzarlas a su valor por defecto
                    var entries = new List<ConfigEntryBase>();
                    // Enumerating the ConfigFile yields definition and entry pairs. Copying the
                    // entries first keeps the assignments out of the file's own enumeration. The
                    // copy holds every entry bound to this file so far, not only this class's.
                    foreach (var kv in c) entries.Add(kv.Value);
                    foreach (var ce in entries)
                    {
                        // Skips the two bookkeeping entries. Resetting KeepCustomValues would undo
                        // the very choice being honoured, and the log below reads it again; the
                        // version is overwritten below anyway.
                        if (ce == null || ReferenceEquals(ce, KeepCustomValues) || ReferenceEquals(ce, ConfigVersion)) continue;
                        // Compares boxed values by object equality. Example: a player who set the
                        // Chain Bolt Damage to 4 and the Fireball Cooldown to 3 counts 2 here, and
                        // both return to 2.8 and 5.
                        if (!Equals(ce.BoxedValue, ce.DefaultValue)) reset++;
                        // Assigned even when the values are equal; with save-on-set off this
                        // changes only the in-memory value.
                        ce.BoxedValue = ce.DefaultValue;
                    }
                }
                // limpiar registros huérfanos de configs anteriores
                if (typeof(ConfigFile).GetProperty("OrphanedEntries", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                        ?.GetValue(c) is IDictionary orphans) orphans.Clear();

                // A null or empty stored version is reported generically in the log rather than
                // shown as is.
                string wasVer = string.IsNullOrEmpty(ConfigVersion.Value) ? "una versión anterior" : ConfigVersion.Value;
                // Set before Save so the new version goes out in the same write, and the next
                // launch takes the early return.
                ConfigVersion.Value = current;
                // The reflection step above looks up a property named OrphanedEntries on
                // ConfigFile, public or not. If its value is an IDictionary it is cleared, so
                // stored values for keys no longer bound are not written back. If the property is
                // missing, the step is skipped without error. This Save then writes everything
                // once.
                c.Save();
                // Reports either that values were kept or how many were reset, using the count
                // from the loop.
                Log.Info(KeepCustomValues.Value
                    ? $"Config: actualizado de {wasVer} a {current}; se conservaron tus valores (KeepCustomValuesOnUpdate=true)."
                    : $"Config: actualizado de {wasVer} a {current}; {reset} valores volvieron a los del mod.");
            }
            finally
            {
                // Restored in finally, so an exception during the reset or the save does not leave
                // the file with save-on-set disabled.
                c.SaveOnConfigSet = wasSaving;
            }
        }
    }
}
