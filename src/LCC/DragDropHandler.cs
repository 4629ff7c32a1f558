/*
 * Passes the host window's file-drop notifications on to fileDropEvent subscribers through one
 * handler object. The instance getter finds or creates that object on first access, and the host
 * subscription lasts only while the component is enabled.
 */
using System;
using UnityEngine;

namespace DordaTra.LCC
{
    /// <summary>
    /// Raises fileDropEvent with the paths of files dropped on the program's window. The handler
    /// object is made (and kept across scenes) at first use.
    /// </summary>
    public class DragDropHandler : MonoBehaviour
    {
        private static DragDropHandler _instance;

        public event Action<string[]> fileDropEvent;

        public static DragDropHandler instance
        {
            get
            {
                if (_instance == null)
                {
                    // A handler already in the scene is reused; only when none exists is a new one
                    // made and kept across scenes.
                    _instance = FindObjectOfType<DragDropHandler>();
                    if (_instance == null)
                    {
                        var go = new GameObject("DragDropHandler");
                        DontDestroyOnLoad(go);
                        _instance = go.AddComponent<DragDropHandler>();
                    }
                }
                return _instance;
            }
        }

        private void Awake()
        {
            // If a handler placed in the scene wakes before anything reads instance, it claims the
            // slot, so the getter does not create a second one.
            if (_instance == null)
            {
                _instance = this;
            }
        }

        private void OnEnable()
        {
            HostWindow.FilesDropped += OnFilesDropped;
        }

        private void OnDisable()
        {
            HostWindow.FilesDropped -= OnFilesDropped;
        }

        private void OnFilesDropped(string[] paths)
        {
            Debugger.Log("files dropped: " + string.Join(", ", paths));
            fileDropEvent?.Invoke(paths);
        }
    }
}
