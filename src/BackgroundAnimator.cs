using System.Collections.Generic;
using UnityEngine;

public class BackgroundAnimator : MonoBehaviour
{
    public static BackgroundAnimator instance;

    public List<Color> levelColors;

    private Color targetColor;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Levels cycle through the colours: with 4 colours, level 5 uses the first again.
    /// </summary>
    public void SetLevel(int level)
    {
        targetColor = levelColors[(level - 1) % levelColors.Count];
    }

    void Update()
    {
        Camera.main.backgroundColor = Color.Lerp(Camera.main.backgroundColor, targetColor, Time.deltaTime * 5);
    }
}
