/*
 * Base for components that rewrite a LocalizedString's key before lookup. The default returns the
 * key unchanged, and derived classes call FireOnChangedByInherited when their rewrite changes so
 * subscribers fetch the text again.
 */
using System;
using UnityEngine;

namespace Belvatia.Localization
{
    public class LocalizedStringKeyModifierBase : MonoBehaviour
    {
        /// <summary>
        /// キーの修正方法を記述する
        /// </summary>
        public virtual string ModifyKey(string key)
        {
            return key;
        }

        public event Action OnChanged;

        /// <summary>
        /// (派生クラスで使うヘルパ関数) コールバック関数を呼ぶ
        /// </summary>
        public void FireOnChangedByInherited()
        {
            OnChanged?.Invoke();
        }
    }
}
