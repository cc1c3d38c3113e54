/*
 * Empty component with no fields or logic; only its presence can matter.
 */
using UnityEngine;

namespace TaldeNor.UI
{
    public class IgnoreCanvasGroup : MonoBehaviour
    {
    }
}
