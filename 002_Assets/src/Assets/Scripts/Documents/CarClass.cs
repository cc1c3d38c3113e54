/*
 * Represents a car model as a dictionary of named upgrades, each a list of levels. A car's stats
 * are the sum, over its upgrades, of each upgrade's levels from 0 up to the chosen level; level 0
 * carries the base stats and the base price. GetOpponent builds a synthetic class whose only
 * upgrade, "base", holds stats shifted by a difficulty-dependent score offset.
 */
using Game.Managers;
using TaldeNor.DesignPatterns;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Documents
{
	[System.Serializable]
	public class CarClass
	{
		public CarClass() { }

		public string ClassId { get; set; }
		public string DisplayName { get; set; }

		public Dictionary<string, CarUpgrade> Upgrades { get; set; }

		/// <summary>
		/// Only keys present in both dictionaries count. An upgrade missing from upgradesLevels
		/// adds nothing, not even its level 0, and unknown keys are ignored.
		/// </summary>
		public CarGameValues GetCarGameValuesAtUpgradesLevels(Dictionary<string, int> upgradesLevels)
		{
			CarGameValues carGameValues = new CarGameValues();
			CarUpgrade carUpgrade;
			foreach (var temp in upgradesLevels)
			{
				if (Upgrades.TryGetValue(temp.Key, out carUpgrade))
				{
					carGameValues.Add(carUpgrade.GetTotalCarValuesAtLevel(temp.Value));
				}
			}
			return carGameValues;

		}
		public CarGameValues GetCarGameValuesWithNoUpgrades()
		{
			CarGameValues carGameValues = new CarGameValues();
			foreach (var temp in Upgrades.Values)
			{
				carGameValues.Add(temp.GetTotalCarValuesAtLevel(0));
			}
			return carGameValues;
		}
		
		/// <summary>
		/// The purchase price is the sum of each upgrade's level-0 price.
		/// </summary>
		public int GetCarPrice()
		{
			int totalPrice = 0;
			foreach (var temp in Upgrades.Values)
			{
				totalPrice += temp.GetPriceAtLevel(0);
			}
			return totalPrice;
		}

		/// <summary>
		/// Returns only that level's increment, not the running total; an unknown name gives zero
		/// values.
		/// </summary>
		public CarGameValues GetUpgradeCarGameValuesAtLevel(string upgradeName, int level)
		{
			CarUpgrade carUpgrade;
			if (Upgrades.TryGetValue(upgradeName, out carUpgrade))
			{
				return carUpgrade.GetValuesAtLevel(level);
			}
			return new CarGameValues();
		}

		/// <summary>
		/// Returns 0 for an unknown name, the same result as an upgrade with a single level.
		/// </summary>
		public int GetUpgradeMaxLevel(string upgradeName)
		{
			CarUpgrade carUpgrade;
			if (Upgrades.TryGetValue(upgradeName, out carUpgrade))
			{
				return carUpgrade.GetMaxLevel();
			}
			return 0;
		}

		/// <summary>
		/// Returns -1 for an unknown name or for a level outside the upgrade's list.
		/// </summary>
		public int GetUpgradePriceAtLevel(string upgradeName, int level)
		{

			CarUpgrade carUpgrade;
			if (!Upgrades.TryGetValue(upgradeName, out carUpgrade))
			{
				return -1;
			}
			return carUpgrade.GetPriceAtLevel(level);


		}

		/// <summary>
		/// Difficulty -1 uses the tutorial offset, and 0 to 2 index the easy, medium and hard
		/// offsets; any other value throws an index-out-of-range exception. A null carClassId picks
		/// a random loaded class id, since the integer Random.Range excludes its upper bound. The
		/// single "base" upgrade has one level priced 0, so GetCarGameValuesWithNoUpgrades returns
		/// the opponent stats and GetCarPrice returns 0.
		/// </summary>
		public static CarClass GetOpponent(CarGameValues baseCarGameValues, int difficulty = -1, string carClassId = null) //-1 si es tutorial
		{
			float[] scoreDifferences = { DocumentManager.GlobalParameters.ScoreDifferenceEasy, DocumentManager.GlobalParameters.ScoreDifferenceMedium, DocumentManager.GlobalParameters.ScoreDifferenceHard };

			CarGameValues opponentValues;

			if (difficulty == -1)
			{
				opponentValues = baseCarGameValues.GetNewCarGameValuesWithOffset(DocumentManager.GlobalParameters.ScoreDifferenceTutorial);
			}
			else
			{
				opponentValues = baseCarGameValues.GetNewCarGameValuesWithOffset(scoreDifferences[difficulty]);
			}

			var opponentClass = new CarClass();
			var carClasses = DocumentManager.Instance.CarClassesList;
			opponentClass.ClassId = (carClassId == null) ? carClasses[Random.Range(0, carClasses.Count)].ClassId : carClassId;
			opponentClass.DisplayName = "Oponente";

			var opponentUpgrade = new CarUpgrade("base", opponentValues);
			opponentClass.Upgrades = new Dictionary<string, CarUpgrade>();
			opponentClass.Upgrades.Add(opponentUpgrade.ClassId, opponentUpgrade);

			return opponentClass;
		}

		public override string ToString()
		{
			string ret = "ClassID: " + ClassId + "\nDisplayName: " + DisplayName + "\n\n";
			if (Upgrades != null)
			{
				foreach (var upgrade in Upgrades.Values)
				{
					ret += upgrade.ClassId + "\n" + upgrade.ToString();
				}
			}
			return ret;
		}
	}
}
