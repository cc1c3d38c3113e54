using System;
using Game.Behaviours;
using Game.Documents;
using Game.Managers;
using Game.Start;
using Game.UI;
using TaldeNor.UI;
using TaldeNor.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Tests
{
    /// <summary>
    /// The first scene with a profile past the tutorial (car 0 bought, as the tutorial buys it), so that Startup shows
    /// the menus: background on channel 0, main menu on 5, HUD on 10; and the user's taps on the screens' controls.
    /// </summary>
    public abstract class MenuFixture : EngineTest
    {
        protected static ScreenManager Screens { get { return ScreenManager.Instance; } }

        protected static UserManager User { get { return UserManager.Instance; } }

        protected static MenuMainScreenView MainMenu { get { return (MenuMainScreenView)MenuMainScreenController.ScreenController.View; } }

        /// <summary>The managers, the profile (coins and fuel as given) and the menus shown.</summary>
        protected static void StartMenus(int coins = 400, int fuel = 5)
        {
            StartScene.RegisterPlaceholders();
            StartScene.CreateManagers();
            User.CurrentTutorial = Documents.User.TutorialStep.NONE;
            User.TryToBuyCar(new CarInstance(DocumentManager.Instance.CarClassesList[0], Guid.Empty));
            User.ModifyCoins(coins - User.UserCoins);
            User.TryModifyFuel(fuel - User.UserFuel);
            StartScene.Create<Startup>();
            Settle();
        }

        /// <summary>Runs frames until no screen is loading or in a transition.</summary>
        protected static void Settle()
        {
            Host.RunFrame();
            Host.RunUntil(() => !Screens.IsInTransitionOrLoadingState());
        }

        /// <summary>The user taps the control; then the screens settle.</summary>
        protected static void Click(ControlInput control)
        {
            ExecuteEvents.Execute(control.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
            Settle();
        }

        /// <summary>The screen of that type when it is shown (active) on that channel, else null.</summary>
        protected static T Shown<T>(int channel) where T : ScreenController
        {
            T screen = Screens.GetScreen<T>();
            return screen != null && screen.gameObject.activeSelf && Screens.GetScreenChannel(screen) == channel ? screen : null;
        }

        /// <summary>The text a view's Text field shows.</summary>
        protected static string TextOf(object owner, string field) { return GetField<UnityEngine.UI.Text>(owner, field).text; }

        /// <summary>Whether a view's object (a GameObject or a component's) is set active.</summary>
        protected static bool Showing(object owner, string field)
        {
            object shown = GetField<object>(owner, field);
            return (shown as GameObject ?? ((Component)shown).gameObject).activeSelf;
        }

        /// <summary>The profile as saved in PlayerPrefs.</summary>
        protected static User Saved()
        {
            return JSON.Deserialize<User>(StringEncryption.Decrypt(PlayerPrefs.GetString("ud"), "YOUR_PLAYERPREFS_ENCRYPTION_KEY"));
        }
    }
}
