namespace UnityEngine.UI
{
    /// <summary>
    /// A member zone of a hover group: the group counts the pointer over it as over the group.
    /// </summary>
    public class HoverBounds : MonoBehaviour
    {
        private HoverBoundsGroup _group;

        public HoverBoundsGroup HoverBoundsGroup
        {
            get => _group;
            set
            {
                if (_group != null) _group.Remove(this);
                _group = value;
                if (_group != null) _group.Add(this);
            }
        }

        internal bool Contains(Vector2 screenPoint)
        {
            var rect = transform as RectTransform;
            return rect != null && Hover.ZoneContains(transform, new Bounds(rect.rect.center, rect.rect.size), screenPoint);
        }

        private void OnDestroy()
        {
            if (_group != null) _group.Remove(this);
        }
    }
}
