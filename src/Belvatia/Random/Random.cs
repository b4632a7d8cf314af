/*
 * Empty MonoBehaviour: it declares no fields or methods of its own.
 */
using UnityEngine;
namespace Belvatia.Random
{
    public class Random : MonoBehaviour
    {
        
    }
}
