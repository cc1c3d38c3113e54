/*
 * Formats game events into category, action and label strings for Google Analytics. Every send
 * goes through LogEventGoogleAnalytics or LogScreenGoogleAnalytics, which first refresh a shared
 * list of five custom dimensions from UserManager. Each hit therefore carries the player's coins,
 * fuel, car class, tournament progress and race count at send time. Awake builds the upgrade name
 * to letter map and allocates that list; on the first run only, it stores the install date in
 * PlayerPrefs and sends an Install event. Car upgrade levels are encoded as letter-plus-level
 * pairs joined by underscores.
 */
using System;
using UnityEngine;
using TaldeNor.DesignPatterns;
using System.Collections.Generic;
using Game.Documents;
using Game.UI;

namespace Game.Managers
{
	public class AnalyticsManager : Singleton<AnalyticsManager> 
	{
		#region fields and properties

		/// <summary>
		/// Pairs an upgrade's key in UpgradesLevels with the one-letter code used in event strings;
		/// transmission uses a lowercase t so it differs from turbo's T.
		/// </summary>
		class Upgrade {
			public string Name;
			public string Letter;
			public Upgrade() {
			}
			
			public Upgrade(string name, string letter) {
				Name = name;
				Letter = letter;
			}
		}
		
		private Upgrade _brakeUpgrade = new Upgrade("BRAKES", "B");
		private Upgrade _engineUpgrade = new Upgrade("ENGINE", "E");
		private Upgrade _turboUpgrade = new Upgrade("TURBO", "T");
		private Upgrade _transmissionUpgrade = new Upgrade("TRANSMISSION", "t");
		private Upgrade _wheelsUpgrade = new Upgrade("WHEELS", "W");
		private Upgrade _nitroUpgrade = new Upgrade("NITRO", "N");
		
		private List<string> _customDimensions = null;
		/// <summary>
		/// Maps upgrade names to letters for SendEventUpgrades; Add throws on a duplicate name, so
		/// each name must be unique.
		/// </summary>
		private Dictionary<string, string> _upgradeLetters = null;
		private System.DateTime _dateInstall;
		protected override void Awake()
		{
			base.Awake();
			_upgradeLetters = new Dictionary<string, string>();
			_upgradeLetters.Add(_brakeUpgrade.Name, _brakeUpgrade.Letter);
			_upgradeLetters.Add(_engineUpgrade.Name, _engineUpgrade.Letter);
			_upgradeLetters.Add(_turboUpgrade.Name, _turboUpgrade.Letter);
			_upgradeLetters.Add(_transmissionUpgrade.Name, _transmissionUpgrade.Letter);
			_upgradeLetters.Add(_wheelsUpgrade.Name, _wheelsUpgrade.Letter);
			_upgradeLetters.Add(_nitroUpgrade.Name, _nitroUpgrade.Letter);
			// Must run before the Install event below, because UpdateCustomDimensions writes
			// indices 0 to 4 and would fail on a null or short list.
			InitCustomDimensions();
			string dateInstallUser = PlayerPrefs.GetString("dateInstallEvent", string.Empty);
			
			// An empty stored value marks a first run: the current time becomes the install date
			// and Install is sent once; afterwards the stored string is parsed back.
			if(string.IsNullOrEmpty(dateInstallUser))
			{
				_dateInstall = System.DateTime.Now;
				LogEventGoogleAnalytics("Install","-","-");
				PlayerPrefs.SetString("dateInstallEvent", _dateInstall.ToString());
				PlayerPrefs.Save();
			}
			else
			{
				// The date is written with ToString and read with TryParse, both using the current
				// culture; if parsing fails, _dateInstall is left at DateTime.MinValue.
				System.DateTime.TryParse(dateInstallUser, out _dateInstall);
			}
		}
		#endregion fields and properties


		#region public methods to define events
		public void SendEventLoadScreen()
		{
			LogEventGoogleAnalytics("LoadScreen","-","-");
		}
		
		public void SendEventTutorial(string step, string label)
		{
			LogEventGoogleAnalytics("Tutorial", "Step"+step, label);
		}
		
		public void SendEventPopup(string action, string label)
		{
			LogEventGoogleAnalytics("PopUp", action, label );
		}
		
