/*
 * Tracks per-frame FPS in a ring buffer and, when the static Debug flag is on, draws its average,
 * highest and lowest in a scaled label.
 */
using UnityEngine;

public class IMGUIDebug : MonoBehaviour {
	public static bool Debug = false;
	private static float originalWidth = 375.0f;  // define here the original resolution
	private static float originalHeight = 667.0f; // you used to create the GUI contents 
	private Vector3 scale;

	GUIStyle myGUIStyle = new GUIStyle();

	public int frameRange = 60;
	public int AverageFPS { get; private set; } 
	public int HighestFPS { get; private set; }
	public int LowestFPS { get; private set; }

 
	bool fixedViewPort = false;

 
	int[] fpsBuffer;
	int fpsBufferIndex;

	/// <summary>
	/// A frameRange below 1 is raised to 1, keeping the buffer and the division non-empty.
	/// </summary>
	void InitializeBuffer() {
		if(frameRange <= 0) {
			frameRange = 1;
		}
		fpsBuffer = new int[frameRange];
		fpsBufferIndex = 0;
	}		

	void UpdateBuffer() {
		// Uses unscaled time so time-scale changes do not affect the reading.
		fpsBuffer[fpsBufferIndex++] = (int)(1f / Time.unscaledDeltaTime);
		if(fpsBufferIndex >= frameRange) {
			fpsBufferIndex = 0;
		}
	}

	/// <summary>
	/// Reads every slot, so before the buffer first fills its zeros lower the average and set the
	/// lowest to 0; integer division means a sum of 3540 over 60 slots gives 59.
	/// </summary>
	void CalculateFPS(){
		int sum = 0;
		int highest = 0;
		int lowest = int.MaxValue;
		for(int i = 0; i < frameRange; i++) {
			int fps = fpsBuffer[i];
			sum += fps;
			if(fps > highest) {
				highest = fps;
			}
			if(fps < lowest) {
				lowest = fps;
			}
		}
		AverageFPS = sum / frameRange;
		HighestFPS = highest;
		LowestFPS = lowest;
	}

	void Update ()
	{
		if(fpsBuffer == null || fpsBuffer.Length != frameRange) {
			InitializeBuffer();
		}
		UpdateBuffer();
		CalculateFPS();
	}	

	void OnGUI ()
	{
		if(!Debug) {
			return;
		}
		// Scales the GUI drawn for the reference resolution to the screen.
		scale.x = Screen.width / originalWidth;
		scale.y = Screen.height / originalHeight;
		scale.z = 1;
		GUIUtility.ScaleAroundPivot(new Vector2(scale.x, scale.y), Vector2.zero);
		GUI.Label(new Rect(10, 10, 200, 20), "FPS " + AverageFPS + " (highest " + HighestFPS + ", lowest " + LowestFPS + ")", myGUIStyle);
	}
}
