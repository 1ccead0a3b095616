/*
 * Calls EndStep on the frame the Q key is pressed down.
 */
using UnityEngine;

public class TestStep : BaseTutorialStep
{
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Q))
        {
            EndStep();
        }
    }
}
