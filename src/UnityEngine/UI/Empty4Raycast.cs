namespace UnityEngine.UI
{
    /// <summary>
    /// A graphic that draws nothing but can be a button's hit target.
    /// </summary>
    public class Empty4Raycast : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
