/*
 * Records a player's copy of a car: its class id, owner id and a level per upgrade name. The
 * CarClass it reads stats and prices from is resolved lazily from DocumentManager by id and then
 * cached. That CarClass is left out of JSON, so only the id is saved. Stat and price queries
 * combine the stored levels with the class's cumulative upgrade data.
 */
using Game.Managers;
using TaldeNor.DesignPatterns;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Game.Documents
{
	[System.Serializable]
	public class CarInstance
	{
		private string _carClassId;
		public string CarClassId { get { return _carClassId; } set { _carClassId = value; } }
		public Guid OwnerGUID { get; set; }

		/// <summary>
		/// Once filled, this cache is not refreshed if CarClassId changes.
		/// </summary>
		private CarClass _carClass;
		[JsonIgnore]
		public CarClass CarClass
		{
			get
			{
				if (_carClass == null)
				{
					_carClass = DocumentManager.Instance.GetCarClass(_carClassId);
				}
				return _carClass;
			}
		}
		public Dictionary<string, int> UpgradesLevels { get; set; }


		public CarInstance() { }

		/// <summary>
		/// Starts every upgrade of the class at level 0; a class with null Upgrades gives an empty
		/// level map.
		/// </summary>
		public CarInstance(CarClass carClass, Guid owner)
		{
			_carClass = carClass;
			_carClassId = carClass.ClassId;
			OwnerGUID = owner;
			UpgradesLevels = new Dictionary<string, int>();
			if (carClass.Upgrades != null)
			{
				foreach (var upgrade in carClass.Upgrades.Keys)
				{
					UpgradesLevels.Add(upgrade, 0);
				}
			}
		}

		public CarGameValues GetCarGameValuesWithCurrentUpgrades()
		{
			return CarClass.GetCarGameValuesAtUpgradesLevels(UpgradesLevels);
		}

		public CarGameValues GetCarGameValuesWithNoUpgrades()
		{
			return CarClass.GetCarGameValuesWithNoUpgrades();
		}

		/// <summary>
		/// An upgrade with no entry reads as level 0, the default value TryGetValue leaves in the
		/// out parameter.
		/// </summary>
		public int GetUpgradeCurrentLevel(string upgradeName)
		{
			int level;
			UpgradesLevels.TryGetValue(upgradeName, out level);
			return level;
		}

		public int GetTotalUpgradesLevel()
		{
			int level = 0;
			foreach (var temp in UpgradesLevels.Values)
			{
				level += temp;
			}
			return level;
		}

		/// <summary>
		/// Rebuilds the map with every upgrade of the class at 0, dropping any names the class no
		/// longer has.
		/// </summary>
		public void ResetAllUpgrades()
		{
			if (UpgradesLevels != null)
			{
				UpgradesLevels.Clear();
			}
			UpgradesLevels = new Dictionary<string, int>();
			if (CarClass.Upgrades != null)
			{
				foreach (var upgrade in CarClass.Upgrades.Keys)
				{
					UpgradesLevels.Add(upgrade, 0);
				}
			}
		}

		/// <summary>
		/// Returns -1 when the upgrade is unknown or already at its last level, because the next
		/// level then lies outside the list.
		/// </summary>
		public int GetUpgradeNextLevelPrice(string upgradeName)
		{
			int currentLevel = GetUpgradeCurrentLevel(upgradeName);
			int nextLevel = currentLevel + 1;
			return CarClass.GetUpgradePriceAtLevel(upgradeName, nextLevel);
		}

		/// <summary>
		/// Levels are cumulative, so adding just the next level's increment to the current totals
		/// gives the upgraded stats. At the last level that increment is zero, and the result
		/// equals the current stats.
		/// </summary>
		public CarGameValues GetCarGameValuesWithUpgradeNextLevel(string upgradeName)
		{
			int currentLevel = GetUpgradeCurrentLevel(upgradeName);
			int nextLevel = currentLevel + 1;
			CarGameValues carGameValues = GetCarGameValuesWithCurrentUpgrades();
			return carGameValues.Add(CarClass.GetUpgradeCarGameValuesAtLevel(upgradeName, nextLevel));
		}

		/// <summary>
		/// Returns false for names the class lacks, and creates a missing entry at 0. The level
		/// rises by one only while it is below the last level index. For example, an upgrade with
		/// three levels has max 2: from 1 it moves to 2 and returns true, and from 2 it returns
		/// false.
		/// </summary>
		public bool TryToImproveUpgrade(string upgradeName)
		{
			if (!CarClass.Upgrades.ContainsKey(upgradeName)) return false;

			if (!UpgradesLevels.ContainsKey(upgradeName))
			{
				UpgradesLevels.Add(upgradeName, 0);
			}

			int max = CarClass.GetUpgradeMaxLevel(upgradeName);
			int current = UpgradesLevels[upgradeName];

			if (current < max)
			{
				UpgradesLevels[upgradeName] = current + 1;
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
