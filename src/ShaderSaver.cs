/*
 * Holds an inspector-set shader list on an object that persists across scene loads.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShaderSaver : MonoBehaviour
{
	public List<Shader> shaders;
	
	// Use this for initialization
	void Awake () 
	{
        DontDestroyOnLoad(gameObject);
	}
}
