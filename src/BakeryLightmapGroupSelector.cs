using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
using System;
#endif

public class BakeryLightmapGroupSelector : MonoBehaviour
{
	[SerializeField]
	public UnityEngine.Object lmgroupAsset;
	public bool instanceResolutionOverride = false;
	public int instanceResolution = 256;
}
