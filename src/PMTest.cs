/*
 * Test component that subscribes to PluginManager events in Start and then starts the manager. An
 * OnGUI button shows a video for the "VIDEO" placement when one is available.
 */
using UnityEngine;

public class PMTest : MonoBehaviour
{

    void Start()
    {
       
        // Handlers are attached before StartPluginManager so that events raised during startup
        // reach them.
        PluginManager.PluginManagerIsReadyEvent += PluginManager_PluginManagerIsReadyEvent;
        PluginManager.FailWhileWathchingVideoEvent += () =>
        {
            Debug.Log("FAIL WATICHIN VIDEO");
        };
        PluginManager.VideoWatchedWithSuccessEvent += (points) =>
        {
            Debug.Log("EARN FROM VIDEO " + points);
        };
        PluginManager.StartPluginManager();
        
    }

    public void OnGUI()
    {
        if (GUILayout.Button("Show wideo", GUILayout.MinWidth(100), GUILayout.MinHeight(100)))
        {
            // The video is only requested when the placement reports an available ad; otherwise
            // the click does nothing.
            if(PluginManager.IsAnyVideoAdAvaileable("VIDEO"))
            {
                PluginManager.ShowVideoForCoin("VIDEO");
            }
        }
    }
    
    private void PluginManager_PluginManagerIsReadyEvent()
    {
        Debug.Log("PM IS READY");
        GameObject.CreatePrimitive(PrimitiveType.Cube);
    }

    void Update()
    {
    }
}
