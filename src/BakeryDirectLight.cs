using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
[DisallowMultipleComponent]
#if UNITY_EDITOR
[CanEditMultipleObjects]
#endif
public class BakeryDirectLight : MonoBehaviour
{
	public Color color = Color.white;
	public float intensity = 1.0f;
	public float shadowSpread = 0.01f;
	public int samples = 16;
	public bool bakeToIndirect = false;
	public int bitmask = 1;
	public bool shadowmask = false;
	public bool shadowmaskDenoise = false;
	public float indirectIntensity = 1.0f;
	public int UID;
}
