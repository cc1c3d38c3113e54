/*
 * Holds shared constants: logger channel names, prefab paths, drift tuning values and a tutorial
 * text timing value, plus properties that fetch localized strings by key. The string and number
 * constants are compile-time values. Every text property calls GetLocalizedString on the
 * DocumentManager singleton at each read, with no caching, so the text reflects whatever the
 * manager returns at that moment and reading one before the manager is available fails. Keys are
 * grouped by a prefix such as InGame, Menus, Tutorial or Notifications, followed by a slash and
 * the entry name.
 */
using TaldeNor.DesignPatterns;
using Game.Managers;
using UnityEngine;

namespace Game
{
    public static class GlobalConstants
    {
        #region LOGGER Channels
        /// <summary>
        /// Channel names passed to the logger; the strings themselves are the identifiers, so
        /// renaming one splits its log output from existing filters.
        /// </summary>
        public const string ChnGame = "Game";
        public const string ChnDocs = "Docs";
        public const string ChnAnal = "Anal";
        #endregion

        #region Resources Paths

        /// <summary>
        /// Paths without file extensions, grouped under a Pattern folder; they must match the asset
        /// locations exactly, since a wrong string is only caught when loading.
        /// </summary>
        public const string PatternPrefab           = "Pattern/Pattern";
        public const string PatternNitroTokenPrefab = "Pattern/NitroToken";
        public const string PatternCursorPrefab     = "Pattern/Cursor";
        public const string PatternDriftLaneLockPrefab = "Pattern/DriftLaneLock";

        /// <summary>
        /// Same path convention, under a Particles folder.
        /// </summary>
        public const string ParticlesCarFXPrefab    = "Particles/CarFX";

        #endregion

        #region Drift Constants

        /// <summary>
        /// Tuning values used by drift code; as consts they are baked into every use site, so
        /// changing one changes all users together.
        /// </summary>
        public const float DriftEvaluationDistance = 30.0f;
        public const float DriftAmplitudeMax        = 4.5f;
        public const float FishTailFrequencyTurnExit = 0.8f;


        #endregion

        /// <summary>
        /// Float timing value for tutorial text, used as it stands wherever the tutorial reads it.
        /// </summary>
        public const float TutorialTextCharDuration = 0.01f;

        #region Text

