/*
 * Gives each MonoBehaviour type T one shared instance reached through the static Instance
 * property. Because static fields belong to each closed generic type, every T keeps its own
 * instance, lock and shutdown flag. Instance first looks for an existing T in the scene and
 * otherwise creates a GameObject carrying T. Awake registers the first copy and destroys later
 * ones, and once the registered copy is destroyed or the application quits, Instance stops handing
 * it out.
 */
using UnityEngine;

namespace Belvatia.Data.Singleton {

    /// <summary>
    /// Note: Instantiating GameObject when accessed
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

        private static bool isShuttingDown = false;

        public static bool IsShuttingDown => isShuttingDown;

        private static T instanceShuttingDown;
        private static object lockObj = new object();
        private static T instance;

        public static T Instance {
            get {
                if (isShuttingDown) {
                    if (instanceShuttingDown != null) {
                        Debug.LogWarning(string.Format("[Singleton] Instance '{0}' already destroyed. Returning null.", typeof(T)));
                        return default(T);
                    } else {
                        // Once the recorded object has actually been destroyed, Unity's overloaded
                        // null check treats it as null, so this branch drops the stale reference
                        // and lets the lookup below run again.
                        instance = default(T);
                    }
                }

                lock(lockObj) {
                    if (instance == null) {
                        instance = FindObjectOfType<T>();
                    
                        if (instance == null) {
                            var singletonObj = new GameObject();
                            // AddComponent runs Awake right away; Awake re-enters the same lock on
                            // this thread, finds instance null and registers the new component,
                            // and the assignment here stores the same object again.
                            instance = singletonObj.AddComponent<T>();
                            singletonObj.name = typeof(T).ToString() + "_Singleton";
                        }
                    }
                    return instance;
                }
            }
        }

        protected virtual void Awake() {
            lock(lockObj) {
                T thisInstance = this.GetComponent<T>();
                if(thisInstance == null) {
                    Debug.LogWarning($"{nameof(Singleton<T>)}<{typeof(T)}> doesn't have component 'typeof(T)'");
                    return;
                }
                if (instance == null) {
                    instance = thisInstance;
                } else if (thisInstance != instance) {
                    Destroy(this.gameObject);
                    this.isDestoyed = true;
                }
            }
        }

        private bool isDestoyed = false;

        public bool IsDestoyed => this.isDestoyed;

        /// <summary>
        /// Detaches self object from its parent object
        /// </summary>
        public void SetDontDestroyOnLoad() {
            transform.SetParent(null);           // Detaches this object from the parent to enable immortal objects.
            DontDestroyOnLoad(this.gameObject);
        }

        private void OnApplicationQuit() {
            SetIsShuttingDown();
        }
        private void OnDestroy() {
            SetIsShuttingDown();
        }

        // Behavior after once instance of class is destroyed.
        private void SetIsShuttingDown() {
            T thisInstance = this.GetComponent<T>();
            if(thisInstance == instance) {
                isShuttingDown = true;
                instanceShuttingDown = thisInstance;
                instance = default(T);
            }
        }
    }
}
