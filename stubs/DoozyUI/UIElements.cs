// Stand-in for DoozyUI's UIButton and UIElement (DoozyUI): a button's game events, sent when the host
// clicks it, and an element that shows, telling its listeners when shown.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace DoozyUI
{
    public class UIButton : MonoBehaviour
    {
        public enum ButtonActionType { OnClick }

        public List<string> onClickGameEvents = new List<string>();

        public void AddGameEvent(string gameEvent, ButtonActionType actionType)
        {
            if (!string.IsNullOrEmpty(gameEvent) && actionType == ButtonActionType.OnClick) onClickGameEvents.Add(gameEvent);
        }

        /// <summary>For the host: a click, which sends each OnClick game event. A hidden button takes no clicks.</summary>
        public void Click()
        {
            if (!isActiveAndEnabled)
            {
                Console.WriteLine("click ignored: " + name + " is not active");
                return;
            }
            foreach (var gameEvent in onClickGameEvents.ToList()) UIManager.SendGameEvent(gameEvent);
        }
    }

    public class UIElement : MonoBehaviour
    {
        public bool isVisible;
        public UnityEvent OnInAnimationsFinish = new UnityEvent();

        /// <summary>Activates the element; its in-animations finish at once.</summary>
        public void Show()
        {
            gameObject.SetActive(true);
            isVisible = true;
            OnInAnimationsFinish.Invoke();
        }
    }
}
