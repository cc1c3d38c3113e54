using UnityEngine;

using TaldeNor.DesignPatterns;

namespace Game.Behaviours
{
	/// <summary>
	/// The particles of a car in the race (the prefab "Particles/CarFX", under the car's drift pivot): drift smoke
	/// while its player drifts, flames in uber-nitro mode and sparks on each nitro token hit.
	/// </summary>
	public class CarFXBehaviour : MonoBehaviour
	{
		[SerializeField]
		private ParticleSystem _particlesDrift;
		[SerializeField]
		private ParticleSystem _particlesUberNitro;
		[SerializeField]
		private ParticleSystem _particlesTokenHit;
		[SerializeField]
		private int _particlesPerTokenHit = 10;

		public int PlayerIndex
		{
			get;
			set;
		}

		void Start()
		{
			Singleton<RaceManager>.Instance.OnDrift -= OnDrift;
			Singleton<RaceManager>.Instance.OnDrift += OnDrift;
			Singleton<RaceManager>.Instance.OnUberNitroStateChange -= OnUberNitroStateChange;
			Singleton<RaceManager>.Instance.OnUberNitroStateChange += OnUberNitroStateChange;
			Singleton<RaceManager>.Instance.OnComboChange -= OnComboChange;
			Singleton<RaceManager>.Instance.OnComboChange += OnComboChange;
		}

		void OnDestroy()
		{
			if (Singleton<RaceManager>.Instance != null)
			{
				Singleton<RaceManager>.Instance.OnDrift -= OnDrift;
				Singleton<RaceManager>.Instance.OnUberNitroStateChange -= OnUberNitroStateChange;
				Singleton<RaceManager>.Instance.OnComboChange -= OnComboChange;
			}
		}

		void OnDrift(int playerIndex, bool isUser, bool isStart, bool isContinue, bool isFinish, float trackPos, float driftAngle, float driftCompletionPercentage, float newNitroValue, float newUberNitroValue)
		{
			if (playerIndex != PlayerIndex)
				return;

			if (isStart)
				_particlesDrift.Play();
			else if (isFinish)
				_particlesDrift.Stop();
		}

		void OnUberNitroStateChange(int playerIndex, bool isUser, bool isEnabled)
		{
			if (playerIndex != PlayerIndex)
				return;

			if (isEnabled)
				_particlesUberNitro.Play();
			else
				_particlesUberNitro.Stop();
		}

		void OnComboChange(int playerIndex, bool isUser, int oldValue, int newValue, float newNitroValue)
		{
			if (playerIndex == PlayerIndex && newValue > oldValue)
				_particlesTokenHit.Emit(_particlesPerTokenHit);
		}
	}
}
