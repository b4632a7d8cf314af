// Stands in for Unity's Resources: assets that the host registers by path; unloading completes on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>The host's part: puts an asset where a Resources folder would hold it.</summary>
        public static void Register(string path, Object asset) => assets[path] = asset;

        public static Object Load(string path, Type systemTypeInstance) =>
            assets.TryGetValue(path, out var asset) && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;

        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            Engine.AddUpdater(() =>
            {
                operation.Complete();
                return false;
            });
            return operation;
        }
    }
}
