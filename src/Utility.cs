/*
 * Defines the two states behind the scavenge skill. UtilitySit, a scavenger sit state, hands over
 * to Utility after a time set by attack speed. Utility lets the scavenger item-finding state set
 * itself up. Then, on the owning side, it picks the pickup again from Hook's per-run tier lists
 * and sets the stack count from the item's tier.
 */
using EntityStates.ScavMonster;
using RoR2;
using System.Linq;
using UnityEngine;

namespace PlayableScavenger
{
    /// <summary>
    /// The sit state moves on to the search state after 1.9 seconds divided by the attack speed
    /// stat.
    /// </summary>
    internal class UtilitySit : EnterSit
    {
        public override void FixedUpdate()
        {
            // At attack speed 2.0 the switch comes at 0.95 seconds instead of 1.9.
            if (base.fixedAge >= 1.9f / this.attackSpeedStat)
            {
                base.outer.SetNextState(new Utility());
            }
            base.FixedUpdate();
        }
    }

    internal class Utility : FindItem
    {
        public override void OnEnter()
        {
            // The base state runs first; the lines below then overwrite its pickup, stack count
            // and display.
            base.OnEnter();
            if (base.isAuthority)
            {
                // Unity's integer Random.Range excludes its upper bound, so roll is 0 to 99. The
                // chance fields are rising cumulative cut-offs checked in order, so a tier only
                // gets rolls above the previous cut-off.
                int roll = Random.Range(0, 100);
                if (roll <= tier1Chance) //tier 1
                {
                    dropPickup = MainPlugin.tier1.ElementAt(Random.Range(0, MainPlugin.tier1.Count));
                }
                else if (roll <= tier2Chance) // tier 2
                {
                    dropPickup = MainPlugin.tier2.ElementAt(Random.Range(0, MainPlugin.tier2.Count));

                }
                else if (roll <= tier3Chance) // tier3
                {
                    dropPickup = MainPlugin.tier3.ElementAt(Random.Range(0, MainPlugin.tier3.Count));
                }
                PickupDef pickupDef = PickupCatalog.GetPickupDef(dropPickup);
                if (pickupDef != null)
                {
                    ItemDef itemDef = ItemCatalog.GetItemDef(pickupDef.itemIndex);
                    if (itemDef != null)
                    {
                        itemsToGrant = 0;
                        switch (itemDef.tier)
                        {
                            case ItemTier.Tier1:
                                itemsToGrant = tier1Count;
                                break;
                            case ItemTier.Tier2:
                                itemsToGrant = tier2Count;
                                break;
                            case ItemTier.Tier3:
                                itemsToGrant = tier3Count;
                                break;
                            default:
                                itemsToGrant = 1;
                                break;
                        }
                    }
                }
                // The display is updated so the shown pickup matches the rerolled one.
                if (pickupDisplay)
                {
                    pickupDisplay.SetPickupIndex(dropPickup, false);
                }
            }
        }
    }
}
