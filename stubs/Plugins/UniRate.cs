// Stand-in for the UniRate plug-in (asks the player to rate the app): with a network it opens the app's store page
// through Application.OpenURL.
using UnityEngine;

public class UniRate : MonoBehaviour
{
    private static UniRate s_instance;

    public static UniRate Instance
    {
        get
        {
            if (s_instance == null)
                s_instance = new GameObject("UniRate").AddComponent<UniRate>();
            return s_instance;
        }
    }

    public void RateIfNetworkAvailable()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
            Application.OpenURL("market://details?id=" + Application.identifier);
    }
}
