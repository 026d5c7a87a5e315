// Stand-in for the QuickEngine helpers that ship with DoozyUI: the scene singleton and the extension
// methods the scripts call (ColorFrom256, GetRandomElement, ToString with a separator).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuickEngine.Common
{
    /// <summary>Finds the scene's instance, else creates one; answers null while the game quits.</summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (Engine.IsQuitting) return null;
                if (instance == null) instance = SceneInstance<T>.Find();
                return instance;
            }
        }
    }

    internal static class SceneInstance<T> where T : MonoBehaviour
    {
        internal static T Find() =>
            Engine.Objects().OrderByDescending(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null)
            ?? new GameObject(typeof(T).Name).AddComponent<T>();
    }
}

namespace QuickEngine.Extensions
{
    public static class ColorExtensions
    {
        public static Color ColorFrom256(int r, int g, int b, int a = 255) => new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    public static class CollectionExtensions
    {
        public static T GetRandomElement<T>(this IList<T> list) => list[Random.Range(0, list.Count)];

        public static string ToString<T>(this T[] array, string separator) => string.Join(separator, array);
    }
}
