using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Object = System.Object;

#if UNITY_SWITCH
using nn;
using nn.fs;
#endif

namespace Belvatia.Nintendo.Switch
{
    /// <summary>
    /// Nintendo Switch特有の実装を行う
    /// </summary>
    internal class NintendoUtil
    {
        public static async UniTask WithCpuBoost(UniTask task)
        {
            await task;
        }

        public static async UniTask<T> WithCpuBoost<T>(UniTask<T> task)
        {
            return await task;
        }
    }
}
