// Stand-in for the game's RoR2 assembly (RoR2, RoR2.Skills, EntityStates, EntityStates.ScavMonster): the members
// the plugin uses, the catalogs that ContentAddition records into, a run start that fills the drop lists, the
// language, the entity state machine, and blank placeholders for the five assets the plugin loads. Not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API;
using R2API.Utils;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        private static readonly Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The game's asset at path, any case; null for an unknown path.</summary>
        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            if (assets.Count == 0)
            {
                var body = ScavBody();
                var master = new GameObject("ScavMaster");
                master.AddComponent<CharacterMaster>().bodyPrefab = body;
                assets["Prefabs/CharacterBodies/ScavBody"] = body;
                assets["Prefabs/CharacterMasters/ScavMaster"] = master;
                assets["Textures/BodyIcons/ScavBody"] = new Texture2D { name = "ScavBody" };
                assets["Prefabs/NetworkedObjects/RoboCratePod"] = new GameObject("RoboCratePod");
                assets["Textures/MiscIcons/texInventoryIconOutlined"] = new Sprite { name = "texInventoryIconOutlined" };
            }
            return assets.TryGetValue(path, out var asset) ? asset as T : null;
        }

        /// <summary>A blank monster body carrying the components that the plugin reads.</summary>
        private static GameObject ScavBody()
        {
            var body = new GameObject("ScavBody");
            body.AddComponent<NetworkIdentity>();
            body.AddComponent<CharacterBody>();
            body.AddComponent<HealthComponent>();
            body.AddComponent<Interactor>();
            body.AddComponent<InteractionDriver>();
            body.AddComponent<SfxLocator>();
            var skillLocator = body.AddComponent<SkillLocator>();
            skillLocator.primary = Skill(body, "SCAV_BODY_PRIMARY");
            skillLocator.secondary = Skill(body, "SCAV_BODY_SECONDARY");
            skillLocator.utility = Skill(body, "SCAV_BODY_UTILITY");
            var modelBase = new GameObject("ModelBase");
            var model = new GameObject("mdlScav");
            model.AddComponent<CharacterModel>().baseRendererInfos = new[]
            {
                new CharacterModel.RendererInfo { defaultMaterial = new Material { name = "matScav", shaderKeywords = new[] { "DITHER" } } },
                new CharacterModel.RendererInfo { defaultMaterial = new Material { name = "matScavBackpack", shaderKeywords = new[] { "DITHER" } } },
            };
            model.AddComponent<PickupDisplay>();
            modelBase.transform.children.Add(model.transform);
            body.transform.children.Add(modelBase.transform);
            body.AddComponent<ModelLocator>().modelBaseTransform = modelBase.transform;
            body.AddComponent<EntityStateMachine>().customName = "Body";
            return body;
        }

        private static GenericSkill Skill(GameObject body, string token)
        {
            var skill = body.AddComponent<GenericSkill>();
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = new[] { new SkillFamily.Variant { skillDef = new SkillDef { skillNameToken = token + "_NAME", skillDescriptionToken = token + "_DESCRIPTION" } } };
            skill.SetFieldValue("_skillFamily", family);
            return skill;
        }
    }

    /// <summary>What ContentAddition records, where the game reads its content from.</summary>
    public static class ContentManager
    {
        public static readonly List<GameObject> bodyPrefabs = new List<GameObject>(), masterPrefabs = new List<GameObject>();
        public static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        public static readonly List<Type> entityStateTypes = new List<Type>();
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags { ImmuneToExecutes = 1 }

        public BodyFlags bodyFlags;
        public float mainRootSpeed, baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseMaxShield, levelMaxShield, baseMoveSpeed, levelMoveSpeed, baseAcceleration,
            baseJumpPower, levelJumpPower, baseDamage, levelDamage, baseAttackSpeed, levelAttackSpeed, baseCrit, levelCrit, baseArmor, levelArmor;
        public int baseJumpCount;
        public bool hideCrosshair;
        public Texture portraitIcon;
        public GameObject preferredPodPrefab;
        public Color bodyColor;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health, shield, barrier, magnetiCharge, globalDeathEventChanceCoefficient;
        public CharacterBody body;
        public bool dontShowHealthbar;
    }

    public class Interactor : MonoBehaviour { public float maxInteractionDistance; }

    public class InteractionDriver : MonoBehaviour { public bool highlightInteractor; }

    public class SfxLocator : MonoBehaviour { public string deathSound, barkSound, openSound, landingSound, fallDamageSound, aliveLoopStart, aliveLoopStop; }

    public class SkillLocator : MonoBehaviour { public GenericSkill primary, secondary, utility; }

    public class GenericSkill : MonoBehaviour
    {
        private SkillFamily _skillFamily;

        public SkillFamily skillFamily => _skillFamily;
    }

    public class ModelLocator : MonoBehaviour { public Transform modelBaseTransform; }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo { public Material defaultMaterial; }

        public RendererInfo[] baseRendererInfos;
    }

    public class PickupDisplay : MonoBehaviour
    {
        public PickupIndex pickupIndex;

        /// <summary>
        /// The hidden flag is ignored here; the game uses it to hide the shown pickup.
        /// </summary>
        public void SetPickupIndex(PickupIndex newPickupIndex, bool newHidden) => pickupIndex = newPickupIndex;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public UnlockableDef unlockableDef;
        public Color primaryColor;
        public GameObject bodyPrefab, displayPrefab;
    }

    public class UnlockableDef : ScriptableObject { }

    public class CharacterMaster : MonoBehaviour { public GameObject bodyPrefab; }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public Node(string name, bool isFolder, Node parent) { }
        }
    }

    public enum ItemIndex { None = -1 }

    public enum ItemTier { Tier1, Tier2, Tier3 }

    public class ItemDef : ScriptableObject { public ItemTier tier; }

    public static class ItemCatalog
    {
        /// <summary>The game's items; an item's index is its place here.</summary>
        internal static readonly ItemDef[] itemDefs = new[]
        {
            (ItemTier.Tier1, "Syringe"), (ItemTier.Tier1, "Bear"), (ItemTier.Tier1, "Tooth"), (ItemTier.Tier1, "Hoof"), (ItemTier.Tier1, "Crowbar"),
            (ItemTier.Tier2, "Missile"), (ItemTier.Tier2, "Feather"), (ItemTier.Tier2, "ChainLightning"), (ItemTier.Tier2, "Seed"),
            (ItemTier.Tier3, "Behemoth"), (ItemTier.Tier3, "Clover"), (ItemTier.Tier3, "ExtraLife"),
        }.Select(item => new ItemDef { tier = item.Item1, name = item.Item2 }).ToArray();

        public static ItemIndex FindItemIndex(string itemName) => (ItemIndex)Array.FindIndex(itemDefs, itemDef => itemDef.name == itemName);

        public static ItemDef GetItemDef(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < itemDefs.Length ? itemDefs[(int)itemIndex] : null;
    }

    public struct PickupIndex
    {
        public static readonly PickupIndex none = new PickupIndex(-1);

        public readonly int value;

        public PickupIndex(int value) => this.value = value;
    }

    public class PickupDef { public ItemIndex itemIndex; }

    public static class PickupCatalog
    {
        /// <summary>The item's pickup; for no item, a pickup in no drop list.</summary>
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) => ItemCatalog.GetItemDef(itemIndex) ? new PickupIndex((int)itemIndex) : PickupIndex.none;

        public static PickupDef GetPickupDef(PickupIndex pickupIndex) =>
            ItemCatalog.GetItemDef((ItemIndex)pickupIndex.value) ? new PickupDef { itemIndex = (ItemIndex)pickupIndex.value } : null;
    }

    public class Run : MonoBehaviour
    {
        public static Run instance;

        public static event Action<Run> onRunStartGlobal;

        public List<PickupIndex> availableTier1DropList, availableTier2DropList, availableTier3DropList;

        /// <summary>The run starts as its component is added: the drop lists are filled from the catalog.</summary>
        private void Awake()
        {
            instance = this;
            availableTier1DropList = DropList(ItemTier.Tier1);
            availableTier2DropList = DropList(ItemTier.Tier2);
            availableTier3DropList = DropList(ItemTier.Tier3);
            onRunStartGlobal?.Invoke(this);
        }

        private static List<PickupIndex> DropList(ItemTier tier) =>
            Enumerable.Range(0, ItemCatalog.itemDefs.Length).Where(i => ItemCatalog.itemDefs[i].tier == tier).Select(i => PickupCatalog.FindPickupIndex((ItemIndex)i)).ToList();
    }

    public static class Language
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        /// <summary>LanguageAPI's text for the token, else the game's own, else the token.</summary>
        public static string GetString(string token) =>
            LanguageAPI.tokens.TryGetValue(token, out var text) || strings.TryGetValue(token, out text) ? text : token;

        /// <summary>Loads the game's own strings through every On.RoR2.Language.Init hook.</summary>
        public static void Init()
        {
            strings.Clear();
            On.RoR2.Language.Run(() => strings["SCAV_BODY_LORE"] = "Placeholder for the game's own Scavenger lore.");
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public EntityState state;
        private EntityState nextState;

        public void SetNextState(EntityState newNextState) => nextState = newNextState;

        /// <summary>One fixed tick: enters the pending state, then runs the current one.</summary>
        public void FixedUpdate()
        {
            if (nextState != null)
            {
                nextState.outer = this;
                state?.OnExit();
                state = nextState;
                nextState = null;
                state.OnEnter();
            }
            state?.FixedUpdate();
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority;
        public string activationStateMachineName, skillDescriptionToken, skillName, skillNameToken;
        public int baseMaxStock, rechargeStock, requiredStock, stockToConsume;
        public float baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, fullRestockOnAssign, isCombatSkill, mustKeyPress, cancelSprintingOnActivation;
        public Sprite icon;
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants;

        /// <summary>
        /// Always the first variant here; the game takes the variant at the family's default index.
        /// </summary>
        public SkillDef defaultSkillDef => variants[0].skillDef;
    }
}

