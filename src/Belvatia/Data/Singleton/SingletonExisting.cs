/*
 * Follows the same per-type singleton pattern, except that Instance does not build a GameObject. T
 * must already be in the scene, and when no copy is found the getter logs a warning and returns
 * null.
 */
using UnityEngine;

namespace Belvatia.Data.Singleton {

    public class SingletonExisting<T> : MonoBehaviour where T : MonoBehaviour {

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
                        instance = default(T);
                    }
                }

                lock(lockObj) {
                    if (instance == null) {
                        // FindObjectOfType does not return a T placed on an inactive object, so
                        // such a copy counts as missing here.
                        instance = FindObjectOfType<T>();
                    
                        if (instance == null) {
                            Debug.LogWarning($"SingletonWithoutNewGameObject<{typeof(T)}> must be placed in the scene");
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
                    // A second copy destroys its whole GameObject, not only this component, and
                    // sets IsDestoyed, which subclasses can check after base.Awake to skip their
                    // own setup.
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
            // Only the registered copy changes the shutdown state; a duplicate destroyed in Awake
            // leaves instance untouched because its component differs.
            if(thisInstance == instance) {
                isShuttingDown = true;
                // Recording the departing object lets Instance return null while it is being torn
                // down instead of finding it again.
                instanceShuttingDown = thisInstance;
                instance = default(T);
            }
        }
    }
}
