/*
 * Saves one numbered PNG screenshot per frame into _OutFolder while Time.captureFramerate fixes
 * game time per frame; StartCapture creates the single instance on demand, and EndCapture destroys
 * it and resets captureFramerate to 0.
 */
using System.IO;
using UnityEngine;

public class CaptureFrames : BaseBehaviour
{
	public string _OutFolder = "ScreenshotFolder";
    public int _FrameRate = 25;


    public static CaptureFrames mInstance = null;

    void Awake()
    {
        mInstance = this;
    }

    // Use this for initialization
    void Start()
	{
        Time.captureFramerate = _FrameRate;
		Directory.CreateDirectory(_OutFolder);
	}
	
	// Update is called once per frame
	void Update()
	{
		// D04 pads the frame count to four digits, so frame 37 writes "0037 shot.png".
		string name = string.Format("{0}/{1:D04} shot.png", _OutFolder, Time.frameCount);
		ScreenCapture.CaptureScreenshot(name);
	}

    public static void StartCapture(int frameRate = 25)
    {
        if (mInstance == null)
        {
            GameObject temp = new GameObject("CaptureFrames");
            mInstance = temp.AddComponent<CaptureFrames>();
        }

        mInstance._FrameRate = frameRate;
        Time.captureFramerate = mInstance._FrameRate;
    }

    public static void EndCapture()
    {
        if (mInstance != null)
        {
            GameObject.Destroy(mInstance.gameObject);
            Time.captureFramerate = 0;
        }
        mInstance = null;
    }
}