		public void SendEventCarSelected()
		{
			Dictionary<string, int> upgradesLevels = UserManager.Instance.UserSelectedCarInstance.UpgradesLevels;
			string category = "Car_"+ (UserManager.Instance.UserSelectedCarInstance.CarClass).ClassId;
			string label = string.Empty;
			string value = string.Empty;
			// With brakes 2, engine 1, turbo 0, transmission 3, wheels 1 and nitro 0, this yields
			// label B2_E1_T0_t3 and value W1_N0. A missing key throws inside the try, and the
			// event is still sent with whatever strings were assigned (both empty if the label
			// failed).
			try
			{
				label = _brakeUpgrade.Letter+upgradesLevels[_brakeUpgrade.Name]+"_"
					+_engineUpgrade.Letter+upgradesLevels[_engineUpgrade.Name]+"_"
						+_turboUpgrade.Letter+upgradesLevels[_turboUpgrade.Name]+"_"
						+_transmissionUpgrade.Letter+upgradesLevels[_transmissionUpgrade.Name];
				value = _wheelsUpgrade.Letter+upgradesLevels[_wheelsUpgrade.Name]+"_"
						+_nitroUpgrade.Letter+upgradesLevels[_nitroUpgrade.Name];
			}
			catch (Exception) 
			{
			}
			LogEventGoogleAnalytics(category, label, value);
		}
		
		public void SendEventUpgrades(string upgradeName, int upgradeLevel, int upgradePrice)
		{
			Dictionary<string, int> upgradesLevels = UserManager.Instance.UserSelectedCarInstance.UpgradesLevels;
			string category = string.Empty;
			string label = string.Empty;
			string value = upgradePrice.ToString();
			
			try
			{
				// ENGINE at level 3 gives the category Upgrade_E3; an unknown name leaves category
				// and label empty, but the price is still sent.
				category = "Upgrade_" + _upgradeLetters[upgradeName] + upgradeLevel;
				label = _brakeUpgrade.Letter+upgradesLevels[_brakeUpgrade.Name]+"_"
					+_engineUpgrade.Letter+upgradesLevels[_engineUpgrade.Name]+"_"
						+_turboUpgrade.Letter+upgradesLevels[_turboUpgrade.Name]+"_"
						+_transmissionUpgrade.Letter+upgradesLevels[_transmissionUpgrade.Name]+"_"
						+_wheelsUpgrade.Letter+upgradesLevels[_wheelsUpgrade.Name]+"_"
						+_nitroUpgrade.Letter+upgradesLevels[_nitroUpgrade.Name];
			}
			catch (Exception) 
			{

			}
			LogEventGoogleAnalytics(category, label, value);
		}
		
		public void SendEventFinishRace(TournamentRace race, RaceResult raceResult)
		{
			int currentTournamentIndex;
			int currentRaceIndex;
			
			// After a win, the highest completed race is reported as is; after a loss, the
			// reported race is the one after it, hence the +1.
			if(raceResult.Won)
			{
				currentTournamentIndex = UserManager.Instance.GetCurrentTournamentIndex();
				currentRaceIndex = UserManager.Instance.GetTournamentHighestCompletedRace(currentTournamentIndex);
				//En caso de que la ultima carrera en la que se gane sea la 1
				if(currentRaceIndex == 0 && currentTournamentIndex != 0)
				{
					// A highest completed index of 0 in any tournament but the first is taken as
					// the win having closed the previous tournament, so both indices come from
					// that one.
					currentRaceIndex = UserManager.Instance.GetTournamentHighestCompletedRace(currentTournamentIndex-1);
					currentTournamentIndex--;
				}
			}
			else
			{
				currentTournamentIndex = UserManager.Instance.GetCurrentTournamentIndex();
				currentRaceIndex = UserManager.Instance.GetTournamentHighestCompletedRace(currentTournamentIndex) + 1;
			}
			
			// Tournament index is shown one-based: for tournament index 1, race id 5 and race
			// index 3, a win gives Win_T2_5_3, while a non-tournament loss gives Lose_RR_5 with no
			// race index.
			string category = (raceResult.Won ? "Win" : "Lose") + "_" + (race.IsTournament ? "T" + (currentTournamentIndex + 1) : "RR") 
				+ "_" + race.Race.RaceId + (race.IsTournament ?  "_" + currentRaceIndex: "");
			
			// Fields use two decimals: distance 12.5, drift 35.2, 4 of 6 nitro tokens, combo 3 and
			// 1.75 uber-nitro seconds give 12.50_35.20%_4/6_3_1.75.
			string label = raceResult.OpponentDistance.ToString("F2") + "_" + raceResult.DriftPercent.ToString("F2")+ "%_" + raceResult.NitroTokensSuccess 
				+ "/" + raceResult.NitroTokensTotal + "_" + raceResult.MaxCombo + "_" + raceResult.SecondsInUberNitro.ToString("F2");
			
			string value = race.Race.Difficulty + "_" + raceResult.Fails + "_FR" +raceResult.FramesPerSecond.ToString("F2");
			
			LogEventGoogleAnalytics(category, label, value);
		}
		
