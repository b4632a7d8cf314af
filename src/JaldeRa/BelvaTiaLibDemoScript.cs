/*
 * A component whose only method prints the given text to the Unity console.
 */
using TMPro;
using UnityEngine;

namespace JaldeRa
{
    public class BelvaTiaLibDemoScript : MonoBehaviour
    {
        public void PrintText(string text)
        {
            print(text);
        }
    }
}
