using HarmonyLib;

namespace RestedBrews
{
    [HarmonyPatch(typeof(Player), nameof(Player.CanConsumeItem))]
    internal static class CanConsumeItemPatch
    {
        /// <summary>
        /// Keeps the player from wasting a brew when the current Rested already lasts as long as
        /// the brew would give.
        /// </summary>
        private static void Postfix(Player __instance, ItemDrop.ItemData item, ref bool __result)
        {
            if (!__result || !(item?.m_shared.m_consumeStatusEffect is SE_RestedBrew brew))
            {
                return;
            }
            StatusEffect rested = __instance.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested);
            if (rested == null)
            {
                return;
            }
            float want = BrewTiers.All[brew.TierIndex].DurationSeconds();
            // Only the Rested time left refuses the drink, so a brew's Rested that is running out
            // can be refreshed.
            if (rested.GetRemaningTime() >= want)
            {
                __instance.Message(MessageHud.MessageType.Center, "You are already well rested");
                __result = false;
            }
        }
    }
}
