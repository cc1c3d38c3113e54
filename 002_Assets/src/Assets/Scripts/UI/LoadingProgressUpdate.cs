using UnityEngine;

namespace TaldeNor.UI
{
    /// <summary>
    /// Put this script on any loading progress update element 
    /// such as progress bar.
    /// </summary>
    public class LoadingProgressUpdate : MonoBehaviour
    {
        /// <summary>
        /// Can also use Unity's Awake() function, 
        /// but Unity binary serialization issue:
        /// Avoid using Awake function to avoid Serialization Depth Limit exceeded.
        /// </summary>
        void Start()
        {
            // Reports zero progress once before the first frame, so a subclass starts from an
            // empty state.
            OnLoadingProgressUpdate(0);
        }

        /// <summary>
        /// The base does nothing. Subclasses override it to show the value, and the range is not
        /// checked here.
        /// </summary>
        public virtual void OnLoadingProgressUpdate(float progress)
        {

        }
    }

}
