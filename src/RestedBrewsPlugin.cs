/*
 * Sets up the mod and implements the brew's Rested effect. Awake binds the config before wiring
 * the Jotunn events, so each tier's settings exist by the time RegisterAll builds the items; every
 * config sync reruns ApplyConfig. When a potion is consumed, SE_RestedBrew.Setup extends the local
 * player's Rested and records that instance in static fields. RestedUpdatePatch reads those fields
 * to hold the timer while the campfire effect is present.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;

namespace RestedBrews
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class RestedBrewsPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.evnedex.restedbrews";
        public const string PluginName = "Rested Brews";
        public const string PluginVersion = "1.0.0";

        internal static ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            BrewTiers.BindConfig(Config);

            Jotunn.Managers.PrefabManager.OnVanillaPrefabsAvailable += BrewRegistrar.RegisterAll;
            Jotunn.Managers.ItemManager.OnItemsRegistered += BrewRegistrar.ValidateAndLog;
            Jotunn.Managers.SynchronizationManager.OnConfigurationSynchronized += (_, __) => BrewRegistrar.ApplyConfig();

            new Harmony(PluginGuid).PatchAll();
            Log.LogInfo(PluginName + " v" + PluginVersion + " loaded.");
        }
    }

    public class SE_RestedBrew : StatusEffect
    {
        /// <summary>
        /// Index into BrewTiers.All, set by the registrar when the effect is created.
        /// </summary>
        public int TierIndex;

        /// <summary>
        /// Remembers which Rested instance a brew last extended and for how long, so the fire pause
        /// touches only brew-granted Rested.
        /// </summary>
        private static StatusEffect s_brewRested;
        private static float s_brewDuration;

        /// <summary>
        /// Returns a value only for the exact Rested instance a brew last set, else 0, so a Rested
        /// gained any other way is never paused.
        /// </summary>
        public static float ActiveBrewDuration(StatusEffect currentRested)
        {
            return currentRested != null && currentRested == s_brewRested ? s_brewDuration : 0f;
        }

        public override void Setup(Character character)
        {
            base.Setup(character);
            Player player = character as Player;
            // Only the local player's Rested is changed.
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }
            float seconds = BrewTiers.All[TierIndex].DurationSeconds();
            if (seconds <= 0f)
            {
                return;
            }
            SEMan man = player.GetSEMan();

            // Rested is first added or reset. If less than the brew's time remains, ttl becomes
            // the brew duration and elapsed time 0, e.g. 1500 s left after a 25-minute brew; a
            // longer Rested is kept.
            man.AddStatusEffect(SEMan.s_statusEffectRested, resetTime: true);
            StatusEffect rested = man.GetStatusEffect(SEMan.s_statusEffectRested);
            if (rested == null)
            {
                return;
            }
            if (rested.GetRemaningTime() < seconds)
            {
                rested.m_ttl = seconds;
                TimeRef(rested) = 0f;
            }
            // A different instance always takes the record; the same instance takes it only for a
            // longer brew.
            if (seconds > ActiveBrewDuration(rested))
            {
                s_brewRested = rested;
                s_brewDuration = seconds;
            }

            player.Message(MessageHud.MessageType.Center,
                "Rested for " + Mathf.RoundToInt(rested.GetRemaningTime() / 60f) + " min");
        }

        // Vanilla rested duration for a given comfort level, per the live effect.
        public static float RestedDuration(int comfort)
        {
            SE_Rested rested = ObjectDB.instance?.GetStatusEffect(SEMan.s_statusEffectRested) as SE_Rested;
            // For example, with m_baseTTL 300 and m_TTLPerComfortLevel 60, comfort 13 gives 300 +
            // 12 × 60 = 1020 s.
            return rested == null ? 0f : rested.m_baseTTL + (comfort - 1) * rested.m_TTLPerComfortLevel;
        }

        /// <summary>
        /// Gives by-reference access to StatusEffect.m_time; Setup zeroes it and the update patch
        /// lowers it.
        /// </summary>
        internal static readonly AccessTools.FieldRef<StatusEffect, float> TimeRef =
            AccessTools.FieldRefAccess<StatusEffect, float>("m_time");
    }

    [HarmonyPatch(typeof(SE_Rested), nameof(SE_Rested.UpdateStatusEffect))]
    internal static class RestedUpdatePatch
    {
        private static void Postfix(SE_Rested __instance, float dt)
        {
            if (!BrewTiers.PauseNearFire.Value || SE_RestedBrew.ActiveBrewDuration(__instance) <= 0f)
            {
                return;
            }
            Player player = Player.m_localPlayer;
            if (player == null || !player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectCampFire))
            {
                return;
            }
            // Lowering elapsed time by this update's dt, floored at 0, holds the remaining time
            // steady near a fire.
            ref float time = ref SE_RestedBrew.TimeRef(__instance);
            time = Mathf.Max(0f, time - dt);
        }
    }
}
