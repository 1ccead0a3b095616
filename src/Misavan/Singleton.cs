/*
 * Keeps one shared instance of each component type T. The first Awake, or the first read of
 * Instance, claims the static slot, keeps that object across scene loads and runs Init if isInit
 * is not yet set. Any later copy flags itself as a duplicate and destroys its own object. Once the
 * kept instance is destroyed, Instance returns null instead of building a new object.
 */
using UnityEngine;

namespace Misavan
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        /// <summary>
        /// Static fields are separate for each closed type, so every T has its own slot and flags.
        /// </summary>
        private static T instance;
        private static bool isInit;
        private static bool isDestroying;

        private bool isDuplicate;

        public static T Instance
        {
            get
            {
                // After the kept instance is destroyed, isDestroying stays true, so this check
                // returns null rather than recreating the object.
                if (instance == null && !isDestroying)
                {
                    GameObject gameObject = new GameObject(typeof(T).ToString());
                    instance = gameObject.AddComponent<T>();
                    DontDestroyOnLoad(gameObject);

                    if (!isInit)
                    {
                        instance.Init();
                    }
                }

                return instance;
            }
        }

        public static void KillGameObject()
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
                instance = null;
            }
        }

        private void Awake()
        {
            T reference = this as T;

            if (instance == null)
            {
                instance = reference;
                DontDestroyOnLoad(gameObject);

                if (!isInit)
                {
                    Init();
                }
            }
            else if (instance != reference)
            {
                // The flag stops this copy's OnDestroy from setting isDestroying for the real
                // instance.
                isDuplicate = true;
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Overrides should call base so isInit is set, or a later instance runs Init again.
        /// </summary>
        protected virtual void Init()
        {
            isInit = true;
        }

        private void OnDestroy()
        {
            if (!isDuplicate)
            {
                isDestroying = true;
            }
        }
    }
}
