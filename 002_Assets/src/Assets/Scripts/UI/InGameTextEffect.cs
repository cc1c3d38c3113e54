/*
 * Spawns a UI text effect prefab chosen by effect type, pins it to a given transform and plays a
 * three-phase tween animation on one text and two sliding images before handing the object back to
 * InstanceManager. StartEffect runs phase 1 at once and schedules phase 2, phase 3 and the release
 * with Invoke at cumulative delays. Later phases stop any curve still running on the same target
 * and start the next one from its current anchored position, so the motion continues without a
 * jump. All phases share the serialized durations and the four slide positions A–D.
 */
using TaldeNor.DesignPatterns;
using TaldeNor.Instancing;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
	public class InGameTextEffect : MonoBehaviour
	{
		/// <summary>
		/// Indexed by the integer value of EffectType, so the order must match the enum values 0–3.
		/// A new enum value without a name at its index throws IndexOutOfRangeException.
		/// </summary>
		private static string[] PrefabsNames = { "InGameTextEffectNitro", "InGameTextEffectFinishWin", "InGameTextEffectFinishLose", "InGameTextEffectCombo" };

		public enum EffectType
		{
			NITRO = 0,
			FINISH_WIN = 1,
			FINISH_LOSE = 2,
			COMBO = 3
		}
		
		[SerializeField]
		private Text _text = null;
		[SerializeField]
		private Image _imageEffect1 = null;
		[SerializeField]
		private Image _imageEffect2 = null;

		[SerializeField]
		private float _phase1Duration = 0f;
		[SerializeField]
		private float _phase2Duration = 0f;
		[SerializeField]
		private float _phase3Duration = 0f;

		[SerializeField]
		private Vector3 _initialScaleText = Vector3.zero;
		
		[SerializeField]
		private Vector3 _slideEffectPositionA = Vector3.zero;
		[SerializeField]
		private Vector3 _slideEffectPositionB = Vector3.zero;
		[SerializeField]
		private Vector3 _slideEffectPositionC = Vector3.zero;
		[SerializeField]
		private Vector3 _slideEffectPositionD = Vector3.zero;

		public void Awake()
		{
		}
		
		public static GameObject CreateAndStartEffect(EffectType effectType, GameObject sceneRoot, Transform position, string text)
		{
			// Builds the resource path by concatenation; for example, COMBO (3) gives
			// "UI/InGameTextEffectCombo".
			GameObject newInstance = Singleton<InstanceManager>.Instance.Instantiate(sceneRoot, null, string.Format("UI/" + PrefabsNames[(int)effectType]));
			
			// SetParent keeps the world position, so the local position and scale are reset
			// afterwards to snap the effect exactly onto the anchor transform.
			newInstance.transform.SetParent(position);
			newInstance.transform.localPosition = Vector3.zero;
			newInstance.transform.localScale = Vector3.one;
			
			// The prefab root must carry an InGameTextEffect; otherwise instance is null and
			// StartEffect throws.
			var instance = newInstance.GetComponent<InGameTextEffect>();
			instance.StartEffect(text);
			
			return newInstance;
		}
		
		public void StartEffect(string text)
		{

			_text.text = text;

			EffectPhase1();
			
			// Invoke finds the methods by name, so renaming them silently breaks the sequence.
			// With durations 0.3, 1.0 and 0.4, phase 2 starts at 0.3 s, phase 3 at 1.3 s and the
			// release happens at 1.7 s.
			Invoke("EffectPhase2",_phase1Duration);
			Invoke("EffectPhase3",_phase1Duration+_phase2Duration);
			Invoke("AutoDestroy",_phase1Duration+_phase2Duration+_phase3Duration);
		}
		
		private void EffectPhase1()
		{
			// Entry: the text grows from _initialScaleText to full size and fades in, image 1
			// slides A→B, image 2 slides D→C, and both images fade in.
			Singleton<TweenManager>.Instance.NewScaleCurve(_text, _initialScaleText, Vector3.one, _phase1Duration, TweenManager.Easing.EaseOutQuint);
			Singleton<TweenManager>.Instance.NewColorCurveAlpha(_text, 0, 1, _phase1Duration, TweenManager.Easing.EaseOutQuint);
		
			Singleton<TweenManager>.Instance.NewPositionCurve(_imageEffect1, _slideEffectPositionA, _slideEffectPositionB, _phase1Duration, TweenManager.Easing.EaseOutCirc);
			Singleton<TweenManager>.Instance.NewColorCurveAlpha(_imageEffect1, 0, 1, _phase1Duration, TweenManager.Easing.EaseOutSine);
			
			Singleton<TweenManager>.Instance.NewPositionCurve(_imageEffect2, _slideEffectPositionD, _slideEffectPositionC, _phase1Duration, TweenManager.Easing.EaseOutCirc);
			Singleton<TweenManager>.Instance.NewColorCurveAlpha(_imageEffect2, 0, 1, _phase1Duration, TweenManager.Easing.EaseOutSine);
		}
		
		private void EffectPhase2()
		{
			// Stops the phase 1 slide in case it is still running, so two curves do not fight over
			// the image. The images then drift linearly past each other: image 1 toward C, image 2
			// toward B.
			Singleton<TweenManager>.Instance.TryStopPositionCurve(_imageEffect1);		
			Singleton<TweenManager>.Instance.NewPositionCurve(_imageEffect1, _imageEffect1.rectTransform.anchoredPosition, _slideEffectPositionC, _phase2Duration, TweenManager.Easing.Linear);

			Singleton<TweenManager>.Instance.TryStopPositionCurve(_imageEffect2);			
			Singleton<TweenManager>.Instance.NewPositionCurve(_imageEffect2, _imageEffect2.rectTransform.anchoredPosition, _slideEffectPositionB, _phase2Duration, TweenManager.Easing.Linear);

		}
		
		private void EffectPhase3()
		{
			// Exit: the text shrinks to zero and fades out, image 1 leaves toward D and image 2
			// toward A, each fading out. The prior curves are stopped first so the new ones take
			// over cleanly.
			Singleton<TweenManager>.Instance.TryStopScaleCurve(_text);
			Singleton<TweenManager>.Instance.NewScaleCurve(_text, Vector3.one, Vector3.zero, _phase3Duration, TweenManager.Easing.EaseInQuint);
			
			Singleton<TweenManager>.Instance.TryStopColorCurve(_text);
			Singleton<TweenManager>.Instance.NewColorCurveAlpha(_text, 1, 0, _phase3Duration, TweenManager.Easing.EaseInCubic);
			
			Singleton<TweenManager>.Instance.TryStopPositionCurve(_imageEffect1);
			Singleton<TweenManager>.Instance.NewPositionCurve(_imageEffect1, _imageEffect1.rectTransform.anchoredPosition, _slideEffectPositionD, _phase3Duration, TweenManager.Easing.EaseInCirc);
			Singleton<TweenManager>.Instance.TryStopColorCurve(_imageEffect1);
			Singleton<TweenManager>.Instance.NewColorCurveAlpha(_imageEffect1, 1, 0, _phase3Duration, TweenManager.Easing.EaseInSine);
			
			Singleton<TweenManager>.Instance.TryStopPositionCurve(_imageEffect2);
			Singleton<TweenManager>.Instance.NewPositionCurve(_imageEffect2, _imageEffect2.rectTransform.anchoredPosition, _slideEffectPositionA, _phase3Duration, TweenManager.Easing.EaseInCirc);
			Singleton<TweenManager>.Instance.TryStopColorCurve(_imageEffect2);
			Singleton<TweenManager>.Instance.NewColorCurveAlpha(_imageEffect2, 1, 0, _phase3Duration, TweenManager.Easing.EaseInSine);
		}

		private void AutoDestroy()
		{
			// Releases through the same InstanceManager that created the object in
			// CreateAndStartEffect, not through Destroy.
			Singleton<InstanceManager>.Instance.Release(this.gameObject);
		}
		
		
	}
}
