using UnityEngine.UI;

namespace TaldeNor.UI
{
    /// <summary>
    /// A Graphic that draws nothing: an invisible rect that can still be a raycast target.
    /// </summary>
    public class NonDrawingGraphic : Graphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
