/*
 * Runs a random simulation from two OnGUI buttons. Test appends 100 trial results per click, and
 * the second button prints their mean and count.
 */
using System.Collections.Generic;
using UnityEngine;

public class Test : MonoBehaviour
{
    List<int> results = new List<int>();

    private void OnGUI()
    {
        if (GUI.Button(new Rect(20, 20, 100, 100), "Test"))
        {
            for (int i = 0; i < 100; i++)
            {
                results.Add(DoTheTest());
            }
        }
        else if (GUI.Button(new Rect(20, 120, 100, 100), "Median") && results.Count > 0)
        {
            int sum = 0;
            for (int i = 0; i < results.Count; i++)
            {
                sum += results[i];
            }
            // The sum is cast before the division, so the printed average keeps its fraction, e.g.
            // 2519/100 prints 25.19.
            print("med: " + (float)sum/results.Count+" : "+ results.Count+" measurements");
        }
    }

    /// <summary>
    /// Each trial makes 400 draws (100 × 4) and counts a hit when both a 50% roll and a roughly 50%
    /// roll succeed, so a trial averages about 100.
    /// </summary>
    private int DoTheTest()
    {
        int goodResults = 0;

        //100 people with Q
        for (var i = 1; i <= 100; i++)
        {
            var shapes = 4;
            //to see a Q 50% chance
            for (var j = 0; j < shapes; j++)
            {
                // Random.Range with ints excludes the maximum, so this yields 1 or 2.
                var oneQ = Random.Range(1, 3);
                if (oneQ == 2)
                {
                    var askedRightToken = Random.value <= 0.5;
                    if (askedRightToken)
                    {
                        goodResults++;
                    }
                }
            }
        }

        return goodResults;
    }
}
