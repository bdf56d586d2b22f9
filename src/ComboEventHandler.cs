/*
 * Holds an empty FrameChanged method, so calling it has no effect.
 */
using UnityEngine;

public class ComboEventHandler : MonoBehaviour
{
	public void FrameChanged()
	{

	}
}
