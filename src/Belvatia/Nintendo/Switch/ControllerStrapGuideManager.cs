using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.UIElements;

#if UNITY_SWITCH
using nn.hid;

#endif

namespace Belvatia.Nintendo.Switch
{
    public class ControllerStrapGuideManager : MonoBehaviour
    {
        private static ControllerStrapGuideManager instance;

        public static ControllerStrapGuideManager Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }
                else
                {
                    GameObject managerObject = new GameObject("ControllerStrapGuideManager");
                    var manager = managerObject.AddComponent<ControllerStrapGuideManager>();
                    //これ呼ばないと Awake すら呼ばれない
                    
                    return manager;
                }
            }
        }
        
        
        //一度だけ出現する 2回以上出現すると、nnで例外起きる
        private bool didShow;

        private void Awake()
        {
            #region シングルトン

            //既にインスタンスが存在しているならば
            if (instance != null)
            {
                //自身を破棄する
                Destroy(this.gameObject);
                return;
            }
            else
            {
                instance = this;

                DontDestroyOnLoad(gameObject);
            }

            #endregion
        }

        public void Reset()
        {
            didShow = false;
        }

        public void Show()
        {
            if (didShow)
            {
                return;
            }

            print("Show ControllerStrapGuide");
            
            #if UNITY_SWITCH && !UNITY_EDITOR

            var user = new nn.account.Uid();
            
            _ = Singleton.RequestShowGuideAsync(user);
            
            #endif
            
            didShow = true;
        }
    }
}
