using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A hover area made of its own bounds and its members' bounds: enter when the pointer enters
    /// any of them, exit when it has left all of them.
    /// </summary>
    public class HoverBoundsGroup : MonoBehaviour
    {
        [SerializeField] private Hover.HoverEvent m_OnPointerEnter = new Hover.HoverEvent();
        [SerializeField] private Hover.HoverEvent m_OnPointerExit = new Hover.HoverEvent();
        [SerializeField] private Bounds m_Bounds;
        [SerializeField] private bool m_BoundsFromRect = true;

        private readonly List<HoverBounds> _members = new List<HoverBounds>();
        private bool _inside;

        public Hover.HoverEvent onPointerEnter => m_OnPointerEnter;
        public Hover.HoverEvent onPointerExit => m_OnPointerExit;

        /// <summary>
        /// The group's own zone in its local space; until it is set, the zone is its rectangle.
        /// </summary>
        public Bounds Bounds
        {
            get
            {
                if (m_BoundsFromRect && transform is RectTransform rect)
                {
                    return new Bounds(rect.rect.center, rect.rect.size);
                }
                return m_Bounds;
            }
            set
            {
                m_Bounds = value;
                m_BoundsFromRect = false;
            }
        }

        internal void Add(HoverBounds member)
        {
            if (!_members.Contains(member)) _members.Add(member);
        }

        internal void Remove(HoverBounds member) => _members.Remove(member);

        private void Update()
        {
            Vector2 mouse = Input.mousePosition;
            bool inside = Hover.ZoneContains(transform, Bounds, mouse);
            foreach (var member in _members)
            {
                inside |= member != null && member.isActiveAndEnabled && member.Contains(mouse);
            }
            if (inside == _inside) return;
            _inside = inside;
            var data = new PointerEventData(EventSystem.current) { position = mouse };
            if (inside) m_OnPointerEnter.Invoke(data); else m_OnPointerExit.Invoke(data);
        }

        private void OnDisable()
        {
            _inside = false;
        }
    }
}
