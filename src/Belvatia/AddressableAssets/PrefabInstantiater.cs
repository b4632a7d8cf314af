/*
 * Creates instances of one serialized addressable prefab through Addressables and keeps each
 * completed instantiation handle so they can be released together, either by ReleaseAll or when
 * this component is destroyed. The parameterless overloads forward to the positioned ones with the
 * world origin, identity rotation and no parent.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Belvatia.AddressableAssets {

    /// <summary>
    /// Attach this to anywhere 
    /// </summary>
    public class PrefabInstantiater : MonoBehaviour
    {
        [SerializeField] private AssetReferenceGameObject prefabRef;

        private List<AsyncOperationHandle<GameObject>> handles = new List<AsyncOperationHandle<GameObject>>();

        private void OnDestroy() {
            ReleaseAll();
        }

        public async UniTask<GameObject> InstantiateAsync() {
            if (!Application.isPlaying) return null;
            return await InstantiateAsync(Vector3.zero, Quaternion.identity);
        }
        public async UniTask<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null) {
            if (!Application.isPlaying) return null;  // Don't call on edit mode
            var handle = (Addressables.InstantiateAsync(prefabRef, position, rotation, parent));
            await handle.Task;
            // The handle is recorded only after the await, so an instantiation still in flight
            // when ReleaseAll runs is not among the handles it releases.
            handles.Add(handle);
            return handle.Result;
        }
        public async UniTask<T> InstantiateAsync<T>() where T : class {
            if (!Application.isPlaying) return default(T);  // Don't call on edit mode
            return await InstantiateAsync<T>(Vector3.zero, Quaternion.identity);
        }
        public async UniTask<T> InstantiateAsync<T>(Vector3 position, Quaternion rotation, Transform parent = null) where T : class {
            if (!Application.isPlaying) return default(T);  // Don't call on edit mode
            var handle = (Addressables.InstantiateAsync(prefabRef, position, rotation, parent));
            await handle.Task;
            handles.Add(handle);
            // GetComponent returns null when the instance has no T, but the handle stays tracked
            // and is still released later.
            return handle.Result.GetComponent<T>();
        }

        public void ReleaseAll() {
            for (int i = 0; i < handles.Count; i++) {
                Addressables.Release(handles[i]);
            }
            // Clearing the list makes a second ReleaseAll, such as the one from OnDestroy, do
            // nothing.
            handles.Clear();
        }
    }
}
