/*
 * Exercises RandomStream once at startup. A stream seeded with 0 prints 100 values reduced modulo
 * 10. It then calls Range 1000 times with two fresh draws ordered from low to high, discards the
 * results, and prints a completion message.
 */
using UnityEngine;
using Belvatia.Random;

public class BelvaTiaLibTest : MonoBehaviour
{

    private void Start()
    {
        TestRandom();
    }

    private void TestRandom()
    {
        var rs = new RandomStream(0);

        for (int i = 0; i < 100; i++)
        {
            print(rs.NextInt() % 10);
        }

        for (int i = 0; i < 1000; i++)
        {
            var low = rs.NextInt();
            var high = rs.NextInt();
            
            // Equal draws are skipped, so Range is only ever called with a strictly smaller first
            // argument.
            if(low != high)
            {
                if(low > high)
                {
                    rs.Range(high, low);
                }
                else
                {
                    rs.Range(low, high);
                }
            }
        }


        print("TestRandom done");
    }


}
