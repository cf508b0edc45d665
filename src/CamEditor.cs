/*
 * Empty component, listed under Editor/CamEditor, that also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Editor/CamEditor")]
public class CamEditor : MonoBehaviour {
	
}