        /// <summary>
        /// Each property returns the string for its key unchanged; entries whose names end in
        /// Format keep their placeholders, and any filling in is done by the caller.
        /// </summary>
        public static string Text_InGame_YouWon { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("InGame/Game_YouWon"); } }
        public static string Text_InGame_YouLost { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("InGame/Game_YouLost"); } }
        public static string Text_InGameHUD_DistanceFormat { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("InGame/GameHUD_DistanceFormat"); } }
        public static string Text_InGame_EffectNitro { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("InGame/Game_EffectNitro"); } }
        public static string Text_InGame_Miss { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("InGame/Game_Miss"); } }
        public static string Text_InGame_Good { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("InGame/Game_Good"); } }
        public static string Text_InGame_Great { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("InGame/Game_Great"); } }
        public static string Text_InGame_Excellent { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("InGame/Game_Excellent"); } }
        public static string Text_InGame_Perfect { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("InGame/Game_Perfect"); } }

        /// <summary>
        /// Menu texts share the "Menus/" prefix; the key after the slash must exist in the
        /// localization data for the lookup to succeed.
        /// </summary>
        public static string Text_Menu_MessageTournamentCompleted { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Menus/MenuSelectGameMode_TournamentCompleted"); } }
        public static string Text_Menu_MessageGameCompleted { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Menus/MenuSelectGameMode_GameCompleted"); } }
        public static string Text_Menu_FuelRefillExplanation { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Menus/MenuBuyFuel_WatchFormat"); } }
        public static string Text_Menu_RequiredUpgrades { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Menus/MenuRequiredUpgrades"); } }

        /// <summary>
        /// Three separate time format entries, one per unit suffix, each looked up on its own read.
        /// </summary>
        public static string Text_MenuBuyFuel_TimeFormat_H { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Menus/MenuBuyFuel_TimeFormat_H"); } }
        public static string Text_MenuBuyFuel_TimeFormat_M { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Menus/MenuBuyFuel_TimeFormat_M"); } }
        public static string Text_MenuBuyFuel_TimeFormat_S { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Menus/MenuBuyFuel_TimeFormat_S"); } }
        public static string Text_MenuBuyFuel_Full { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Menus/MenuBuyFuel_Full"); } }

        /// <summary>
        /// Both option labels are fetched on every read, so a language change in DocumentManager
        /// shows on the next access.
        /// </summary>
        public static string Text_MenuOptions_ON { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Menus/MenuOptions_ON"); } }
        public static string Text_MenuOptions_OFF { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Menus/MenuOptions_OFF"); } }
        public static string Text_MenuOptions_VersionFormat { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Menus/MenuOptions_VersionFormat"); } }

        public static string Text_MenuSelectMode_TournamentRace { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Menus/MenuSelectGameMode_TournamentRace"); } }

        /// <summary>
        /// Property names mirror the key suffix, so adding a tutorial line means adding both the
        /// localization entry and a matching property here.
        /// </summary>
        public static string Text_Tutorial_MenuText_01 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/MenuText_01"); } }
        public static string Text_Tutorial_MenuText_04 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/MenuText_04"); } }
        public static string Text_Tutorial_MenuText_05 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/MenuText_05"); } }
        public static string Text_Tutorial_MenuText_06 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/MenuText_06"); } }
        public static string Text_Tutorial_MenuText_07 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/MenuText_07"); } }
        public static string Text_Tutorial_MenuText_08 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/MenuText_08"); } }
        public static string Text_Tutorial_MenuText_09 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/MenuText_09"); } }
        public static string Text_Tutorial_MenuText_10 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/MenuText_10"); } }
        /// <summary>
        /// In-game tutorial texts for the first and second sequences, keyed by sequence and step
        /// number.
        /// </summary>
        public static string Text_Tutorial_InGame01Text_01 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_01"); } }
        public static string Text_Tutorial_InGame01Text_02 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_02"); } }
        public static string Text_Tutorial_InGame01Text_03 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_03"); } }
        public static string Text_Tutorial_InGame01Text_04 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_04"); } }
        public static string Text_Tutorial_InGame01Text_05 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_05"); } }
        public static string Text_Tutorial_InGame01Text_06 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_06"); } }
        public static string Text_Tutorial_InGame01Text_07 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_07"); } }
        public static string Text_Tutorial_InGame01Text_08 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_08"); } }
        public static string Text_Tutorial_InGame01Text_09 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_09"); } }
        public static string Text_Tutorial_InGame01Text_10 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_10"); } }
        public static string Text_Tutorial_InGame01Text_11 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_11"); } }
        public static string Text_Tutorial_InGame01Text_12 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_12"); } }
        public static string Text_Tutorial_InGame01Text_13 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_13"); } }
        public static string Text_Tutorial_InGame01Text_14 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_14"); } }
        public static string Text_Tutorial_InGame01Text_15 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame01Text_15"); } }
        public static string Text_Tutorial_InGame02Text_01 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame02Text_01"); } }
        public static string Text_Tutorial_InGame02Text_02 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame02Text_02"); } }
        public static string Text_Tutorial_InGame02Text_03 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Tutorial/InGame02Text_03"); } }

        /// <summary>
        /// Notification texts read through the same lookup, so they depend on DocumentManager at
        /// the moment the notification text is built.
        /// </summary>
        public static string NotificationRelevantFuel { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Notifications/NotificationRelevantFuel"); } }
        public static string NotificationVisibilityD1 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Notifications/NotificationVisibilityD1"); } }
        public static string NotificationVisibilityD3 { get { return Singleton<DocumentManager>.Instance.GetLocalizedString("Notifications/NotificationVisibilityD3"); } }

        #endregion
    }
}
