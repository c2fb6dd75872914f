/*
 * Renders a shirt's name and number UI into a render texture and puts that texture on the shirt.
 * Start builds the texture and a material that samples it. Init and Deinit point the texture
 * camera at it and switch both cameras on or off. The public setters wait in WaitForTextureLoad
 * until the shirt reports it is loaded. They then either leave capture running
 * (StartJerseyCaptureWithData) or take a one-off snapshot through QuickSnapShot, which turns the
 * cameras off again. SetJerseyTexture stores its shirt so Refresh and the name or number updates
 * can snapshot it again.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Handles render texture generation and flag texture generation (defined by customer). It requires two cameras (one to
/// generate UI over flag texture and other to generate flag texture/render texture for in game usage).
/// This also applies to other similar implementations.
/// </summary>
public class JerseyLogic : MonoBehaviour
{
    public Camera jerseyUICamera;
    public Camera jerseyTextureCamera;
    public UILabel jerseyNameLabel;
    public UILabel jerseyNumberLabel;
    public UITexture jerseyUITexture;

    public bool isBen = false;
    public Material jersyMat;

    private RenderTexture _jerseyRenderTexture;   
    private Shirt _jersey;

    public RenderTexture jerseyRenderTexture {
        get { return _jerseyRenderTexture; }
    }

    public int renderTextureWidth = 1024;
    public int renderTextureHeight = 1024;

    void Start()
    {
        jerseyUICamera.enabled = false;
        jerseyTextureCamera.enabled = false;
        // By default this is 1024×1024 with a 16-bit depth buffer. Init assigns it to the texture
        // camera, so Init depends on Start having run first.
        _jerseyRenderTexture = new RenderTexture(renderTextureWidth, renderTextureHeight, 16);
        jersyMat = new Material(Shader.Find("Unlit/Transparent Colored"));
        jersyMat.mainTexture = _jerseyRenderTexture;
    }

    public void Init()
    {
        jerseyTextureCamera.targetTexture = _jerseyRenderTexture;     
        jerseyUICamera.enabled = true;
        jerseyTextureCamera.enabled = true;
    }

    public void Deinit()
    {
        // Coroutines are stopped first so a pending WaitForTextureLoad or QuickSnapShot cannot
        // call Init and turn the cameras back on after this.
        StopAllCoroutines();
        jerseyTextureCamera.targetTexture = null;
        jerseyTextureCamera.enabled = false;
        jerseyUICamera.enabled = false;
    }

    public void ToggleCapture(bool toggle)
    {
        if (toggle)
        {
           Init();
        }
        else
        {           
            Deinit();
        }
    }

    public void SetJerseyTextureWithData(Shirt jersey, string name, string number)
    {
        StartCoroutine(WaitForTextureLoad(jersey, () => {            
            jerseyNameLabel.text = name;
            jerseyNumberLabel.text = number;
            SetJerseyTexture(jersey);
        }));
    }

    public void StartJerseyCaptureWithData(Shirt jersey, string name, string number)
    {       
        StartCoroutine(WaitForTextureLoad(jersey, () =>
           {
               jerseyNameLabel.text = name;
               jerseyNumberLabel.text = number;
               jerseyUITexture.mainTexture = jersey.material.mainTexture;
               // From here the shirt's material shows the live render texture, and the cameras
               // stay on after Init until Deinit.
               jersey.material.mainTexture = _jerseyRenderTexture;

               Init();
           }));
    }

    public void SetJerseyTexture(Shirt jersey)
    {        
        _jersey = jersey;
        StartCoroutine(WaitForTextureLoad(jersey, () => {            
            GL.Clear(true, true, Color.black);                    
            jerseyUITexture.mainTexture = jersey.material.mainTexture;

            StartCoroutine(QuickSnapShot(jersey));
        }));
    }

    IEnumerator WaitForTextureLoad(Shirt jersey, System.Action OnComplete = null)
    {
        // Without a yield in the loop, a shirt that is already loaded runs OnComplete inside the
        // StartCoroutine call itself.
        while (!jersey.isLoaded)
        {
            yield return 0;
        }

        if (OnComplete != null)
        {            
            OnComplete();
        }
    }

    IEnumerator QuickSnapShot(Shirt jersey)
    {
        if (isBen)
                yield break;

        Init();
        // Waiting to the end of the frame lets both cameras draw once into the render texture
        // before the material is attached.
        yield return new WaitForEndOfFrame();

        // The loop waits while jersey is null, taking the stored shirt each frame until one is
        // assigned.
        while (jersey == null)
        {
            yield return new WaitForEndOfFrame();
            jersey = _jersey;
        }

        // The renderer is fetched again each frame until it is available.
        var renderer = jersey.GetSkinnedMeshRenderer();
        while (renderer == null)
        {
            yield return new WaitForEndOfFrame();
            renderer = jersey.GetSkinnedMeshRenderer();
        }

        // renderer.materials hands back an array, so the list is edited and assigned back. A
        // one-material shirt gains jersyMat as slot 1, a two-material shirt has slot 1 replaced,
        // and any other count is left unchanged.
        var mats = new System.Collections.Generic.List<Material>(renderer.materials);
        if (mats.Count == 1)
            mats.Add(jersyMat);
        else if (mats.Count == 2)
            mats[1] = jersyMat;

        Shirt.mNameMaterial = jersyMat;
        renderer.materials = mats.ToArray();
        // One more frame lets the camera draw before it is detached; the render texture keeps that
        // last image after the camera is disabled.
        yield return new WaitForEndOfFrame();

        jerseyTextureCamera.targetTexture = null;
        jerseyTextureCamera.enabled = false;
        jerseyUICamera.enabled = false;
    }

    public void UpdateJerseyName(string nameText)
    {
        jerseyNameLabel.text = nameText;
        Refresh();
    }

    public void UpdateJerseyNumber(string numberText)
    {
        jerseyNumberLabel.text = numberText;
        Refresh();
    }

    public void Refresh()
    {
        StartCoroutine(QuickSnapShot(_jersey));
    }

    IEnumerator OnApplicationPause(bool paused)
    {        
        if (!paused)
        {
            // i runs from 0 to 120, so after a resume a snapshot is taken at i = 0, 30, 60, 90 and
            // 120, five in all, and each one is awaited before counting goes on.
            for (int i = 0; i <= 120; i++)
            {
                yield return null;

                if (i % 30 == 0)
                {
                    yield return StartCoroutine(QuickSnapShot(_jersey));
                }
            }
        }
    }
}
