// The start: does the loader's and the game's part with the real classes, and no more.
// Usage: dotnet run --project example -- [config folder] [uses]
using System;
using System.IO;
using System.Linq;
using BepInEx;
using EntityStates;
using EntityStates.ScavMonster;
using PlayableScavenger;
using RoR2;
using UnityEngine;

// The loader: sets the config folder, then loads the plugin, which runs its Awake.
Paths.ConfigPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config"));
Directory.CreateDirectory(Paths.ConfigPath);
new GameObject("BepInEx_Manager").AddComponent<MainPlugin>();
Console.WriteLine($"config: {Paths.ConfigPath}");

// The game: its language, then what it shows of the new survivor.
RoR2.Language.Init();
var survivor = ContentManager.survivorDefs.Last();
var body = survivor.bodyPrefab.GetComponent<CharacterBody>();
var skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
Console.WriteLine($"survivor: {RoR2.Language.GetString(survivor.cachedName)}");
Console.WriteLine($"outro: {RoR2.Language.GetString(survivor.outroFlavorToken)}");
Console.WriteLine($"failure: {RoR2.Language.GetString(survivor.mainEndingEscapeFailureFlavorToken)}");
Console.WriteLine($"lore: {RoR2.Language.GetString("DRAGONSCAVENGER_LORE")}");
Console.WriteLine($"body: {survivor.bodyPrefab.name}: max health {body.baseMaxHealth}, regen {body.baseRegen}, damage {body.baseDamage}, " +
    $"attack speed {body.baseAttackSpeed}, armor {body.baseArmor}, move speed {body.baseMoveSpeed}, jumps {body.baseJumpCount}");
foreach (var skill in new[] { skills.primary, skills.secondary, skills.utility })
{
    Console.WriteLine($"skill: {RoR2.Language.GetString(skill.skillFamily.defaultSkillDef.skillNameToken)}");
}
Console.WriteLine($"master: {ContentManager.masterPrefabs.Last().GetComponent<CharacterMaster>().bodyPrefab.name}");

// A run: the survivor spawns and uses its utility skill on its "Body" state machine.
new GameObject("Run").AddComponent<Run>();
var spawned = UnityEngine.Object.Instantiate(survivor.bodyPrefab);
var machine = spawned.GetComponent<EntityStateMachine>();
var utility = spawned.GetComponent<SkillLocator>().utility.skillFamily.defaultSkillDef;
int uses = args.Length > 1 ? int.Parse(args[1]) : 3;
for (int use = 0; use < uses; use++)
{
    machine.SetNextState((EntityState)Activator.CreateInstance(utility.activationState.stateType));
    machine.FixedUpdate();
    var sit = machine.state;
    while (!(machine.state is FindItem))
    {
        machine.FixedUpdate();
    }
    var search = (FindItem)machine.state;
    var item = ItemCatalog.GetItemDef(PickupCatalog.GetPickupDef(search.dropPickup).itemIndex);
    var shown = ItemCatalog.GetItemDef(PickupCatalog.GetPickupDef(search.pickupDisplay.pickupIndex).itemIndex);
    Console.WriteLine($"use {use + 1}: sat {sit.fixedAge:0.0} s, found {item.name} ({item.tier}), grants {search.itemsToGrant}, display shows {shown.name}");
}
