/*
 * Holds the static values the rest of the mod reads for its settings. The plugin's Load binds a
 * config entry for most of them, and each entry's callback overwrites the matching field with the
 * stored value at once and again whenever the setting changes. So these initializers only hold
 * until Load runs. The key fields hold Unity KeyCode values, and KeyCode.None is the value the key
 * descriptions give for turning a key off.
 */
using UnityEngine;

namespace Narcotics
{
    // Mutable runtime values the config binds to.
    internal static class NarcoticsConfig
    {
        /// <summary>
        /// Written by the EnableNarcotics entry in the General section.
        /// </summary>
        public static bool Enable = true;
        public static bool EnableDebugKeys = false;

        // General
        public static float HijackChance = 1.0f;

        // Distribution
        public static int DealerCount = 1;
        /// <summary>
        /// Written by the DosesPerDealer entry, not by an entry with this name.
        /// </summary>
        public static int CarryTarget = 1;
        /// <summary>
        /// Written by the CookDosesPerBatch entry.
        /// </summary>
        public static int CookStashCap = 1;
        public static int CookBatchesPerSession = 6;
        public static float CookBatchGapHours = 4.0f;
        public static float CookIntervalHours = 12.0f;
        public static float CookShiftHours = 8.0f;
        public static float DealerSellIntervalHours = 2.0f;
        public static float BuyerSearchRangeM = 12.0f;
        public static float DealDwellMinutes = 20f;
        public static float DealShiftMinutes = 10f;
        public static float DropDwellMinutes = 3.0f;
        public static float DropCollectMinutes = 5.0f;
        public static float PotterAfterCollectMinutes = 5.0f;

        // Arrest
        public static float OverdoseDelayMinutes = 5.0f;
        public static float OverdoseIntervalMinutes = 10f;
        public static float ArrestHoldHours = 12.0f;
        public static float ArrestGuardMinutes = 60.0f;

        // Debug keys
        public static KeyCode KeyDump = KeyCode.None;
        public static KeyCode KeyCityHall = KeyCode.Home;
        public static KeyCode KeyDropTeleport = KeyCode.F3;
        public static KeyCode KeyGodMode = KeyCode.F7;
        public static KeyCode KeyOverdose = KeyCode.F8;
        public static KeyCode KeyArrestTeleport = KeyCode.F10;
        public static KeyCode KeyStartOp = KeyCode.F5;
        public static KeyCode KeyStopOp = KeyCode.F6;
        public static KeyCode KeyTeleportLab = KeyCode.F11;
        public static KeyCode KeyDressLab = KeyCode.F12;
        public static KeyCode KeyLogPanel = KeyCode.F9;
        public static KeyCode KeyForceSale = KeyCode.F4;
        /// <summary>
        /// Written by the FastForward entry; the multiplier named in that entry's description is
        /// TimeBoostMultiplier below.
        /// </summary>
        public static KeyCode KeyTimeBoost = KeyCode.End;
        public static KeyCode KeyRevealMurder = KeyCode.Delete;
        /// <summary>
        /// Written by the ResolveFormStep entry.
        /// </summary>
        public static KeyCode KeyHandIn = KeyCode.PageUp;
        public static KeyCode KeyTeleportNPC = KeyCode.F2;
        public static KeyCode KeyUnlockComputer = KeyCode.Insert;
        public static KeyCode KeySpawnFurniture = KeyCode.PageDown;
        public static KeyCode KeyDumpResolve = KeyCode.Backspace;

        // Debug
        public static float TimeBoostMultiplier = 3.0f;
    }
}
