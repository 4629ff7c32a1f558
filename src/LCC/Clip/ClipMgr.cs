/*
 * Turns the clip box in the loaded scene attributes into a world-space box transform and a list of
 * DataMix selection entries, which it passes to LCCCtrlMgr.SetClip. Start hooks ApplyClip to both
 * the load-complete and reload-complete events, so the clip is rebuilt whenever scene data
 * arrives, and OnDestroy removes those hooks. ClipCategory tells listeners the resulting inner,
 * outer or none state, and only when it changes.
 */
using System;
using System.Collections.Generic;
using LCCCore;
using UnityEngine;
using DordaTra.LCC.App;

namespace DordaTra.LCC.Clip
{
    public class ClipMgr : SingletonMono<ClipMgr>
    {
        /// <summary>
        /// INNER and OUTER are the clipType strings ApplyClip matches. Any other string leaves
        /// ClipCategory unchanged and sends only the inside-box entry.
        /// </summary>
        public const string INNER = "inner";
        public const string OUTER = "outer";
        /// <summary>
        /// This transform carries the clip box pose. Its inverse matrix is stored in the box
        /// DataMix, so the box is selected by mapping points into this transform's local space.
        /// </summary>
        [SerializeField] private Transform m_EmptyBox;
        private ClipCategory _clipCategory;
        /// <summary>
        /// The list is reused across calls. It is cleared only when a clip box is present.
        /// </summary>
        private readonly List<DataMix> _dataMixes = new List<DataMix>();
        public Action<ClipCategory> OnClipCategoryChangedHandler;

        public ClipCategory ClipCategory
        {
            get => _clipCategory;
            set
            {
                // Because of this guard, listeners are not notified when the same category is set
                // again, for example on a reload with an unchanged clipType.
                if (_clipCategory == value) return;
                _clipCategory = value;
                OnClipCategoryChangedHandler?.Invoke(value);
            }
        }

        public Matrix4x4 LocalToWorldMatrix => m_EmptyBox.localToWorldMatrix;
        public Matrix4x4 WorldToLocalMatrix => m_EmptyBox.worldToLocalMatrix;

        private void Awake()
        {
            // The instance is assigned in Awake so other components can reach it during their own
            // Start.
            Instance = this;
        }

        private void Start()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLccLoadCompleteHandler;
            LCCCtrlMgr.Instance.OnLCCReloadCompleteHandler += OnLccLoadCompleteHandler;
        }

        private void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLccLoadCompleteHandler;
            LCCCtrlMgr.Instance.OnLCCReloadCompleteHandler -= OnLccLoadCompleteHandler;
        }

        private void OnLccLoadCompleteHandler()
        {
            ApplyClip();
        }

        public void ApplyClip()
        {
            Model.ClipBox newClipBox = LCCCtrlMgr.Instance.LCCAttrs.clipBox;
            if (newClipBox != null)
            {
                // The scene root's local-to-world matrix is applied after the clip box's own TRS,
                // which places the box in world space.
                var matrix = LCCCtrlMgr.Instance.LocalToWorldMatrix * newClipBox.GenerateTRS();
                matrix.DecomposeMatrix(out var pos, out var rotation, out var localScale);
                m_EmptyBox.position = pos;
                // The scale written to the transform is twice the decomposed scale.
                m_EmptyBox.localScale = localScale * 2f;
                m_EmptyBox.rotation = rotation;
                _dataMixes.Clear();
                DataMix dataMix = new DataMix
                {
                    type = ShapeType.Box,
                    mode = SelectMode.Inside,
                    invMat = WorldToLocalMatrix,
                    operation = OperationMode.Union
                };
                _dataMixes.Add(dataMix);
                
                // "inner" keeps the single inside-box entry. "outer" adds a second entry whose
                // only set field is the Outside mode; its other fields keep their defaults.
                var clipType = newClipBox.clipType;
                switch (clipType)
                {
                    case ClipMgr.INNER:
                        ClipCategory = ClipCategory.Inner;
                        break;
                    case ClipMgr.OUTER:
                        ClipCategory = ClipCategory.Outer;
                        DataMix outerDataMix = new DataMix
                        {
                            mode = SelectMode.Outside
                        };
                        _dataMixes.Add(outerDataMix);
                        break;
                }
                
                // SetClip runs even when clipType matched neither case, in which case it gets just
                // the inside-box entry.
                LCCCtrlMgr.Instance.SetClip(_dataMixes);
            }
            else
            {
                // With no clip box, only the category is reset. SetClip is not called and
                // _dataMixes is left as it was.
                ClipCategory = ClipCategory.None;
            }
        }
    }
}
