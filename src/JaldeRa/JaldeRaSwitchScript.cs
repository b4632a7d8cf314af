/*
 * Once Belvatia.Platform.IO is ready, alternates each second between writing a random number under
 * "save" and reading it back, logging both.
 */
using Belvatia.Platform;
using UnityEngine;

namespace JaldeRa
{
    public class JaldeRaSwitchScript : MonoBehaviour
    {
        private int counter;
        private float lastTime;

        private void Update()
        {
            if (IO.IsReady() == false)
            {
                return;
            }
            
            // Example: with lastTime 3.0, the first frame after time 4.0 acts. An even counter
            // writes a value from 0 to 999, and an odd one reads.
            if (Time.time - lastTime > 1)
            {
                if (counter % 2 == 0)
                {
                    // Write
                    var data = Random.Range(0, 1000);
                    IO.WriteText("save", $"{data}");
                    print($"Write: {data}");
                }
                else
                {
                    // Read
                    var data = IO.ReadText("save");
                    print($"Read: {data}");
                }
                
                counter++;
                
                lastTime = Time.time;
            }
        }
    }
}
