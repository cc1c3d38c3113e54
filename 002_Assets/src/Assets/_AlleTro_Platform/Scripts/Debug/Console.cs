using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TaldeNor.Debug
{
    /// <summary>
    /// Console class UI to add in scenes.
    /// </summary>
    public class Console : MonoBehaviour
    {
        /// <summary>
        /// The font and row height are chosen separately for running in the Unity editor and on a
        /// device.
        /// </summary>
        [SerializeField]
        private Font _fontOnUnity;

        [SerializeField]
        private Font _fontOnDevice;

        /// <summary>
        /// The defaults are 20 px rows in the editor and 40 px on a device.
        /// </summary>
        [SerializeField]
        private int _rowHeightOnUnity = 20;

        [SerializeField]
        private int _rowHeightOnDevice = 40;

        /// <summary>
        /// Fires when a new assert log is detected.
        /// </summary>
        /// <param name="message">The log message to show.</param>
        private void OnAssert(string message)
        {
        }
    }
}
