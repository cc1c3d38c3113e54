/*
 * Boots the game once: loads sound data, applies the saved sound and music switches, then opens
 * either the pending tutorial step or the three menu screens, and finally reports the load screen
 * to analytics. The object is kept alive across scene loads.
 */
using UnityEngine;
using TaldeNor.DesignPatterns;
using Game.Documents;
using TaldeNor.UI;
using UnityEngine.SceneManagement;
using Game.Managers;
using Game.UI;
using TaldeNor.Audio;

namespace Game {
	public class Startup : MonoBehaviour {
		private void Awake() {
			Application.backgroundLoadingPriority = ThreadPriority.Low;
		}

		void Start() {
			DontDestroyOnLoad(this);

		    Sounds.LoadData();

            this.LoadUserSettings();

			// Any tutorial step other than NONE takes over startup, so the menu screens are not
			// loaded on that path.
			if(UserManager.Instance.CurrentTutorial != User.TutorialStep.NONE) {
				TutorialScreenController.RunTutorial(UserManager.Instance.CurrentTutorial);
			}
			else {
				MenuBackground3DScreenController menuBackground3DScreenController = ScreenManager.Instance.LoadAsyncOrGetScreen<MenuBackground3DScreenController>(false);
				MenuMainScreenController menuMainScreenController = ScreenManager.Instance.LoadAsyncOrGetScreen<MenuMainScreenController>(false);
				MenuHUDScreenController menuHUDScreenController = ScreenManager.Instance.LoadAsyncOrGetScreen<MenuHUDScreenController>(false);

				ScreenManager.Instance.ShowScreen(menuBackground3DScreenController);
				ScreenManager.Instance.ShowScreen(menuMainScreenController, 5);
				ScreenManager.Instance.ShowScreen(menuHUDScreenController, 10);
			}

			AnalyticsManager.Instance.SendScreen("LoadScreen");
			AnalyticsManager.Instance.SendEventLoadScreen();
		}

		/// <summary>
		/// The settings are on/off switches, so each volume is either full (1) or muted (0), with
		/// no level in between.
		/// </summary>
		private void LoadUserSettings() {
		    AudioManager.Instance.VolumeSoundFX = UserManager.Instance.UserSettingsSound ? 1.0f : 0.0f ;
            AudioManager.Instance.VolumeMusic = UserManager.Instance.UserSettingsMusic ? 1.0f : 0.0f ;
		}
	}
}
