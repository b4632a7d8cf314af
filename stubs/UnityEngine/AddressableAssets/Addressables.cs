// Stands in for Addressables: a key-to-asset registry that the host fills; loads and instantiations complete on the next frame.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        public AssetReference(string guid)
        {
            RuntimeKey = guid;
        }

        public object RuntimeKey { get; }
    }

    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }

    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }

    public static class Addressables
    {
        static readonly Dictionary<object, Object> assets = new Dictionary<object, Object>();

        /// <summary>The host's part: makes an asset loadable by its address (the key, or an AssetReference's guid).</summary>
        public static void Register(object key, Object asset) => assets[key] = asset;

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) => Run<TObject>(key, null);

        /// <summary>
        /// trackHandle is ignored in this stub, unlike Addressables, where it decides whether the
        /// instance can later be released by the instance itself.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true) =>
            Run<GameObject>(key, prefab => Object.Instantiate(prefab, parent, instantiateInWorldSpace));

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true) =>
            Run<GameObject>(key, prefab => Object.Instantiate(prefab, position, rotation, parent));

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

        /// <summary>Releasing an instantiation's handle destroys the object it made; a handle released before is invalid.</summary>
        public static void Release(AsyncOperationHandle handle)
        {
            if (handle.operation != null && handle.operation.released) { Debug.LogError("Addressables: invalid operation handle"); return; }
            if (handle.operation != null) handle.operation.released = true;
            if (handle.operation?.instance != null) Object.Destroy(handle.operation.instance);
        }

        static AsyncOperationHandle<T> Run<T>(object key, Func<GameObject, GameObject> instantiate)
        {
            var operation = new Operation<T>();
            int frame = Time.frameCount;
            Engine.AddUpdater(() =>
            {
                if (Time.frameCount == frame) return true;
                object address = key is AssetReference reference ? reference.RuntimeKey : key;
                Object asset = null;
                if (address != null) assets.TryGetValue(address, out asset);
                if (instantiate != null && asset is GameObject prefab) asset = operation.instance = instantiate(prefab);
                if (asset is T result) operation.result = result;
                else Debug.LogError("Addressables: no " + typeof(T).Name + " at address '" + address + "'");
                operation.source.SetResult(operation.result);
                return false;
            });
            return new AsyncOperationHandle<T> { operation = operation };
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    internal class Operation
    {
        internal GameObject instance;
        internal bool released;
    }

    internal sealed class Operation<T> : Operation
    {
        internal readonly TaskCompletionSource<T> source = new TaskCompletionSource<T>();
        internal T result;
    }

    public struct AsyncOperationHandle
    {
        internal Operation operation;
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal Operation<TObject> operation;

        public TObject Result => operation != null ? operation.result : default;

        public Task<TObject> Task => operation.source.Task;

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> obj) => new AsyncOperationHandle { operation = obj.operation };
    }
}
