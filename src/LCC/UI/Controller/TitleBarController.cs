/*
 * Relays title bar actions to subscribed listeners. Maximize and minimize only raise events. A
 * quit request hands the quit action to the listener to call, or calls it directly when no
 * listener is attached.
 */
using System;
using UnityEngine;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI.Controller
{
    public class TitleBarController : SingletonMono<TitleBarController>
    {
        public event Action OnSetWindowMaximizedHandler;
        public event Action OnSetWindowMinimizedHandler;
        public event Action<Action> OnQuitAppHandler;

        private void Awake()
        {
            Instance = this;
        }

        public void SetWindowMaximized()
        {
            OnSetWindowMaximizedHandler?.Invoke();
        }

        public void SetWindowMinimized()
        {
            OnSetWindowMinimizedHandler?.Invoke();
        }

        public void TryQuitApp(Action quit)
        {
            if (OnQuitAppHandler != null)
            {
                OnQuitAppHandler.Invoke(quit);
            }
            else
            {
                quit?.Invoke();
            }
        }
    }
}
