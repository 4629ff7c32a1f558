/*
 * After each LCC scene load completes, and only while Workable is true, reads labelled oriented
 * boxes from obj_obb_labeled.json in the scene's base directory. It then replaces the previous
 * wireframes with one fresh MonomerElement copy per box. Each copy's position and rotation are
 * converted from LCC object space to world space, then it is sized to half the box's scale and
 * given a random light colour. The load handler is subscribed in Start and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using DordaTra.LCC.Model;


namespace DordaTra.LCC.Monomer
{
    public class MonomerMgr : SingletonMono<MonomerMgr>
    {
        [SerializeField]
        private bool m_Workable;
        [SerializeField]
        private MonomerElement m_MonomerElement;

        public bool Workable { get => m_Workable; set => m_Workable = value; }

        private readonly List<MonomerElement> _monomerElements = new List<MonomerElement>();

        private OBBInfo _obbInfo;
        public OBBInfo OBBInfo => _obbInfo;
        private MonomerElement _monomerElement;

        void Awake()
        {
            // Registers this component as the shared instance in Awake, before Start runs for
            // objects loaded with it.
            Instance = this;
        }

        void Start()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLccLoadCompleteHandler;
        }


        void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLccLoadCompleteHandler;
        }

        private void OnLccLoadCompleteHandler()
        {
            if (Workable)
            {
                // Always returns an OBBInfo, even when the file is missing or unreadable, so
                // OBBInfo itself is never null after a load.
                _obbInfo = LoadOBBInfo();
                // Old boxes are destroyed before new ones are made, so repeated loads do not pile
                // up.
                ClearElements();
                GenerateElements();
            }
        }

        private OBBInfo LoadOBBInfo()
        {
            string path = LCCCtrlMgr.Instance.BaseDir + "/obj_obb_labeled.json";
            OBBInfo obbInfo = new OBBInfo();
            try
            {
                if (System.IO.File.Exists(path))
                {
                    string info = System.IO.File.ReadAllText(path, System.Text.Encoding.UTF8);
                    obbInfo.ObbDatas = JsonConvert.DeserializeObject<List<OBBData>>(info);
                    return obbInfo;
                }
                else
                {
                    Debugger.LogWarning("obb file " + path + " is not exists!");
                }
            }
            catch (Exception e)
            {
                Debugger.LogError("read obb file " + path + " fail!");
                Debugger.LogException(e);
            }
            return obbInfo;
        }

        public void GenerateElements()
        {
            // Uses the boxes from the most recent load. Elements are added to the list without
            // clearing it, so calling this twice without ClearElements doubles the boxes.
            List<OBBData> list = OBBInfo.ObbDatas;
            if (list != null && list.Count > 0)
            {
                foreach (OBBData data in list)
                {
                    MonomerElement monomerElement = m_MonomerElement.gameObject.GenerateCopy<MonomerElement>(transform);
                    monomerElement.ShowElement();
                    SetElementData(monomerElement, data);
                    _monomerElements.Add(monomerElement);
                }
            }
        }
        private void SetElementData(MonomerElement monomerElement,OBBData obbData)
        {
            monomerElement.Position = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(obbData.GetPosition());
            monomerElement.Rotation = LCCCtrlMgr.Instance.LCCObjectToWorldSpace( obbData.GetRotation());
            // Halved because MonomerElement.Size takes half extents. For example, a box of scale
            // (2,4,6) becomes Size (1,2,3).
            Vector3 size = obbData.GetScale()*0.5f;

            // Set after Position and Rotation, because the line points are computed from the
            // root's current matrix.
            monomerElement.Size = size;

            monomerElement.Color = GenerateRandomColor();
        }

        private Color GenerateRandomColor()
        {
            // Each channel is drawn from 0.5 to 1.0 so the colours stay light, and alpha is always
            // 1.
            return new Color(UnityEngine.Random.Range(0.5f, 1.0f), UnityEngine.Random.Range(0.5f, 1.0f), UnityEngine.Random.Range(0.5f, 1.0f), 1.0f);
        }

        public void ClearElements()
        {
            foreach (MonomerElement cubeElement in _monomerElements)
            {
                // Unity's Destroy takes effect at the end of the frame, but the list is cleared at
                // once so that newly generated elements are tracked on their own.
                Destroy(cubeElement.gameObject);
            }
            _monomerElements.Clear();
        }
    }
}
