/*
 * Holds display settings for a log overlay drawn with TextMeshPro. It declares only serialized
 * fields and a private visibility flag, with no behaviour of its own.
 */
using UnityEngine;
using TMPro;

namespace Belvatia
{
    public class LogViewer : MonoBehaviour
    {
        public bool showFrameCount = false; //　フレームカウントを表示するかどうか
        public TMP_FontAsset font;       //　使用するフォント

        public bool show = true;        //　ログを表示するかどうか

        public int maxNumLog = 10;  //　最大ログ数

        public Color textColor = new Color(1f, 1f, 1f, 0.2f);   //　テキストの色

        public int sortingOrder = 10001; //　TMP_Textコンポーネントのソート順

        private bool visible = true;    //　ログ表示のトグル

    }

}
