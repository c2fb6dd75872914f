using SelneRa;
using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Renders a camera into a render texture and saves the result as a PNG under persistentDataPath.
/// </summary>
public class ScreenshotManager : Singleton<ScreenshotManager>
{
    public UITexture screenShotHolder;
    public Camera screenShotUICamera;
    public Camera testCamera;
    private RenderTexture _cameraTexture = null;

    private void Awake()
    {
        RegisterSingleton(this);
        // The screenshot UI camera only renders while a save is in progress.
        screenShotUICamera.enabled = false;
    }

    //Render the specified camera into a new render texture
    public void TakeScreenShot(Camera camera)
    {
        CGDebug.Log("Taking Screenshot of camera " + camera.name);
        //Store camera stats to be restored after we are done
        bool camEnable = camera.enabled;
        float camDepth = camera.depth;

        //Push the camera behind the others while rendering
        camera.depth = -100;
        camera.enabled = true;
        //We use the current camera render width and height
        if (_cameraTexture != null) { _cameraTexture.Release(); Destroy(_cameraTexture); }
        _cameraTexture = new RenderTexture(camera.pixelWidth, camera.pixelHeight, 16, RenderTextureFormat.RGB565, RenderTextureReadWrite.Default);

        //Store the old texture
        RenderTexture targetTexture = camera.targetTexture;
        //Change the texture we're rendering to to include the stuff we want
        camera.targetTexture = _cameraTexture;
        //Render the camera manually
        camera.Render();

        //Reapply the saved texture
        camera.targetTexture = targetTexture;
        //Restore camera stats
        camera.enabled = camEnable;
        camera.depth = camDepth;
    }

    //Save a screenshot, this is our complete image pipeline
    //Generate an image from our background prefab
    //Then add that image onto a UI canvas
    //Then retake the screenshot
    //Then save that new image
    IEnumerator _SaveScreenShot(string name, bool showScreenshotBackground, Action<string, Texture2D> callback)
    {
        //Turn on our screenshot camera
        screenShotUICamera.enabled = true;
        // Waits one frame so the newly enabled camera has rendered before its pixel size is read.
        yield return null;

        //Create path that we will save the file to
        string path = Path.Combine(Application.persistentDataPath, name + ".png");
        //Create a texture that we will hold the complete sceenshot with background in
        Texture2D finalTexture = new Texture2D(screenShotUICamera.pixelWidth, screenShotUICamera.pixelHeight, TextureFormat.ARGB32, false);

        //Store the old render target
        RenderTexture oldActiveRenderTexture = RenderTexture.active;

        //Check if we need to add our background or not
        if (showScreenshotBackground)
        {
            //Show the background
            screenShotHolder.gameObject.SetActive(true);
            // Lets the background object become active before the end-of-frame read.
            yield return null;

            //The screenshot hasn't been taken yet, so wait for page to render
            yield return new WaitForEndOfFrame();

            //Change the screenshot target to be our actual texture
            RenderTexture.active = _cameraTexture;

            //Copy the camera that was rendered onto the texture we want to save into the texture
            finalTexture.ReadPixels(new Rect(0, 0, finalTexture.width, finalTexture.height), 0, 0);
            //Actually apply the texture that we read the buffer into
            finalTexture.Apply();

            //Restore active render texture
            RenderTexture.active = oldActiveRenderTexture;

            // The first capture becomes the holder's texture, so the second render draws it onto
            // the background.
            screenShotHolder.mainTexture = finalTexture;

            //Take the screenshot again of the new canvas
            //As well as the background prefab
            screenShotUICamera.Render();
        }

        //Raw screen
        TakeScreenShot(screenShotUICamera);
        //Original texture to copy data onto
        Texture2D finalTexture2 = new Texture2D(screenShotUICamera.pixelWidth, screenShotUICamera.pixelHeight, TextureFormat.ARGB32, false);

        //Target render texture
        RenderTexture.active = _cameraTexture;

        //Copy the camera that was rendered onto the texture we want to save into the texture
        finalTexture2.ReadPixels(new Rect(0, 0, finalTexture.width, finalTexture.height), 0, 0);
        //Actually apply the texture that we read the buffer into
        finalTexture2.Apply();

        //Restore active render texture
        RenderTexture.active = oldActiveRenderTexture;

        //Encode the texture as a png
        byte[] imageBytes = finalTexture2.EncodeToPNG();
        //Actually write it to the disk
        File.WriteAllBytes(path, imageBytes);

        //Wait until the file has been completely written
        yield return StartCoroutine(VerifyWrittenImage(path));

        //Clean up unused render textures
        _cameraTexture.Release();
        Destroy(_cameraTexture);
        _cameraTexture = null;
        // Releases the render texture and destroys the intermediate texture.
        Destroy(finalTexture);
        finalTexture = null;

        CGDebug.Log("File verrivied and saved to: " + path);

        //Hide the background
        screenShotHolder.gameObject.SetActive(false);
        screenShotUICamera.enabled = false;

        //Return a callback if assigned
        if (callback != null)
        {
            // The callback gets the texture that was encoded to disk, not the intermediate one.
            callback(path, finalTexture2);
        }
    }

    //Verification check for the image saving process
    //This checks for file size, once the file size has stopped increasing
    //We know nothing is writing to it
    IEnumerator VerifyWrittenImage(string path)
    {
        CGDebug.Log("Verifying screenshot");
        //The image will slowly write to disk
        //So we can check if it's all done
        //By monitoring the file sizes
        FileInfo fileInfo = new FileInfo(path);
        // The file counts as written once its size has stayed the same for five frames in a row,
        // about five frames after the write.
        long lastFileSize = 0;

        int loadCheckCount = 0;
        int loadCheckMax = 5;

        while (true)
        {
            if (fileInfo.Length == lastFileSize)
            {
                loadCheckCount++;
            }
            else
            {
                loadCheckCount = 0;
            }

            if (loadCheckCount >= loadCheckMax)
            {
                break;
            }

            CGDebug.Log("Verifying file... " + ((float)loadCheckCount / (float)loadCheckMax) * 100.0f + "%");

            lastFileSize = fileInfo.Length;

            yield return null;
        }
    }
}