namespace EntityStates
{
    public struct SerializableEntityStateType
    {
        /// <summary>The state's type, from which the host creates the state.</summary>
        public Type stateType { get; }

        public SerializableEntityStateType(Type stateType) => this.stateType = stateType;
    }

    public enum InterruptPriority { Skill }

    public class EntityState
    {
        public RoR2.EntityStateMachine outer;
        public float fixedAge;

        /// <summary>True: a single-player game is its own host.</summary>
        protected bool isAuthority => true;

        public virtual void OnEnter() { }

        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;

        public virtual void OnExit() { }
    }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat;

        /// <summary>
        /// This reads the base attack speed; the game takes the body's current attack speed, with
        /// items and levels counted.
        /// </summary>
        public override void OnEnter() => attackSpeedStat = outer.gameObject.GetComponent<RoR2.CharacterBody>().baseAttackSpeed;
    }
}

namespace EntityStates.ScavMonster
{
    public class EnterSit : BaseState { }

    public class FindItem : BaseState
    {
        public static float tier1Chance = 79f, tier2Chance = 98f, tier3Chance = 99f;
        public static int tier1Count = 5, tier2Count = 2, tier3Count = 1;

        public RoR2.PickupIndex dropPickup;
        public int itemsToGrant;
        public RoR2.PickupDisplay pickupDisplay;

        /// <summary>Finds the pickup display in the body's model.</summary>
        public override void OnEnter()
        {
            base.OnEnter();
            pickupDisplay = outer.gameObject.GetComponent<RoR2.ModelLocator>().modelBaseTransform.gameObject.GetComponentInChildren<RoR2.PickupDisplay>();
        }
    }
}
