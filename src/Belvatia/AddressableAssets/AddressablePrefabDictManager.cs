/*
 * Loads a serialized list of addressable GameObjects, takes the TPrefab component from each, and
 * indexes it under a key that the caller derives. It then clones those prefabs on demand.
 * SetupAsync must finish, making IsReady true, before Instantiate or GetPrefabOf are used.
 * ReleaseAll destroys the clones, releases the load handles and clears the map, so setup can run
 * again.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Belvatia.AddressableAssets {

    [System.Serializable]
    public class AddressablePrefabDictManager<TKey, TPrefab>
    where TPrefab : UnityEngine.Object
    {
        private List<AsyncOperationHandle> handles = new List<AsyncOperationHandle>();
        private Dictionary<TKey, TPrefab> dict = new Dictionary<TKey, TPrefab>();
        [UnityEngine.SerializeField] private List<AssetReferenceGameObject> references;

        private List<UnityEngine.GameObject> instantiatedObjects = new List<UnityEngine.GameObject>();
        private bool isReady;
        public bool IsReady => isReady;

        /// <summary>
        /// Loads one reference at a time and awaits each before starting the next; when two prefabs
        /// map to the same key, the later one stays in the map.
        /// </summary>
        public async Task SetupAsync(System.Func<TPrefab, TKey> ToKey) {
            if (IsReady) return;

            for (int i = 0; i < references.Count; i++) {
                var handle = Addressables.LoadAssetAsync<UnityEngine.GameObject>(references[i]);
                await handle.Task;
                handles.Add(handle);
                var go = handle.Result;
                var prefab = go.GetComponent<TPrefab>();
                var key = ToKey(prefab);
                dict[key] = prefab;
            }

            isReady = true;
        }

        public TPrefab Instantiate(TKey key) {
            if (!UnityEngine.Application.isPlaying) return default(TPrefab);  // Don't call on edit mode
            // A key missing from the map throws KeyNotFoundException, so call ContainsKey first
            // when unsure.
            TPrefab instantiatedObject = UnityEngine.Object.Instantiate(dict[key]);
            instantiatedObjects.Add((instantiatedObject as UnityEngine.Component)?.gameObject);
            return instantiatedObject;
        }

        public TPrefab GetPrefabOf(TKey key) {
            return dict[key];
        }

        public bool ContainsKey(TKey key) {
            return dict.ContainsKey(key);
        }

        public void ReleaseAll() {

            foreach (var go in instantiatedObjects) {
                UnityEngine.Object.Destroy(go);
            }
            // Clones are destroyed before the handles that loaded their prefabs are released.
            foreach (var item in handles) {
                Addressables.Release(item);
            }
            instantiatedObjects.Clear();
            handles.Clear();
            dict.Clear();
            isReady = false;
        }
    }
}
