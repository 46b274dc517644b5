// Stand-in for Standard Assets' UnityStandardAssets.ImageEffects.ImageEffectBase: the base of a
// camera image effect, owning a material made from its shader on first use and dropping it when
// disabled. Nothing is rendered.

namespace UnityStandardAssets.ImageEffects
{
	using UnityEngine;

	[RequireComponent(typeof(Camera))]
	public class ImageEffectBase : MonoBehaviour
	{
		/// <summary>The shader the effect's material is made from.</summary>
		public Shader shader;

		private Material m_Material;

		protected Material material
		{
			get
			{
				if (m_Material == null)
					m_Material = new Material(shader);
				return m_Material;
			}
		}

		protected virtual void OnDisable()
		{
			if (m_Material)
				DestroyImmediate(m_Material);
		}
	}
}
