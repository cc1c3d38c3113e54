/*
 * Floats a short text label at a given transform. A static factory instantiates the prefab under
 * that transform, and StartEffect schedules three timed tween phases followed by release back to
 * InstanceManager: a vertical grow, a slide, and a fade while sliding. Timing uses Invoke, and
 * each slide starts from wherever the text currently is.
 */
using UnityEngine;
using UnityEngine.UI;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using TaldeNor.Instancing;
using TaldeNor.Audio;

public class InGameCursorTextEffect : MonoBehaviour
{
    [SerializeField]
    private Text _text;
    private static string PrefabName = "InGameCursorTextEffect";

    [SerializeField]
    private float _phase1Duration;
    [SerializeField]
    private float _phase2Duration;
    [SerializeField]
    private float _phase3Duration;

    [SerializeField]
    private Vector3 _initialScaleText;
    [SerializeField]
    private Vector3 _slideEffectPositionA;
    [SerializeField]
    private Vector3 _slideEffectPositionB;
    [SerializeField]
    private Vector3 _slideEffectPositionC;
    [SerializeField]
    private Vector3 _slideEffectPositionD;

    private Vector2 _initialPositionText;

    /// <summary>
    /// Records the text's layout position once, so each StartEffect can put it back before any
    /// slide.
    /// </summary>
    private void Awake()
    {
        _initialPositionText = _text.rectTransform.anchoredPosition;
    }

    /// <summary>
    /// The new instance is parented to position and its local transform is reset, so it sits on
    /// that anchor at unit scale.
    /// </summary>
    public static GameObject CreateAndStartEffect(GameObject sceneRoot, Transform position, string text, bool alignRight, float startDelay, Color color)
    {
        GameObject instance  = InstanceManager.Instance.Instantiate(sceneRoot, null, string.Format("UI/" + PrefabName));

        instance.transform.SetParent(position);
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.Euler(Vector3.zero);
        instance.transform.localScale = Vector3.one;

        InGameCursorTextEffect script = instance.GetComponent<InGameCursorTextEffect>();
        script.StartEffect(text,alignRight,startDelay,color);

        return (instance);
    }

    public void StartEffect(string text, bool alignRight, float startDelay, Color color)
    {
        _text.text = text;
        _text.color = color;
        _text.alignment = alignRight ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
        _text.rectTransform.anchoredPosition = _initialPositionText;

        gameObject.transform.localScale = new Vector3(1f, 0f, 1f);
        // Clears timers left by an earlier run, so a reused instance gets no stray phases. With
        // startDelay 0.2 and phases of 0.1, 0.5 and 0.3, the phases start at 0.2, 0.3 and 0.8 s
        // and release happens at 1.1 s.
        CancelInvoke();
        Invoke("EffectPhase1", startDelay);
        Invoke("EffectPhase2", startDelay + _phase1Duration);
        Invoke("EffectPhase3", startDelay + _phase1Duration + _phase2Duration);
        Invoke("AutoDestroy", startDelay + _phase1Duration + _phase2Duration + _phase3Duration);
    }

    private void EffectPhase1()
    {
        TweenManager.Instance.TryStopScaleCurve(_text);
        TweenManager.Instance.NewScaleCurve(_text, new Vector3(1f, 0f, 1f), Vector3.one, _phase1Duration, TweenManager.Easing.Linear);
    }

    private void EffectPhase2()
    {
        TweenManager.Instance.TryStopPositionCurve(_text);
        TweenManager.Instance.NewPositionCurve(_text, _text.rectTransform.anchoredPosition, this._slideEffectPositionC, _phase2Duration, TweenManager.Easing.Linear);
    }

    /// <summary>
    /// The fade and the final slide to _slideEffectPositionD run together over the same duration,
    /// and each stops its own earlier curve first.
    /// </summary>
    private void EffectPhase3()
    {
        TweenManager.Instance.TryStopColorCurve(_text);
        TweenManager.Instance.NewColorCurveAlpha(_text, 1f, 0f, _phase3Duration, TweenManager.Easing.EaseInCubic);
        TweenManager.Instance.TryStopPositionCurve(_text);
        TweenManager.Instance.NewPositionCurve(_text, _text.rectTransform.anchoredPosition, this._slideEffectPositionD, _phase3Duration, TweenManager.Easing.EaseInCirc);
    }

    private void AutoDestroy()
    {
        InstanceManager.Instance.Release(gameObject);
    }

}