		//<CoinsBalance+-, action, +balanceValue>
		public void SendEventCoinsBalance(string action, int balance)
		{
			string category = "CoinsBalanceChange";
			// Non-negative balances get a plus sign, so 50 gives +50, 0 gives +0 and -20 stays
			// -20.
			string label = (balance >= 0 ? "+" : string.Empty) + balance;
			LogEventGoogleAnalytics(category, action, label);
		}

		//<FuelBalance+-, action, +balanceValue>
		public void SendEventFuelBalance(string action, int balance)
		{
			string category = "FuelBalanceChange";
			string label = (balance >=0 ? "+" : string.Empty) + balance;
			LogEventGoogleAnalytics(category , action, label);
		}
		
		//<Ads, Type+State, showLocation>
		public void SendEventAdsShowStatic(string label)
		{
			string category = "Ads";
			string action = "Show Static";
			LogEventGoogleAnalytics(category, action, label);
		}
		
		public void SendEventAdsShowVideo(string label)
		{
			string category = "Ads";
			string action = "Show Video";
			LogEventGoogleAnalytics(category, action, label);
		}
		
		public void SendEventAdsShowIncentivized(string label)
		{
			string category = "Ads";
			string action = "Show Rewarded";
			LogEventGoogleAnalytics(category, action, label);
		}	
		
		public void SendScreen(string screen)
		{
			LogScreenGoogleAnalytics(screen);
		}
		
		private void LogEventGoogleAnalytics(string category, string action, string label)
		{
			UpdateCustomDimensions();
			// The same list object is refreshed and passed on every call, so it holds whatever the
			// last send wrote.
			GoogleAnalytics.LogEvent(category, action, label, _customDimensions);
		}
		
		private void LogScreenGoogleAnalytics(string screen)
		{
			UpdateCustomDimensions();
			GoogleAnalytics.LogScreen(screen, _customDimensions);
		}
		#endregion public methods to define events

		#region private methods
		private void InitCustomDimensions()
		{
			_customDimensions = new List<string>();
			for (int i = 0; i < 5; i++)
				_customDimensions.Add(string.Empty);
		}
		
		private void UpdateCustomDimensions()
		{
			// Reads the selected car and tournament state from UserManager on every send, so
			// UserManager must be able to answer these whenever an event goes out. For tournament
			// index 0 with race 2 completed, slot 3 reads T1_2_ followed by the difficulty.
			_customDimensions[0] = UserManager.Instance.UserCoins.ToString();
			_customDimensions[1] = UserManager.Instance.UserFuel.ToString();
			_customDimensions[2] = UserManager.Instance.UserSelectedCarInstance.CarClassId.ToString();
			_customDimensions[3] = "T" + (UserManager.Instance.GetCurrentTournamentIndex() + 1)+ "_"
				+ UserManager.Instance.GetTournamentHighestCompletedRace(UserManager.Instance.GetCurrentTournamentIndex())
					+"_"+ UserManager.Instance.GetCurrentTournamentRaceDifficulty();
			_customDimensions[4] = UserManager.Instance.RaceCounter.ToString();
		}
		#endregion private methods

		private string _FtueEvent
		{
			get 
			{ 
				// Yields _ftue within 600 seconds of the install date or while any tutorial step
				// other than NONE is active; with an install date of MinValue, only the tutorial
				// check can match.
				return (System.DateTime.Now - _dateInstall).TotalSeconds < 600 || 
					UserManager.Instance.CurrentTutorial != User.TutorialStep.NONE ? "_ftue" : string.Empty;
			}
		}
	}
}
