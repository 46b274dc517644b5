/*
 * Blits the frame through a material built lazily from blurShader, shared by all instances through
 * a static field and destroyed on disable. While that material exists, it binds a temporary
 * 24-bit-depth color buffer with the source depth before blitting, and OnPostRender hands that
 * buffer back.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SSWaterRefraction : EvreNix {
	private static Material m_Material = null;
	private RenderTexture _buffer;
	
	public Shader blurShader;

	protected Material material {
		get {
			if (m_Material == null) {
				m_Material = new Material(blurShader);
				m_Material.hideFlags = HideFlags.DontSave;
			}
			return m_Material;
		}
	}
	
	void OnRenderImage(RenderTexture source, RenderTexture destination) {
		if(material) {
			_buffer = RenderTexture.GetTemporary(source.width, source.height, 24);
			Graphics.SetRenderTarget( _buffer.colorBuffer, source.depthBuffer);
			Graphics.Blit(source, destination, material);
		} else {
			Graphics.Blit(source, destination);
		}
	}
	
	public void OnPostRender() {
		RenderTexture.ReleaseTemporary(_buffer);
	}
	
	protected void OnDisable() {
		if ( m_Material ) {
			DestroyImmediate( m_Material );
		}
	}	
}
