/*
 * Instantiates a list of addressable prefabs one after another, either on Start or when
 * InstantiateAllAsync is called. It keeps each created object and its handle. OnDestroy releases
 * every stored handle.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Belvatia.AddressableAssets
{
    public class PrefabsInstantiater : MonoBehaviour
    {
        [SerializeField] private List<AssetReferenceGameObject> prefabReferences = null!;
        [SerializeField] private bool instantiateOnStart;
        
        private bool isDone;

        private List<GameObject> gameObjects = new();
        /// <summary>
        /// Handles are kept so OnDestroy can release each instance through Addressables.
        /// </summary>
        private List<AsyncOperationHandle<GameObject>> handles = new();
        
        public List<GameObject> GetGameObjects() => gameObjects;

        /// <summary>
        /// Unity runs this as async void, so Start returns before the instantiation finishes.
        /// </summary>
        private async void Start()
        {
            if (instantiateOnStart)
            {
                await InstantiateAllAsync();
            }
        }

        private void OnDestroy()
        {
            for (int i = 0; i < handles.Count; i++)
            {
                Addressables.Release(handles[i]);
            }
        }

        public async UniTask InstantiateAllAsync()
        {
            // Outside play mode it returns without setting isDone, so a later call in play mode
            // still runs.
            if (Application.isPlaying == false)
            {
                return;
            }
            
            // Once a pass has started, later calls return without instantiating again.
            if (isDone)
            {
                return;
            }
            // Set before the first await, so a call made while prefabs are still loading also
            // returns.
            isDone = true;

            for (int i = 0; i < prefabReferences.Count; i++)
            {
                var prefabRef = prefabReferences[i];
                var handle = Addressables.InstantiateAsync(prefabRef);
                // Each prefab is awaited before the next starts, so gameObjects keeps the order of
                // prefabReferences.
                await handle.Task;
                gameObjects.Add(handle.Result);
                handles.Add(handle);
            }
        }
    }
}
