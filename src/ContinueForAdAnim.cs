using UnityEngine;
using UnityEngine.UI;
public class ContinueForAdAnim : MonoBehaviour
{
    public Image image;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Empties in 5 seconds from 1; fillAmount stays clamped at 0 after that.
        image.fillAmount -= Time.deltaTime * 0.2f;
    }

    public void OnEnable()
    {
        // Each activation restarts the countdown from full.
        image.fillAmount = 1f;
    }
}
