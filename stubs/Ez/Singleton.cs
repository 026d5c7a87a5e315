// Stand-in for the Ez packages' scene singleton: finds the scene's instance, else creates one.
using UnityEngine;

namespace Ez
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (Engine.IsQuitting) return null;
                if (instance == null) instance = QuickEngine.Common.SceneInstance<T>.Find();
                return instance;
            }
        }
    }
}
