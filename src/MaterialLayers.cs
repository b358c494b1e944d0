using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named groups of mesh material slots that can be switched together to one material from the
/// group's list.
/// </summary>
public class MaterialLayers : MonoBehaviour {
	
	[Serializable]
	public struct MeshLink {
		public MeshRenderer meshRenderer;
		public int materialIndex;

		public MeshLink(MeshRenderer meshRenderer, int materialIndex) {
			this.meshRenderer = meshRenderer;
			this.materialIndex = materialIndex;
		}

		/// <summary>
		/// Lets a bare MeshRenderer stand for a link to its first material slot.
		/// </summary>
		public static implicit operator MeshLink(MeshRenderer meshRenderer) {
			return new MeshLink(meshRenderer, 0);
		}
	}

	[Serializable]
	public class Layer {
		public string name;
		public List<Material> materials = new List<Material>();
		public List<MeshLink> meshes = new List<MeshLink>();

		public Layer(string name, IEnumerable<Material> materials = null, IEnumerable<MeshLink> meshes = null) {
			this.name = name;
			if (materials != null) {
				this.materials.AddRange(materials);
			}
			if (meshes != null) {
				this.meshes.AddRange(meshes);
			}
		}

		public void ApplyMaterial(int matIndex) {
			Material mat = materials[matIndex];
			ApplyMaterial(mat);
		}
		
		public void ApplyMaterial(Material material) {
			for (int i = 0; i < meshes.Count; i++) {
				MeshLink meshLink = meshes[i];
				MeshRenderer renderer = meshLink.meshRenderer;
				if (renderer) {
					// The renderer's current array is read each time, so a slot that another link set
					// on the same renderer is kept.
					Material[] mats = renderer.sharedMaterials;
					// materialIndex must be within the renderer's material count, or this throws.
					mats[meshLink.materialIndex] = material;

					// Setting sharedMaterials changes the shared assets' assignment with no
					// per-instance material copies.
					renderer.sharedMaterials = mats;
				}
			}
		}
	}

	[SerializeField]
	private List<Layer> m_Layers = new List<Layer>();
	
	/// <summary>
	/// Add layer
	/// </summary>
	/// <param name="layer">Layer description object</param>
	/// <returns>Index of added Layer</returns>
	public int AddLayer(Layer layer) {
		int index = m_Layers.Count;
		m_Layers.Add(layer);
		return index;
	}

	/// <summary>
	/// Add layer
	/// </summary>
	/// <param name="name">Name</param>
	/// <param name="materials">Materials.</param>
	/// <param name="meshes">Mesh links.</param>
	/// <returns>Index of added Layer</returns>
	public int AddLayer(string name, IEnumerable<Material> materials = null, IEnumerable<MeshLink> meshes = null) {
		return AddLayer(new Layer(name, materials, meshes));
	}
	
	/// <summary>
	/// Get layer
	/// </summary>
	/// <param name="layerIdx">Layer index</param>
	/// <returns>Layer description</returns>
	public Layer GetLayer(int layerIdx) {
		if (layerIdx >= 0 && layerIdx < m_Layers.Count) {
			return m_Layers[layerIdx];
		} else {
			return null;
		}
	}
	
	public void Clear() {
		m_Layers.Clear();
	}
	
	/// <summary>
	/// Each layer picks its own material independently; layers with no materials are skipped.
	/// </summary>
	public void RandomizeMaterial() {
		for (int i = 0; i < m_Layers.Count; i++) {
			Layer layer = m_Layers[i];
			if (layer != null && layer.materials.Count > 0) {
				int matIndex = UnityEngine.Random.Range(0, layer.materials.Count);
				layer.ApplyMaterial(matIndex);
			}
		}
	}
	
	/// <summary>
	/// A null material is ignored; every layer with a matching name is updated.
	/// </summary>
	public void ApplyMaterialToLayer(string layerName, Material material) {
		if (material == null) {
			return;
		}
		for (int i = 0; i < m_Layers.Count; i++) {
			Layer layer = m_Layers[i];
			if (layer != null && layer.name == layerName) {
				layer.ApplyMaterial(material);
			}
		}
	}
}
