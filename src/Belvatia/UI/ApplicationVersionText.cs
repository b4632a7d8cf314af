/*
 * Writes prefix, Application.version and suffix into the required TextMeshProUGUI once on Awake.
 * With the default prefix, version 1.2 shows as v1.2, and later edits to prefix or suffix are not
 * picked up.
 */
using UnityEngine;
using TMPro;
using System.Text;

namespace Belvatia.UI
{
  [RequireComponent(typeof(TextMeshProUGUI))]
  public class ApplicationVersionText : MonoBehaviour
  {

    public string prefix = "v";
    public string suffix = "";

    void Awake()
    {
      var builder = new StringBuilder();
      builder.Append(prefix);
      builder.Append(Application.version);
      builder.Append(suffix);
      GetComponent<TextMeshProUGUI>().text = builder.ToString();
    }
  }
}
