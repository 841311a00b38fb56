// The host's part for the Artificer Rework plug-in: what the BepInEx loader and the game do around
// it, and nothing more. It loads the plug-in, lets the game load, builds a small stage with the
// player's Artificer and some enemies, plays the pressed skill and prints what happened.
//
//   dotnet run --project example -- [--config DIR] [--skill SLOT=SkillDefName]... [--level L]
//       [--enemy x,y,z[:hp[:BodyName]]]... [--aim x,y,z] [--press SLOT] [--hold S] [--jump-at S]
//       [--press-again-at S] [--seconds N] [--families LANG] [--at x,y,z] [--sprint-at S]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ArtificerRework;
using BepInEx;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

internal static class Program
{
    /// <summary>
    /// Every number in the options is parsed, and every damage amount printed, with the invariant
    /// culture, so "1.5" means one and a half whatever the machine's locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private static int Main(string[] args)
    {
        // Arguments are read as key/value pairs. A key given twice keeps both values in order,
        // which is how --skill and --enemy can be repeated. A trailing key with no value is
        // dropped.
        var opt = new Dictionary<string, List<string>>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (!opt.TryGetValue(args[i], out var list)) opt[args[i]] = list = new List<string>();
            list.Add(args[i + 1]);
        }
        // For single-valued options the last occurrence wins, so "--hold 0.2 --hold 0.5" gives
        // "0.5".
        string One(string key, string fallback) => opt.TryGetValue(key, out var v) ? v[^1] : fallback;
        // The fallback is turned into text and parsed again. Text that is not a number throws
        // FormatException.
        float Num(string key, float fallback) => float.Parse(One(key, fallback.ToString(Inv)), Inv);

        // 1. The loader: config folder, then the plug-in on its manager object.
        Paths.ConfigPath = One("--config", System.IO.Path.Combine("BepInEx", "config"));
        // The plug-in's manager object is created before the application object, so the plug-in
        // already exists when the game loads on the first step below.
        new GameObject("BepInEx_Manager").AddComponent<ArtificerReworkPlugin>();

        // 2. The game loading: catalogs, then RoR2Application.onLoad, on its first frame.
        new GameObject("Application").AddComponent<RoR2Application>();
        // A single fixed step runs the game's first frame, which loads the catalogs and raises
        // onLoad before any body is spawned.
        World.Run(Time.fixedDeltaTime);

