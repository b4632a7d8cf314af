using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Belvatia.Console
{
}
