/*
 * Keeps the scavenge skill's item pools in step with each run and supplies the survivor's lore
 * text. Hooks runs once at plugin start. After that, each run start refills the three static tier
 * lists on MainPlugin from the run's available drops and strips blacklisted items.
 */
using System.Collections.Generic;
using System.Linq;
using On;
using RoR2;

namespace PlayableScavenger
{
    internal class Hook
    {
        internal static void Hooks()
        {
            // Each call adds another subscription, so calling Hooks twice would run both handlers
            // twice.
            On.RoR2.Language.Init += Language_Init;
            Run.onRunStartGlobal += Run_onRunStartGlobal;
        }

        private static void Run_onRunStartGlobal(Run obj)
        {
            // The lists are static and outlive a run, so they are cleared first; otherwise pickups
            // from earlier runs would pile up.
            MainPlugin.tier1.Clear();
            MainPlugin.tier2.Clear();
            MainPlugin.tier3.Clear();

            for (int i = 0; i < Run.instance.availableTier1DropList.Count; i++)
            {
                MainPlugin.tier1.Add(Run.instance.availableTier1DropList[i]);
            }

            for (int i = 0; i < Run.instance.availableTier2DropList.Count; i++)
            {
                MainPlugin.tier2.Add(Run.instance.availableTier2DropList[i]);
            }

            for (int i = 0; i < Run.instance.availableTier3DropList.Count; i++)
            {
                MainPlugin.tier3.Add(Run.instance.availableTier3DropList[i]);
            }

            for (int i = 0; i < MainPlugin.itemBlacklist.Count; i++)
            {
                // Blacklist entries are item code names, turned into pickup indices so they can be
                // matched against the drop lists.
                var itemPickUpToRemove = PickupCatalog.FindPickupIndex(ItemCatalog.FindItemIndex(MainPlugin.itemBlacklist[i]));

                if (MainPlugin.tier1.Contains(itemPickUpToRemove))
                {
                    MainPlugin.tier1.Remove(itemPickUpToRemove);
                }

                if (MainPlugin.tier2.Contains(itemPickUpToRemove))
                {
                    MainPlugin.tier2.Remove(itemPickUpToRemove);
                }

                if (MainPlugin.tier3.Contains(itemPickUpToRemove))
                {
                    MainPlugin.tier3.Remove(itemPickUpToRemove);
                }
            }
        }

        private static void Language_Init(On.RoR2.Language.orig_Init orig)
        {
            // The original runs first so the game's strings are loaded before the scavenger's lore
            // text is read and reused under the survivor's token.
            orig();
            R2API.LanguageAPI.Add("DRAGONSCAVENGER_LORE", Language.GetString("SCAV_BODY_LORE"));
        }
    }
}
