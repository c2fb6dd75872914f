using UnityEngine;

//This script pass render-texture to camera's Destination target
//Effect script(blur, heat wav etc) will apply to render-textrue first
//Then, the render-texture attached start applying effect
//therefore, it create Render-Texture Effect

public class SendRenderTextureToCamera : MonoBehaviour
{
 public RenderTexture m_renderTexture;

 /// <summary>
 /// Ignores the source image and copies the assigned render texture to the destination instead.
 /// </summary>
 void OnRenderImage(RenderTexture source, RenderTexture destination)
 {
  //Render-texture effect apply to RenderTexture
  Graphics.Blit(m_renderTexture, destination);
 }
}
