using Game.UI;
using UnityEngine;

namespace Game.Start
{
    /// <summary>
    /// The race's screens and prefabs, as blank placeholders. The circuits are levels that are not written: none is
    /// registered, so a race's circuit scene is reported as not in the build.
    /// </summary>
    public static class RaceScenes
    {
        public static void Register()
        {
            Host.RegisterScreenScene("SCR_GameHUD", typeof(GameHUDScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_GameEndResult", typeof(GameEndResultScreenView), typeof(Canvas));
        }

        /// <summary>RaceManager's serialized fields, as the first scene has them.</summary>
        public static void Wire(RaceManager raceManager)
        {
            StartScene.Wire(raceManager, "_layerMaskPattern", (LayerMask)(1 << StartScene.PatternLayer));
        }
    }
}
