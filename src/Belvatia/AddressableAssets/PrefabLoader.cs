/*
 * Starts loading one addressable prefab as soon as the component wakes and holds it until the
 * component is destroyed, when the load handle is released.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Belvatia.AddressableAssets {
    /// <summary>
    /// Attach this to anywhere 
    /// </summary>
    public class PrefabLoader : MonoBehaviour
    {
        [SerializeField] private AssetReferenceGameObject prefabRef;

        private AsyncOperationHandle<GameObject> handle;
        private GameObject prefab;
        private bool isReady;
        public bool IsReady => this.isReady;

        private async UniTask Awake() {
            this.handle = Addressables.LoadAssetAsync<GameObject>(this.prefabRef);
            await this.handle.Task;
            // Prefab stays null until this point, so callers should check IsReady before reading
            // it.
            this.prefab = handle.Result;
            this.isReady = true;
        }

        private void OnDestroy() {
            Addressables.Release(this.handle);
        }

        public GameObject Prefab => this.prefab;
    }
}
