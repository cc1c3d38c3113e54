/*
 * Tracks whether an ad tagged for app reactivation is ready and whether another ad is on screen;
 * one second after the app regains focus, it clears the ready flag if no ad is showing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
public class BecomeActiveAdDisplayer : MonoBehaviour 
{
	private bool isAdReady = false;
	private const string tag_become_active="application-did-become-active";
	/// <summary>
	/// Starts true, so the ready flag is not cleared until a hide or failed state plus the
	/// five-second gap.
	/// </summary>
	private bool isThereAnAdBeingDisplayed = true;

	public string TAG_BECOME_ACTIVE {
		get {
			return tag_become_active;
		}
	}

	void Awake()
	{
    }
	
	void OnApplicationFocus( bool focus )
	{
		if (focus) { 
			StartCoroutine(ShowAdDelayed(1.0f));
		}
	}

	private IEnumerator ShowAdDelayed(float time) {
		yield return new WaitForSeconds(time);
		if (isAdReady && !isThereAnAdBeingDisplayed) {
			isAdReady = false;
		}
	}
	
	private void GenericAdListener(string state, string tag)
	{
		if (state.Equals("show")) {
			isThereAnAdBeingDisplayed = true;
			
		} else if (state.Equals("hide")) {
			
			StartCoroutine(AdNoLongerBeingDisplayed());
			
		} else if (state.Equals("failed")) {
			
			StartCoroutine(AdNoLongerBeingDisplayed());
			
		} else if (state.Equals("available") && tag == tag_become_active) {
			isAdReady = true;
		}
	}
	
	private IEnumerator AdNoLongerBeingDisplayed() {
		yield return new WaitForSeconds(5); //Force minimum time between ads
		isThereAnAdBeingDisplayed = false;
	}
}
