using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    private float deltaTime = 0.0f;

    void Update()
    {
        // Exponential moving average using 10% of each new frame time, with unscaled time so pause
        // and slow motion are ignored.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

}
