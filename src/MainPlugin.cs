/*
 * Registers a playable scavenger survivor with the game at plugin load. Awake reads an item
 * blacklist from a JSON file beside the config file and binds one config entry per body stat. It
 * then runs the build steps in a fixed order. CreatePrefab clones the enemy scavenger body and
 * sets characterPrefab and characterColor, which RegisterCharacter and CreateDoppelganger read
 * afterwards. The static blacklist and tier lists are shared with Hook, which fills the tiers at
 * each run start, and with the Utility skill state, which draws from them.
 */
using BepInEx;
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace PlayableScavenger
{
    /// <summary>
    /// These attributes make BepInEx load this plugin after R2API and pull in the listed R2API
    /// submodules. The network flag requires every player in a game to have the mod at the same
    /// version.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]

    [BepInPlugin(MODUID, MODNAME, VERSION)]

    [R2APISubmoduleDependency(nameof(PrefabAPI), nameof(SoundAPI), nameof(LanguageAPI), nameof(LoadoutAPI), nameof(DamageAPI), nameof(RecalculateStatsAPI))]

    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]

    public class MainPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.Garterio.PlayableScavenger";
        public const string MODNAME = "PlayableScavenger";
        public const string VERSION = "1.1.0";

        public const string SURVIVORNAME = "DragonScavenger";

        public const string SURVIVORNAMEKEY = "DRAGONSCAVENGER";

        /// <summary>
        /// Body prefab built by CreatePrefab. It is static so the display clone, the survivor
        /// definition and the master clone all refer to the same object.
        /// </summary>
        public static GameObject characterPrefab;
        public GameObject characterDisplay;
        public GameObject doppelganger;

        /// <summary>
        /// Copied from the cloned body's color in CreatePrefab and reused as the survivor's primary
        /// color, so it only holds a value after CreatePrefab has run.
        /// </summary>
        public static Color characterColor;

        /// <summary>
        /// Config entries bound in Awake. CreatePrefab reads each Value once and copies it onto the
        /// body prefab, so changing an entry after load has no effect on the body until the game
        /// restarts.
        /// </summary>
        protected internal static ConfigEntry<int> baseJumpCount;

        protected internal static ConfigEntry<float> mainRootSpeed;

        protected internal static ConfigEntry<float> baseMaxHealth;
        protected internal static ConfigEntry<float> levelMaxHealth;

        protected internal static ConfigEntry<float> baseRegen;
        protected internal static ConfigEntry<float> levelRegen;

        protected internal static ConfigEntry<float> baseMaxShield;
        protected internal static ConfigEntry<float> levelMaxShield;

        protected internal static ConfigEntry<float> baseMoveSpeed;
        protected internal static ConfigEntry<float> levelMoveSpeed;

        protected internal static ConfigEntry<float> baseAcceleration;

        protected internal static ConfigEntry<float> baseJumpPower;
        protected internal static ConfigEntry<float> levelJumpPower;

        protected internal static ConfigEntry<float> baseDamage;
        protected internal static ConfigEntry<float> levelDamage;

        protected internal static ConfigEntry<float> baseAttackSpeed;
        protected internal static ConfigEntry<float> levelAttackSpeed;

        protected internal static ConfigEntry<float> baseCrit;
        protected internal static ConfigEntry<float> levelCrit;

        protected internal static ConfigEntry<float> baseArmor;
        protected internal static ConfigEntry<float> levelArmor;


        /// <summary>
        /// Item code names read from the blacklist JSON in Awake. Hook turns them into pickup
        /// indices at each run start.
        /// </summary>
        protected internal static List<string> itemBlacklist = new List<string>();

        /// <summary>
        /// Per-run pools of tier 1, 2 and 3 drops, refilled by Hook at each run start and drawn
        /// from by the Utility state.
        /// </summary>
        protected internal static List<PickupIndex> tier1 = new List<PickupIndex>();
        protected internal static List<PickupIndex> tier2 = new List<PickupIndex>();
        protected internal static List<PickupIndex> tier3 = new List<PickupIndex>();

        private void Awake()
        {
            // The blacklist file sits in the same folder as the BepInEx config file.
            var blacklistFile = Path.Combine(Path.GetDirectoryName(Config.ConfigFilePath), "PlayableScavenger-ItemBlacklist.json");
            var jsonContents = "";
            // There are three outcomes. A readable file is used as it is. A malformed file stays
            // on disk, but the embedded default is used. A missing file is replaced by writing the
            // embedded default out, so it can be edited for later launches.
            bool fileProblem = false;
            bool fileThere = true;

            if (File.Exists(blacklistFile))
            {
                jsonContents = File.ReadAllText(blacklistFile);
                try
                {
                    // This parse only checks that the text is valid; its result is discarded and
                    // the text is parsed again further down.
                    SimpleJSON.JSONNode.Parse(jsonContents);
                }
                catch
                {
                    UnityEngine.Debug.LogWarning("[PlayableScavenger] blacklist config file malformed! using defaults");
                    fileProblem = true;
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("[PlayableScavenger] blacklist config file not found! using defaults");
                fileProblem = true;
                fileThere = false;
            }

            if (fileProblem)
            {
                // The embedded default's resource name is the project's default namespace followed
                // by the file name, as usual for embedded resources.
                using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PlayableScavenger.PlayableScavenger-ItemBlacklist.json"))
                {
                    jsonContents = new StreamReader(resourceStream).ReadToEnd();
                }
                if (!fileThere)
                {
                    // Only a missing file is written. A malformed file is never overwritten, so
                    // the user's broken edit stays in place while the defaults apply.
                    File.WriteAllText(blacklistFile, jsonContents);
                }
            }

            var blacklistNode = SimpleJSON.JSONNode.Parse(jsonContents);


            // The expected shape is an object whose itemCodeNames array holds objects with a
            // codeName string; other keys in those objects are ignored.
            var itemsArray = blacklistNode["itemCodeNames"].AsArray;
            foreach (var item in itemsArray)
            {
                var itemCodeNameNode = (SimpleJSON.JSONNode)item;
                // The JSON node converts implicitly to its string value when added.
                itemBlacklist.Add(itemCodeNameNode["codeName"]);
            }




            // Each stat gets its own config section with a single key named Value; the literal is
            // the default written when no entry exists yet.
            baseJumpCount =         Config.Bind("Base Jump Count",      "Value", 1,     new ConfigDescription(""));

            mainRootSpeed =         Config.Bind("Main Root Speed",      "Value", 33f,   new ConfigDescription(""));

            // The game adds level values once per level beyond the first. With these defaults, max
            // health at level 3 is 3800 + 1140 × 2 = 6080.
            baseMaxHealth =         Config.Bind("Base Max Health",      "Value", 3800f,    new ConfigDescription(""));
            levelMaxHealth =        Config.Bind("Level Max Health",     "Value", 1140f,     new ConfigDescription(""));

            baseRegen =             Config.Bind("Base Regen",           "Value", 2f,    new ConfigDescription(""));
            levelRegen =            Config.Bind("Level Regen",          "Value", 0.4f,     new ConfigDescription(""));

            baseMaxShield =         Config.Bind("Base Max Shield",      "Value", 0f,    new ConfigDescription(""));
            levelMaxShield =        Config.Bind("Level Max Shield",     "Value", 0f,    new ConfigDescription(""));

            baseMoveSpeed =         Config.Bind("Base Move Speed",      "Value", 3f,    new ConfigDescription(""));
            levelMoveSpeed =        Config.Bind("Level Move Speed",     "Value", 0f,    new ConfigDescription(""));

            baseAcceleration =      Config.Bind("Base Acceleration",    "Value", 10f,    new ConfigDescription(""));

            baseJumpPower =         Config.Bind("Base Jump Power",      "Value", 20f,    new ConfigDescription(""));
            levelJumpPower =        Config.Bind("Level Jump Power",     "Value", 0f,    new ConfigDescription(""));

            baseDamage =            Config.Bind("Base Damage",          "Value", 4f,  new ConfigDescription(""));
            levelDamage =           Config.Bind("Level Damage",         "Value", 0.8f,   new ConfigDescription(""));

            baseAttackSpeed =       Config.Bind("Base Attack Speed",    "Value", 1f,    new ConfigDescription(""));
            levelAttackSpeed =      Config.Bind("Level Attack Speed",   "Value", 1f,    new ConfigDescription(""));

            baseCrit =              Config.Bind("Base Crit",            "Value", 0f,    new ConfigDescription(""));
            levelCrit =             Config.Bind("Level Crit",           "Value", 0f,    new ConfigDescription(""));

            baseArmor =             Config.Bind("Base Armor",           "Value", 20f,    new ConfigDescription(""));
            levelArmor =            Config.Bind("Level Armor",          "Value", 1f,    new ConfigDescription(""));

            // Build order matters: RegisterCharacter and CreateDoppelganger read characterPrefab
            // and characterColor, which only CreatePrefab sets.
            CreatePrefab();

            RegisterStates();

            RegisterCharacter();

            CreateDoppelganger();

            // Hooks are installed last, after the blacklist has been filled, because the run-start
            // handler reads it.
            Hook.Hooks();
        }

        /// <summary>
        /// Clones the enemy scavenger body under a new name with networking on and overwrites its
        /// stats from config. It also swaps its utility skill for the item-scavenging skill,
        /// registers the body and sets characterColor.
        /// </summary>
        internal static void CreatePrefab()
        {
            characterPrefab = RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/ScavBody").InstantiateClone("DragonScavengerBody", true);
            // In the networking layer, localPlayerAuthority gives the owning client authority over
            // the object, which a player-controlled body needs.
            characterPrefab.GetComponent<NetworkIdentity>().localPlayerAuthority = true;

            CharacterBody bodyComponent = characterPrefab.GetComponent<CharacterBody>();
            bodyComponent.name = "DragonScavengerBody";
            // This assignment replaces every flag the scavenger body had, leaving only execute
            // immunity.
            bodyComponent.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;
            bodyComponent.mainRootSpeed = MainPlugin.mainRootSpeed.Value;
            bodyComponent.baseMaxHealth = MainPlugin.baseMaxHealth.Value;
            bodyComponent.levelMaxHealth = MainPlugin.levelMaxHealth.Value;
            bodyComponent.baseRegen = MainPlugin.baseRegen.Value;
            bodyComponent.levelRegen = MainPlugin.levelRegen.Value;
            bodyComponent.baseMaxShield = MainPlugin.baseMaxShield.Value;
            bodyComponent.levelMaxShield = MainPlugin.levelMaxShield.Value;
            bodyComponent.baseMoveSpeed = MainPlugin.baseMoveSpeed.Value;
            bodyComponent.levelMoveSpeed = MainPlugin.levelMoveSpeed.Value;
            bodyComponent.baseAcceleration = MainPlugin.baseAcceleration.Value;
            bodyComponent.baseJumpPower = MainPlugin.baseJumpPower.Value;
            bodyComponent.levelJumpPower = MainPlugin.levelJumpPower.Value;
            bodyComponent.baseDamage = MainPlugin.baseDamage.Value;
            bodyComponent.levelDamage = MainPlugin.levelDamage.Value;
            bodyComponent.baseAttackSpeed = MainPlugin.baseAttackSpeed.Value;
            bodyComponent.levelAttackSpeed = MainPlugin.levelAttackSpeed.Value;
            bodyComponent.baseCrit = MainPlugin.baseCrit.Value;
            bodyComponent.levelCrit = MainPlugin.levelCrit.Value;
            bodyComponent.baseArmor = MainPlugin.baseArmor.Value;
            bodyComponent.levelArmor = MainPlugin.levelArmor.Value;
            bodyComponent.baseJumpCount = MainPlugin.baseJumpCount.Value;
            bodyComponent.hideCrosshair = false;
            bodyComponent.portraitIcon = RoR2.LegacyResourcesAPI.Load<Texture2D>("textures/bodyicons/scavbody");
            bodyComponent.preferredPodPrefab = RoR2.LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/robocratepod");
            characterColor = bodyComponent.bodyColor;


            HealthComponent healthComponent = characterPrefab.GetComponent<HealthComponent>();
            // The prefab starts at the configured base health and shield, the unleveled figures,
            // rather than the enemy's values.
            healthComponent.health = baseMaxHealth.Value;
            healthComponent.shield = baseMaxShield.Value;
            healthComponent.barrier = 0f;
            healthComponent.magnetiCharge = 0f;
            healthComponent.body = null;
            healthComponent.dontShowHealthbar = false;
            healthComponent.globalDeathEventChanceCoefficient = 1f;

            Interactor interactor = characterPrefab.GetComponent<Interactor>();
            interactor.maxInteractionDistance = 14;

            InteractionDriver interDriver = characterPrefab.GetComponent<InteractionDriver>();
            interDriver.highlightInteractor = true;

            SfxLocator sfxLocator = characterPrefab.GetComponent<SfxLocator>();
            sfxLocator.deathSound = "Play_ui_player_death";
            sfxLocator.barkSound = "";
            sfxLocator.openSound = "";
            sfxLocator.landingSound = "Play_gravekeeper_land";
            sfxLocator.fallDamageSound = "Play_char_land_fall_damage";
            sfxLocator.aliveLoopStart = "";
            sfxLocator.aliveLoopStop = "";

            // This overrides a token the game already uses, so the changed pickup text appears
            // wherever that token is shown, not only for this survivor.
            LanguageAPI.Add("MONSTER_PICKUP_2P", "<style=cWorldEvent>You picked up {1}{2}</color>");

            LanguageAPI.Add("DRAGONSCAVENGERPRIMARY_NAME", "Heavy Shotgun");
            LanguageAPI.Add("DRAGONSCAVENGERPRIMARY_DESCRIPTION", "The Scavenger readies its weapon and shoots 3 shotgun blasts with 4 projectiles. Each projectile deals <style=cIsDamage>300% damage</style> and has a proc coefficient of 2.0.");

            LanguageAPI.Add("DRAGONSCAVENGERSECONDARY_NAME", "Thqwibs");
            LanguageAPI.Add("DRAGONSCAVENGERSECONDARY_DESCRIPTION", "The Scavenger throws 10 exploding Thqwibs, each deals <style=cIsDamage>400% damage</style> with a proc coefficient of 1.0. Upon landing, the Thqwibs activate the on-kill effects of any item the Scavenger has.");

            LanguageAPI.Add("DRAGONSCAVENGERUTILITY_NAME", "Scavenge Item");
            LanguageAPI.Add("DRAGONSCAVENGERUTILITY_DESCRIPTION", "The Scavenger sits down and ruffles through its bag, finding any non-blacklisted item and temporarily gaining 200 armor while searching. Once the Scavenger finds an item, it broadcasts a chat message displaying what item was found, similarly to when a player obtains an item. The rarity of the item is equivalent to the rarity spread of a Small Chest. The quantity of the item gained depends on its rarity: 5 for common, 2 for uncommon, and 1 for legendary.");

            SkillLocator skillLocatorComponent = characterPrefab.GetComponent<SkillLocator>();
            // Primary and secondary keep the scavenger's existing skill definitions; only their
            // name and description tokens are changed.
            skillLocatorComponent.primary.skillFamily.defaultSkillDef.skillNameToken = "DRAGONSCAVENGERPRIMARY_NAME";
            skillLocatorComponent.primary.skillFamily.defaultSkillDef.skillDescriptionToken = "DRAGONSCAVENGERPRIMARY_DESCRIPTION";
            skillLocatorComponent.secondary.skillFamily.defaultSkillDef.skillNameToken = "DRAGONSCAVENGERSECONDARY_NAME";
            skillLocatorComponent.secondary.skillFamily.defaultSkillDef.skillDescriptionToken = "DRAGONSCAVENGERSECONDARY_DESCRIPTION";
            // The new utility SkillDef starts in UtilitySit on the Body state machine and holds
            // one charge, recharged every 19 seconds. Because beginSkillCooldownOnSkillEnd is
            // false, the cooldown starts on activation rather than when the state ends.
            SkillDef utilityDef = ScriptableObject.CreateInstance<SkillDef>();
            utilityDef.activationState = new EntityStates.SerializableEntityStateType(typeof(UtilitySit));
            utilityDef.interruptPriority = EntityStates.InterruptPriority.Skill;
            utilityDef.activationStateMachineName = "Body";
            utilityDef.baseMaxStock = 1;
            utilityDef.baseRechargeInterval = 19f;
            utilityDef.beginSkillCooldownOnSkillEnd = false;
            utilityDef.canceledFromSprinting = false;
            utilityDef.fullRestockOnAssign = true;
            utilityDef.isCombatSkill = true;
            utilityDef.mustKeyPress = false;
            utilityDef.cancelSprintingOnActivation = true;
            utilityDef.rechargeStock = 1;
            utilityDef.requiredStock = 1;
            utilityDef.stockToConsume = 1;
            utilityDef.icon = RoR2.LegacyResourcesAPI.Load<Sprite>("textures/miscicons/texinventoryiconoutlined");
            utilityDef.skillDescriptionToken = "DRAGONSCAVENGERUTILITY_DESCRIPTION";
            utilityDef.skillName = "DRAGONSCAVENGERUTILITY_NAME";
            utilityDef.skillNameToken = "DRAGONSCAVENGERUTILITY_NAME";
            
            // The def and its family are registered before the body that uses them is added.
            ContentAddition.AddSkillDef(utilityDef);
            SkillFamily utilityFamily = ScriptableObject.CreateInstance<SkillFamily>();
            utilityFamily.variants = new SkillFamily.Variant[1];
            // The new family is stored through reflection in the private _skillFamily field. The
            // public property reads it back on the next line, and slot 0 of the one-element
            // variants array is then filled with the new skill.
            Reflection.SetFieldValue(skillLocatorComponent.utility, "_skillFamily", utilityFamily);
            SkillFamily utilityFamily2 = skillLocatorComponent.utility.skillFamily;
            utilityFamily2.variants[0] = new SkillFamily.Variant
            {
                skillDef = utilityDef,
                viewableNode = new ViewablesCatalog.Node(utilityDef.skillNameToken, false, null)
            };
            
            ContentAddition.AddSkillFamily(utilityFamily2);

            ContentAddition.AddBody(characterPrefab);
        }

        /// <summary>
        /// Registers both custom entity states with the game's content so the state catalog can
        /// resolve them by type.
        /// </summary>
        private void RegisterStates()
        {
            bool success = false;
            ContentAddition.AddEntityState<UtilitySit>(out success);
            ContentAddition.AddEntityState<Utility>(out success);
        }

        private void RegisterCharacter()
        {
            // The display is a separate clone of the model root, scaled to a quarter size, with a
            // NetworkIdentity added.
            characterDisplay = characterPrefab.GetComponent<ModelLocator>().modelBaseTransform.gameObject.InstantiateClone("DragonScavengerDisplay", true);
            characterDisplay.transform.localScale = Vector3.one * 0.25f;
            characterDisplay.AddComponent<NetworkIdentity>();
            // baseRendererInfos is an array, so writing its elements changes the display's own
            // renderer data. Each default material becomes a fresh copy with its shader keywords
            // cleared, so the original material is left as it was.
            CharacterModel.RendererInfo[] rendererInfoArray = characterDisplay.GetComponentInChildren<CharacterModel>().baseRendererInfos;
            for (int index = 0; index < rendererInfoArray.Length; ++index)
            {
                Material material = Object.Instantiate<Material>(rendererInfoArray[index].defaultMaterial);
                material.shaderKeywords = null;
                rendererInfoArray[index].defaultMaterial = material;
            }

            // The description is four identical blocks joined by newlines.
            string desc = "<style=cSub>\r\n\r\n< ! > " + System.Environment.NewLine + "<style=cSub>\r\n\r\n< ! > " + System.Environment.NewLine + "<style=cSub>\r\n\r\n< ! > " + System.Environment.NewLine + "<style=cSub>\r\n\r\n< ! > ";

            string outro = "..and so he left, seeking more loot.";
            string outroFail = "..and so he vanished, his valuable items forever lost.";

            LanguageAPI.Add("DRAGONSCAVENGER_NAME", "Scavenger");
            LanguageAPI.Add("DRAGONSCAVENGER_DESCRIPTION", desc);
            LanguageAPI.Add("DRAGONSCAVENGER_SUBTITLE", "Item Hoarder");
            LanguageAPI.Add("DRAGONSCAVENGER_OUTRO", outro);
            LanguageAPI.Add("DRAGONSCAVENGER_FAIL", outroFail);

            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = "DRAGONSCAVENGER_NAME";
            // With no unlockable, the survivor can be picked from the start.
            survivorDef.unlockableDef = null;
            survivorDef.descriptionToken = "DRAGONSCAVENGER_DESCRIPTION";
            survivorDef.primaryColor = characterColor;
            survivorDef.bodyPrefab = characterPrefab;
            survivorDef.displayPrefab = characterDisplay;
            survivorDef.outroFlavorToken = "DRAGONSCAVENGER_OUTRO";
            survivorDef.mainEndingEscapeFailureFlavorToken = "DRAGONSCAVENGER_FAIL";
            ContentAddition.AddSurvivorDef(survivorDef);
        }

        /// <summary>
        /// Clones the scavenger master, registers it and points its bodyPrefab at the custom body,
        /// so characters spawned from this master use that body. The clone is kept in the
        /// doppelganger field.
        /// </summary>
        private void CreateDoppelganger()
        {
            doppelganger = RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/ScavMaster").InstantiateClone("DragonScavengerMaster", true);
            ContentAddition.AddMaster(doppelganger);

            CharacterMaster master =  doppelganger.GetComponent<CharacterMaster>();
            master.bodyPrefab = characterPrefab;
        }
    }
}
