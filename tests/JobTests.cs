using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using EntityStates;
using EntityStates.ScavMonster;
using PlayableScavenger;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The plugin's statics, ContentManager's records, the hooks and the console outlive a test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests : IDisposable
{
    /// <summary>
    /// Each test gets its own empty folder, so a file written by one test is never read by another;
    /// Dispose deletes it.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("scavenger").FullName;
    private readonly StringWriter console = new StringWriter();
    private readonly TextWriter standardOutput = Console.Out;

    private string BlacklistFile => Path.Combine(folder, "PlayableScavenger-ItemBlacklist.json");
    private string ConfigFile => Path.Combine(folder, MainPlugin.MODUID + ".cfg");

    /// <summary>As the loader does: the config folder set, then the plugin added, which runs its Awake.</summary>
    private void Load(string blacklist = null, string config = null)
    {
        if (blacklist != null) File.WriteAllText(BlacklistFile, blacklist);
        if (config != null) File.WriteAllText(ConfigFile, config);
        // Awake reads the blacklist and the config from this folder, so it must be set before the
        // plugin is added.
        Paths.ConfigPath = folder;
        // The blacklist is static and outlives a test, so it is emptied here to hold only what
        // this load reads.
        MainPlugin.itemBlacklist.Clear();
        // Output is captured only while Awake runs, so the warnings asserted come from loading
        // alone.
        Console.SetOut(console);
        new GameObject("BepInEx_Manager").AddComponent<MainPlugin>();
        Console.SetOut(standardOutput);
    }

    /// <summary>
    /// An unknown name gives ItemIndex -1, which becomes PickupIndex.none.
    /// </summary>
    private static PickupIndex Pickup(string codeName) => PickupCatalog.FindPickupIndex(ItemCatalog.FindItemIndex(codeName));

    /// <summary>
    /// The chances are statics that one test changes; they are put back to their defaults so later
    /// tests roll as the plugin does.
    /// </summary>
    public void Dispose()
    {
        (FindItem.tier1Chance, FindItem.tier2Chance) = (79f, 98f);
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// A good file is used as it is; a missing or malformed one leaves the blacklist empty with a
    /// warning.
    /// </summary>
    [Theory]
    [InlineData("{\"itemCodeNames\":[{\"codeName\":\"Syringe\"},{\"codeName\":\"Bear\"}]}", "", "Syringe,Bear")]
    [InlineData(null, "[PlayableScavenger] blacklist config file not found! using defaults", "")]
    [InlineData("{oops", "[PlayableScavenger] blacklist config file malformed! using defaults", "")]
    public void Blacklist_IsReadElseTheDefaultIsUsedAndOnlyAMissingFileWritten(string file, string warning, string blacklisted)
    {
        Load(blacklist: file);
        Assert.Equal(warning, console.ToString().Trim());
        Assert.Equal(blacklisted, string.Join(",", MainPlugin.itemBlacklist));
        using var defaultBlacklist = new StreamReader(typeof(MainPlugin).Assembly.GetManifestResourceStream("PlayableScavenger.PlayableScavenger-ItemBlacklist.json"));
        // Only a missing file is replaced by the embedded default; a present file, even a
        // malformed one, stays as it was written.
        Assert.Equal(file ?? defaultBlacklist.ReadToEnd(), File.ReadAllText(BlacklistFile));
    }

    [Fact]
    public void Stats_AreAllBoundAndAnEditedOneBecomesTheBodysStat()
    {
        Load();
        // Each bound stat is a section whose next line is its value; 21 are expected.
        var sections = Regex.Matches(File.ReadAllText(ConfigFile), @"^\[(.+)\]\r?\nValue = ", RegexOptions.Multiline).Select(match => match.Groups[1].Value).ToList();
        Assert.Equal(21, sections.Count);
        // Every stat but the last is edited to its own value.
        File.WriteAllText(ConfigFile, string.Concat(sections.SkipLast(1).Select((section, i) => $"[{section}]\nValue = {i + 2}\n")));
        // The second load reads the edited file; the last stat, absent from it, keeps its default
        // of 1.
        Load();
        var body = MainPlugin.characterPrefab.GetComponent<CharacterBody>();
        for (int i = 0; i < sections.Count; i++)
        {
            // A section such as "Base Max Health" names the field baseMaxHealth.
            var field = char.ToLower(sections[i][0]) + sections[i].Substring(1).Replace(" ", "");
            Assert.Equal(i < sections.Count - 1 ? i + 2 : 1f, Convert.ToSingle(typeof(CharacterBody).GetField(field).GetValue(body)));
        }
        var health = MainPlugin.characterPrefab.GetComponent<HealthComponent>();
        // The body must start at full health and full shield.
        Assert.Equal((body.baseMaxHealth, body.baseMaxShield), (health.health, health.shield));
    }

    [Fact]
    public void Survivor_IsRegisteredFromClonesOfTheMonster()
    {
        Load();
        var body = ContentManager.bodyPrefabs.Last();
        var character = body.GetComponent<CharacterBody>();
        Assert.Equal("DragonScavengerBody", body.name);
        Assert.True(body.GetComponent<NetworkIdentity>().localPlayerAuthority && body.GetComponent<InteractionDriver>().highlightInteractor);
        Assert.Equal(CharacterBody.BodyFlags.ImmuneToExecutes, character.bodyFlags);
        Assert.Equal(14f, body.GetComponent<Interactor>().maxInteractionDistance);
        Assert.Equal("Play_gravekeeper_land", body.GetComponent<SfxLocator>().landingSound);
        // The lowercase path must give the same asset as the game's own path.
        Assert.Same(LegacyResourcesAPI.Load<Texture2D>("textures/bodyicons/scavbody"), character.portraitIcon);
        Assert.Same(LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/robocratepod"), character.preferredPodPrefab);

        var skills = body.GetComponent<SkillLocator>();
        var utility = skills.utility.skillFamily.defaultSkillDef;
        Assert.Equal(new[] { "Heavy Shotgun", "Thqwibs", "Scavenge Item" },
            new[] { skills.primary, skills.secondary, skills.utility }.Select(skill => RoR2.Language.GetString(skill.skillFamily.defaultSkillDef.skillNameToken)));
        Assert.Equal((typeof(UtilitySit), "Body"), (utility.activationState.stateType, utility.activationStateMachineName));
        Assert.Same(utility, ContentManager.skillDefs.Last());
        Assert.Same(skills.utility.skillFamily, ContentManager.skillFamilies.Last());
        // The monster's own utility must be unchanged, so the survivor's skills sit on a copy.
        var monster = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/ScavBody");
        Assert.Equal("SCAV_BODY_UTILITY_NAME", monster.GetComponent<SkillLocator>().utility.skillFamily.defaultSkillDef.skillNameToken);
        Assert.Contains(typeof(UtilitySit), ContentManager.entityStateTypes);
        Assert.Contains(typeof(Utility), ContentManager.entityStateTypes);

        var survivor = ContentManager.survivorDefs.Last();
        Assert.Same(body, survivor.bodyPrefab);
        Assert.Equal(new[] { "Scavenger", "..and so he left, seeking more loot.", "..and so he vanished, his valuable items forever lost." },
            new[] { survivor.cachedName, survivor.outroFlavorToken, survivor.mainEndingEscapeFailureFlavorToken }.Select(RoR2.Language.GetString));
        Assert.StartsWith("<style=cSub>", RoR2.Language.GetString(survivor.descriptionToken));
        var display = survivor.displayPrefab;
        Assert.Equal(0.25f, display.transform.localScale.x);
        Assert.NotNull(display.GetComponent<NetworkIdentity>());
        // Only the display loses its keywords, so it cannot share the body's materials.
        Assert.All(display.GetComponentInChildren<CharacterModel>().baseRendererInfos, info => Assert.Null(info.defaultMaterial.shaderKeywords));
        Assert.All(body.GetComponentInChildren<CharacterModel>().baseRendererInfos, info => Assert.NotNull(info.defaultMaterial.shaderKeywords));

        var master = ContentManager.masterPrefabs.Last();
        Assert.Equal("DragonScavengerMaster", master.name);
        Assert.Same(body, master.GetComponent<CharacterMaster>().bodyPrefab);
    }

    [Fact]
    public void Lore_IsTheMonstersAfterLanguageInit()
    {
        Load();
        RoR2.Language.Init();
        Assert.Equal(RoR2.Language.GetString("SCAV_BODY_LORE"), RoR2.Language.GetString("DRAGONSCAVENGER_LORE"));
    }

    [Fact]
    public void Pools_AreRebuiltAtEachRunStartLessTheBlacklist()
    {
        // NoSuchItem matches no item and must be skipped without failing the load.
        Load("{\"itemCodeNames\":[{\"codeName\":\"Bear\"},{\"codeName\":\"Feather\"},{\"codeName\":\"Clover\"},{\"codeName\":\"NoSuchItem\"}]}");
        new GameObject("Run").AddComponent<Run>();
        // A second run start must rebuild the pools from its own drop lists, not from those of the
        // first run.
        new GameObject("Run").AddComponent<Run>();
        var blacklisted = new[] { "Bear", "Feather", "Clover" }.Select(Pickup);
        // Order counts here: each pool is its drop list in order, less the blacklisted items.
        Assert.Equal(Run.instance.availableTier1DropList.Except(blacklisted), MainPlugin.tier1);
        Assert.Equal(Run.instance.availableTier2DropList.Except(blacklisted), MainPlugin.tier2);
        Assert.Equal(Run.instance.availableTier3DropList.Except(blacklisted), MainPlugin.tier3);
    }

    /// <summary>
    /// A chance of 99 takes that tier and -1 passes it over, so each case forces one tier and its
    /// item count.
    /// </summary>
    [Theory]
    [InlineData(99f, 99f, ItemTier.Tier1, 5)]
    [InlineData(-1f, 99f, ItemTier.Tier2, 2)]
    [InlineData(-1f, -1f, ItemTier.Tier3, 1)]
    public void ScavengeItem_SitsThenTakesAnItemOfTheRolledTier(float tier1Chance, float tier2Chance, ItemTier tier, int count)
    {
        // An attack speed of 2 halves the time the sit takes.
        Load(config: "[Base Attack Speed]\nValue = 2\n");
        new GameObject("Run").AddComponent<Run>();
        var body = UnityEngine.Object.Instantiate(ContentManager.survivorDefs.Last().bodyPrefab);
        var machine = body.GetComponent<EntityStateMachine>();
        (FindItem.tier1Chance, FindItem.tier2Chance) = (tier1Chance, tier2Chance);
        // The state is created from the utility skill's type, as the game does when the skill
        // fires.
        machine.SetNextState((EntityState)Activator.CreateInstance(body.GetComponent<SkillLocator>().utility.skillFamily.defaultSkillDef.activationState.stateType));
        int ticks = 0;
        for (; !(machine.state is Utility); ticks++)
        {
            machine.FixedUpdate();
        }
        // 1.9 s divided by the attack speed of 2, give or take the ticks that enter the states.
        Assert.InRange(ticks * Time.fixedDeltaTime, 0.95f, 1.05f);
        var search = (Utility)machine.state;
        // The tier's value picks its pool: Tier1 is 0.
        Assert.Contains(search.dropPickup, new[] { MainPlugin.tier1, MainPlugin.tier2, MainPlugin.tier3 }[(int)tier]);
        Assert.Equal(count, search.itemsToGrant);
        // The found item must also be shown on the body's pickup display.
        Assert.Equal(search.dropPickup, body.GetComponentInChildren<PickupDisplay>().pickupIndex);
    }
}
