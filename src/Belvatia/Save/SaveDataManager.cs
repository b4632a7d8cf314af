/*
 * Keeps one save object of type T per T. It loads the object through the platform IO layer when
 * the component wakes and writes it back as JSON on Save, optionally AES-encrypted with the
 * configured IV and key. Awake defers to the generic Singleton, so a duplicate stops before
 * loading.
 */
using UnityEngine;
using Belvatia.Platform;
using Newtonsoft.Json;
namespace Belvatia.Save
{
    /// <summary>
    /// セーブデータを扱うマネージャです。セーブデータのデータを管理します。
    /// 保存されるデータはT型でジェネリクスを持ちます。セーブデータを分けて使いたい場合は
    /// 複数このマネージャを作ることで対応できます。
    /// セーブデータは暗号化して端末に保存することもできます。
    /// 
    /// Managers store and manage save data. They save data of type T and accept generic type.
    /// To store data of different types, create multiple managers.
    /// Save data can be encrypted using AES.
    /// </summary>
    public class SaveDataManager<T> : Data.Singleton.Singleton<SaveDataManager<T>> where T : new()
    {
        public bool persistent = true;
        [Header("Serialization")]
        public string identifier = "savedata.sav";
        /// <summary>
        /// Must match how the existing file was written, because this one flag chooses both the
        /// write path and the read path.
        /// </summary>
        public bool encrypt = true;
        public string aesIV = "IV_PLACEHOLDER16";
        public string key = "KEY_PLACEHOLDER1";
        
        public T saveData;
        private bool didLoad;
        protected override void Awake()
        {
            base.Awake();
            // Stops here when the base marks this instance destroyed, so a duplicate neither
            // persists nor loads.
            if (IsDestoyed) return;
            if (persistent)
            {
                SetDontDestroyOnLoad();
            }
            // If ready to load, load data from file.
            Load();
        }
        /// <summary>
        /// Writes nothing when saveData is null; otherwise the JSON, or its encrypted form, is
        /// written under identifier.
        /// </summary>
        public void Save()
        {
            if (saveData == null)
            {
                Debug.LogWarning($"Data({typeof(T)}) is null!");
                return;
            }
            string dataStr = JsonConvert.SerializeObject(saveData);
            if (encrypt)
            {
                var aes = new AESEncription(aesIV);
                string cryptedData = aes.Encrypt(dataStr, key);
                IO.WriteText(identifier, cryptedData);
            }
            else
            {
                IO.WriteText(identifier, dataStr);
            }
        }
        private void Load()
        {
            // didLoad stays false only when reading an encrypted file fails.
            if (didLoad) return;
            if (IO.Exists(identifier))
            {
                IO.ReadText(identifier);
                if (encrypt)
                {
                    string cryptedData = "";
                    try
                    {
                        cryptedData = IO.ReadText(identifier);
                    }
                    catch
                    {
                        Debug.LogWarning("File exists but reading failed. Saving is not allowed.");
                        // Returns without setting didLoad, leaving saveData as it was.
                        return;
                    }

                    var aes = new AESEncription(aesIV);
                    string data = "";
                    try
                    {
                        data = aes.Decrypt(cryptedData, key);
                    }
                    catch
                    {
                        Debug.LogWarning("Decryption failed. Save data will be overwritten.");
                        // A fresh T replaces the unreadable data, so the next Save overwrites the
                        // file.
                        saveData = new T();
                        didLoad = true;
                        return;
                    }
                    saveData = JsonConvert.DeserializeObject<T>(data);
                }
                else
                {
                    saveData = JsonConvert.DeserializeObject<T>(IO.ReadText(identifier));
                }
            }
            else
            {
                // No file yet, so start from a default T built by its parameterless constructor.
                saveData = new T();
            }
            didLoad = true;
        }
    }
}
