using UnityEngine;
using SelneRa;


/// <summary>
/// Renders the source camera into a small render texture, 256x384 by default. A child helper camera
/// with an empty culling mask then shows that texture, at the same depth as the source.
/// </summary>
public class DownsampleCamera : MonoBehaviour {
	public bool m_debugClickToRecreateTexture;

	private Camera m_sourceCam;
	private Camera m_outputCam;
	private SendRenderTextureToCamera m_sender;

	public int m_textureWidth = 256;
	public int m_textureHeight = 384;
	public int m_textureDepthBufferBPP = 16;
	public RenderTextureFormat m_textureFormat = RenderTextureFormat.Default;
	public bool m_debugToggleEveryScenario = true;
	
	
	void Awake() {
		Init();
	}

	void OnEnable() {
	}

	void OnDestroy() {
		Shutdown();
	}

	/// <summary>
	/// Restores direct rendering so the source camera does not keep drawing into a texture nobody
	/// shows.
	/// </summary>
	void OnDisable() {
		m_sourceCam.targetTexture = null;
		m_outputCam.enabled = false;
	}

	void Init() {
		if (!m_sourceCam) {
			m_sourceCam = GetComponent<Camera>();
			SelneRa.CGDebug.Assert(m_sourceCam != null);

			// Create the output cam and attach it to this
			// camera as a child.
			GameObject downsampleCamGO = new GameObject("DownsampleCameraHelper", 
				typeof(Transform), typeof(Camera), typeof(SendRenderTextureToCamera));
			
			downsampleCamGO.transform.parent = gameObject.transform;

			m_outputCam = downsampleCamGO.GetComponent<Camera>();
			m_outputCam.enabled = false;
			m_outputCam.cullingMask = 0;
			m_outputCam.clearFlags = CameraClearFlags.Nothing;
			m_outputCam.useOcclusionCulling = false;
			
			m_sender = downsampleCamGO.GetComponent<SendRenderTextureToCamera>();
			m_sender.m_renderTexture = CreateRenderTexture();
		}
	}

	void Shutdown() {
		if (m_sourceCam) {
			m_sourceCam.targetTexture = null;
			m_outputCam.enabled = false;
			GameObject.Destroy(m_sender.gameObject);
			m_sender = null;
			m_outputCam = null; // Note: not enough by itself (need to also destroy the go it is on).
			m_sourceCam = null;
		}
	}

	RenderTexture CreateRenderTexture() {
		RenderTexture result = new RenderTexture(m_textureWidth, m_textureHeight, m_textureDepthBufferBPP, m_textureFormat);
		result.Create();

		return result;
	}

	/// <summary>
	/// In toggle mode only even-numbered scenarios are downsampled. A render texture the device has
	/// lost is created again before use. If it is still not created, rendering falls back to the
	/// screen.
	/// </summary>
	void LateUpdate() {
		if (m_debugClickToRecreateTexture) {
			m_sender.m_renderTexture = CreateRenderTexture();
			m_debugClickToRecreateTexture = false;
		}

		bool shouldDownsampleCamThisFrame = true;
		if (m_debugToggleEveryScenario) {
			shouldDownsampleCamThisFrame = (StageManager.matchStateData.currentScenario % 2) == 0;
		}

		if (shouldDownsampleCamThisFrame && !m_sender.m_renderTexture.IsCreated()) {
			// NOTE: Could we have our own texture pool of 2, responsible for acquisition and release after 
			// n frames, and hopefully we could avoid the frame rate drop.
			m_sender.m_renderTexture.Create();
			SelneRa.CGDebug.Log("DownsampleCamera.cs: recreating lost render texture.", SelneRa.CGDebug.Mask.None);
		}

		if (shouldDownsampleCamThisFrame && m_sender.m_renderTexture.IsCreated()) {
			m_sourceCam.targetTexture = m_sender.m_renderTexture;
			m_outputCam.enabled = true;
			m_outputCam.depth = m_sourceCam.depth;
		}
		else {
			// Do not render anything this frame when source is not creating anything.
			m_sourceCam.targetTexture = null;
			m_outputCam.enabled = false;
		}
	}
}
