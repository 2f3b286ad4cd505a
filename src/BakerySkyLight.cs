using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
[DisallowMultipleComponent]
public class BakerySkyLight : MonoBehaviour
{
	public bool hemispherical = false;
	public Cubemap cubemap;
	public string texName = "sky.dds";
	public Color color = Color.white;
	public float intensity = 1.0f;
	public int samples = 32;
	public int bitmask = 1;
	public bool bakeToIndirect = true;
	public float indirectIntensity = 1.0f;
	public int UID;
}
