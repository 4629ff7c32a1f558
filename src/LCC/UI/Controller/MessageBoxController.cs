/*
 * Thin wrappers that open a MessageBoxView and pass their arguments to one of its ShowMessage
 * overloads. The two general overloads always set autoHide to true. ShowOKMessage fixes the OK
 * type with no cancel action, and ShowPrompt sends only a message with the Prompt type.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DordaTra.LCC.UI.Controller
{
    public class MessageBoxController : SingletonMono<MessageBoxController>
    {
       
        private void Awake()
        {
            Instance = this;
        }

        public void ShowMessage(App.MessageBoxType messageBoxType,string title, string message, System.Action okAction = null, System.Action cancelAction = null)
        {
            View.MessageBoxView.OpenView()
              .ShowMessage(messageBoxType, title,message, okAction, cancelAction,true);
        }

        /// <summary>
        /// Same as the first overload, with custom button captions.
        /// </summary>
        public void ShowMessage(App.MessageBoxType messageBoxType, string title,string message,string okTxt,string cancelTxt, System.Action okAction = null, System.Action cancelAction = null)
        {
            View.MessageBoxView.OpenView()
              .ShowMessage(messageBoxType, title,message,okTxt, cancelTxt, okAction, cancelAction, true);
        }

        /// <summary>
        /// autoHide is the only setting a caller can turn off, and only here and in ShowPrompt.
        /// </summary>
        public void ShowOKMessage(string title, string message, System.Action okAction = null,bool autoHide = true)
        {
            View.MessageBoxView.OpenView()
             .ShowMessage(App.MessageBoxType.OK, title, message, okAction, null, autoHide);
        }

        public void ShowPrompt(string message,bool autoHide = true)
        {
            View.MessageBoxView.OpenView()
             .ShowMessage(App.MessageBoxType.Prompt, message, autoHide);
        }

    }

}
