// Stand-in for DoozyUI's UIManager (DoozyUI): game events sent to the scene's GameEventListeners,
// notifications (printed), and the master canvas.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace DoozyUI
{
    public static class UIManager
    {
        public const string MasterCanvasName = "MasterCanvas";

        internal static readonly List<GameEventListener> listeners = new List<GameEventListener>();

        static UIManager()
        {
            Engine.Cleared += () => listeners.Clear();
        }

        public static void SendGameEvent(string gameEvent)
        {
            Console.WriteLine("event: " + gameEvent);
            foreach (var listener in listeners.ToList())
                if (listener != null && listener.isActiveAndEnabled) listener.Receive(gameEvent);
        }

        public static void ShowNotification(string prefabName, float duration, bool addToQueue, string title, string message)
        {
            Console.WriteLine("notification: " + title + ": " + message);
        }

        /// <summary>The scene's master canvas, which the scene always has; nothing is made when missing.</summary>
        public static UICanvas GetMasterCanvas(bool createIfMissing = true) =>
            Engine.Objects().OrderByDescending(g => g.activeInHierarchy)
                .SelectMany(g => g.GetComponents<UICanvas>()).FirstOrDefault(c => c.IsMasterCanvas);
    }

    public class UICanvas : MonoBehaviour
    {
        /// <summary>The object's name, "MasterCanvas", marks the master canvas.</summary>
        public bool IsMasterCanvas => name == UIManager.MasterCanvasName;
        public RectTransform RectTransform => transform as RectTransform;
    }

    /// <summary>Hears the game events named gameEvent (empty: every event) while enabled.</summary>
    public class GameEventListener : MonoBehaviour
    {
        [Serializable]
        public class StringEvent : UnityEvent<string> { }

        public string gameEvent = string.Empty;
        public StringEvent OnGameEvent = new StringEvent();
        public UnityEvent OnEvent = new UnityEvent();

        void OnEnable()
        {
            if (!UIManager.listeners.Contains(this)) UIManager.listeners.Add(this);
        }

        void OnDisable() => UIManager.listeners.Remove(this);

        internal void Receive(string sent)
        {
            if (!string.IsNullOrEmpty(gameEvent) && gameEvent != sent) return;
            OnGameEvent.Invoke(sent);
            OnEvent.Invoke();
        }
    }
}