        // 3. The stage: a floor on the world layer, the player's body, the enemies.
        var floor = new GameObject("Floor") { layer = LayerIndex.world.intVal };
        floor.AddComponent<BoxCollider>().size = new Vector3(500f, 1f, 500f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        // The Artificer is placed at --at, which defaults to the origin.
        var player = UnityEngine.Object.Instantiate(Load("RoR2/Base/Mage/MageBody.prefab"), Vec(One("--at", "0,0,0")), Quaternion.identity);
        var locator = player.GetComponent<SkillLocator>();
        // Each --skill is "SLOT=SkillDefName". A slot name other than primary, secondary or
        // utility selects special, and text without '=' throws on the index.
        foreach (var s in opt.GetValueOrDefault("--skill", new List<string>()))
        {
            var slot = Slot(locator, s.Split('=')[0]);
            var def = slot.skillFamily.variants.Select(v => v.skillDef).FirstOrDefault(d => d.skillName == s.Split('=')[1]);
            // The program exits with code 2 when the named skill is not a variant of that slot's
            // family.
            if (def == null) { Console.WriteLine("no such skill in " + s); return 2; }
            slot.SetBaseSkill(def);
        }
        // --families LANG: each family's variants, their state and machine, and their tokens in English and LANG.
        if (opt.ContainsKey("--families"))
            foreach (var fam in new[] { locator.primary, locator.secondary, locator.utility, locator.special }.Select(s => s.skillFamily))
            {
                Console.WriteLine($"family {fam.name}");
                foreach (var d in fam.variants.Select(v => v.skillDef))
                {
                    var state = d.activationState.stateType;
                    // "catalog" is true only when the state type has an index, since the index is
                    // -1 when the type is not registered. "agile" is true only when sprinting
                    // neither cancels the skill nor is cancelled by it.
                    Console.WriteLine($"  variant {d.skillName} state={state?.Name} catalog={EntityStateCatalog.GetStateIndex(state) >= 0} machine={d.activationStateMachineName} agile={!d.canceledFromSprinting && !d.cancelSprintingOnActivation}");
                    foreach (var token in new[] { d.skillNameToken, d.skillDescriptionToken }.Concat(d.keywordTokens))
                        Console.WriteLine($"    {token} en=\"{Language.GetString(token, "en")}\" {One("--families", "")}=\"{Language.GetString(token, One("--families", ""))}\"");
                }
            }
        var playerBody = player.GetComponent<CharacterBody>();
        // The body level defaults to 1.
        playerBody.level = Num("--level", 1f);

        var enemies = new List<CharacterBody>();
        foreach (var e in opt.GetValueOrDefault("--enemy", new List<string>()))
        {
            var parts = e.Split(':');
            // The prefab path drops the last four characters of the body name, for example
            // "BeetleBody" gives "RoR2/Base/Beetle/BeetleBody.prefab". The default body is
            // LemurianBody.
            var bodyName = parts.Length > 2 ? parts[2] : "LemurianBody";
            var enemy = UnityEngine.Object.Instantiate(Load($"RoR2/Base/{bodyName[..^4]}/{bodyName}.prefab"), Vec(parts[0]), Quaternion.identity);
            // Enemies are renamed Enemy1, Enemy2 and so on, in the order given, and the event
            // lines below use these names.
            enemy.name = "Enemy" + (enemies.Count + 1);
            var body = enemy.GetComponent<CharacterBody>();
            // Per-level health growth is set to zero so the given hp stays the maximum health at
            // any level.
            if (parts.Length > 1) { body.baseMaxHealth = float.Parse(parts[1], Inv); body.levelMaxHealth = 0f; }
            enemies.Add(body);
        }

        GlobalEventManager.onServerDamageDealt += r => Console.WriteLine(
            $"t={Time.time:0.00} damage victim={r.victimBody?.name} amount={r.damageDealt.ToString("0.##", Inv)} " +
            $"attacker={r.attacker?.name} inflictor={r.damageInfo.inflictor?.name} type={r.damageInfo.damageType} crit={r.damageInfo.crit}");
        GlobalEventManager.onCharacterDeathGlobal += r => Console.WriteLine($"t={Time.time:0.00} death victim={r.victimBody?.name}");

        // 4. The player: aim, press and hold, release, jump or press again; the world runs.
        var input = player.GetComponent<InputBankTest>();
        // The aim is normalised, so only its direction counts. It defaults to +z.
        input.aimDirection = Vec(One("--aim", "0,0,1")).normalized;
        // With no --press nothing is pushed. A slot name other than primary, secondary or utility
        // selects the fourth skill button.
        var pressed = opt.ContainsKey("--press") ? Button(input, One("--press", "primary")) : null;
        float hold = Num("--hold", 0.1f), seconds = Num("--seconds", 3f);
        float jumpAt = Num("--jump-at", -1f), againAt = Num("--press-again-at", -1f), sprintAt = Num("--sprint-at", -1f);
        // The button goes down before the first step, so the skill can start at t = 0.
        pressed?.PushState(true);
        string Buffs(CharacterBody b) => string.Join(", ", Enumerable.Range(0, BuffCatalog.buffCount)
            .Select(i => BuffCatalog.GetBuffDef((BuffIndex)i)).Where(d => b.GetBuffCount(d) > 0).Select(d => d.name + " x" + b.GetBuffCount(d)));
        string Status(CharacterBody b) => $"buffs=[{Buffs(b)}] frozen={b.GetComponent<SetStateOnHurt>().frozenTimer > 0f}";
        var shown = enemies.ToDictionary(b => b, Status);
        var shots = new Dictionary<Collider, string>();
        for (float t = 0f; t < seconds; t += Time.fixedDeltaTime)
        {
            // The previous step's t is below hold, so this is true on exactly one step and the
            // button is released once. For example, with a step of 0.02 and hold 0.1, the release
            // comes at the step where t first reaches 0.1.
            if (pressed != null && t >= hold && t - Time.fixedDeltaTime < hold) pressed.PushState(false);
            // The jump is pushed every step, so it is held for a 0.1 s window starting at jumpAt
            // and released afterwards.
            if (jumpAt >= 0f) input.jump.PushState(t >= jumpAt && t < jumpAt + 0.1f);
            // Sprint stays held from sprintAt until the end of the run.
            if (sprintAt >= 0f) input.sprint.PushState(t >= sprintAt);
            // The second press is held for 0.1 s. The else branch releases it on the single step
            // that follows that window.
            if (pressed != null && againAt >= 0f && t >= againAt && t < againAt + 0.1f) pressed.PushState(true);
            else if (pressed != null && againAt >= 0f && t >= againAt + 0.1f && t < againAt + 0.1f + Time.fixedDeltaTime) pressed.PushState(false);
            World.Run(Time.fixedDeltaTime);
            var motor = player.GetComponent<CharacterMotor>();
            // While the player moves faster than 0.1 units per second, the position is printed on
            // every tenth step.
            if (motor.velocity.sqrMagnitude > 0.01f && Mathf.RoundToInt(t / Time.fixedDeltaTime) % 10 == 0)
                Console.WriteLine($"t={Time.time:0.00} player pos={player.transform.position} vel={motor.velocity} grounded={motor.isGrounded}");
            // Enemies whose body has been destroyed are skipped. The assignment inside the string
            // stores the new status, so each change is printed once.
            foreach (var body in enemies.Where(b => b && Status(b) != shown[b]))
                Console.WriteLine($"t={Time.time:0.00} enemy {body.name} {shown[body] = Status(body)}");
            // A sphere of radius 1e5 around the origin stands in for the whole stage, catching
            // every collider on the projectile layer.
            var live = Physics.OverlapSphere(Vector3.zero, 1e5f, LayerIndex.projectile.mask);
            // Projectiles are tracked by collider. A new one is logged with its name once, and its
            // name is kept for the "gone" line.
            foreach (var c in live.Where(c => !shots.ContainsKey(c)))
                Console.WriteLine($"t={Time.time:0.00} projectile {shots[c] = c.gameObject.name} at {c.transform.position}");
            // ToList copies the keys first, because entries are removed from the dictionary inside
            // the loop.
            foreach (var c in shots.Keys.Where(c => !live.Contains(c)).ToList())
            {
                Console.WriteLine($"t={Time.time:0.00} projectile {shots[c]} gone");
                shots.Remove(c);
            }
        }

        // 5. What happened: the enemies' health, buffs and states; the player's place.
        foreach (var body in enemies)
        {
            if (!body) { Console.WriteLine($"enemy {body.name} dead"); continue; }
            var hurt = body.GetComponent<SetStateOnHurt>();
            Console.WriteLine($"enemy {body.name} health={body.healthComponent.health.ToString("0.##", Inv)}/{body.maxHealth.ToString("0.##", Inv)} " +
                $"buffs=[{Buffs(body)}] frozen={hurt.frozenTimer > 0f} stunned={hurt.stunTimer > 0f} " +
                $"fx=[{string.Join(", ", body.GetComponentsInChildren<ParticleSystem>().Select(p => p.name))}]");
        }
        Console.WriteLine($"player pos={player.transform.position} vel={player.GetComponent<CharacterMotor>().velocity} sprinting={playerBody.isSprinting}");
        return 0;
    }

    /// <summary>
    /// The asset load blocks until it completes.
    /// </summary>
    private static GameObject Load(string key) => Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();

    private static Vector3 Vec(string s)
    {
        // Exactly the first three comma-separated numbers are used. Extra numbers are ignored, and
        // fewer than three throw.
        var p = s.Split(',').Select(x => float.Parse(x, Inv)).ToArray();
        return new Vector3(p[0], p[1], p[2]);
    }

    /// <summary>
    /// Any slot name other than the first three maps to special.
    /// </summary>
    private static GenericSkill Slot(SkillLocator l, string slot) =>
        slot == "primary" ? l.primary : slot == "secondary" ? l.secondary : slot == "utility" ? l.utility : l.special;

    private static InputBankTest.ButtonState Button(InputBankTest i, string slot) =>
        slot == "primary" ? i.skill1 : slot == "secondary" ? i.skill2 : slot == "utility" ? i.skill3 : i.skill4;
}
