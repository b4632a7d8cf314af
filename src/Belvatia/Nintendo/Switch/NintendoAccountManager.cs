using UnityEngine;

#if UNITY_SWITCH
using nn.account;
#endif

namespace Belvatia.Nintendo.Switch
{
    public class NintendoAccountManager : MonoBehaviour
    {
        private static NintendoAccountManager instance;


        public static NintendoAccountManager Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }
                else
                {
                    GameObject obj = new GameObject("NintendoAccountManager");
                    var component = obj.AddComponent<NintendoAccountManager>();
                    //これ呼ばないと Awake すら呼ばれない
                    
                    return component;
                }
            }
        }

        
        //Nintendo Switch以外では true のままで進行
        private bool isReady = true;

        public bool IsReady => isReady;
    }
}
