/*
 * Shows the test button only when AdsManager's test flag is set; MostrarTest starts the ads
 * manager's mediation test.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Managers;

public class TestMediation : MonoBehaviour
{
    public Button test;

    public void Start()
    {
        if (AdsManager.Instance.test)
            test.gameObject.SetActive(true);
        else
            test.gameObject.SetActive(false);
    }

    public void MostrarTest()
    {
        AdsManager.Instance.InitMediationTest();
    }
}
