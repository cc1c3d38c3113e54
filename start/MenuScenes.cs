using Game.UI;
using UnityEngine;

namespace Game.Start
{
    /// <summary>
    /// The menu screens' scenes, as blank placeholders: each holds its view on a canvas, the rest wired blank by the
    /// engine stand-in.
    /// </summary>
    public static class MenuScenes
    {
        public static void Register()
        {
            Host.RegisterScreenScene("SCR_MenuBackground3D", typeof(MenuBackground3DScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_MenuMain", typeof(MenuMainScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_MenuHUD", typeof(MenuHUDScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_MenuBuyFuel", typeof(MenuBuyFuelScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_MenuCarGarage", typeof(MenuCarGarageScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_MenuCarUpgrade", typeof(MenuCarUpgradeScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_MenuSelectGameMode", typeof(MenuSelectGameModeScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_MenuOptions", typeof(MenuOptionsScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_MenuRaceVersus", typeof(MenuRaceVersusScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_GenericMessage", typeof(GenericMessageScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_Tutorial", typeof(TutorialScreenView), typeof(Canvas));
        }
    }
}
