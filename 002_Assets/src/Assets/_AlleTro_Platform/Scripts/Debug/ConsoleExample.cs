using UnityEngine;
using TaldeNor.Debug;

/// <summary>
/// This class was used to test the console class.
/// </summary>
public class ConsoleExample : MonoBehaviour
{
    private const string ChnApp = "APP";

    #region Basic methods

    private void Awake()
    {
    }

    /// <summary>
    /// Calling Method1 every frame gives a two-level call chain that runs each frame.
    /// </summary>
    private void Update()
    {
        Method1();
    }

    #endregion

    #region Private methods

    private void Method1()
    {
        Method2();
    }

    private void Method2()
    {
    }

    #endregion
}
