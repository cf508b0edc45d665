// Stand-in for the uniSWF plug-in: the overlay camera behaviour that holds the Stage and ticks its timelines.
using pumpkin.display;
using UnityEngine;

public class MovieClipOverlayCameraBehaviour : MonoBehaviour
{
	static MovieClipOverlayCameraBehaviour current;
	public static string overlayCameraName;

	public Stage stage = new Stage();
	public Vector2 stageScale = Vector2.one;
	public bool devEnableExperimentalRenderer, syncStageScalePerFrame, postRender, doubleBufferMesh;

	/// <summary>The last awoken behaviour; made on a "UICamera" object with a Camera when none is alive.</summary>
	public static MovieClipOverlayCameraBehaviour instance
	{
		get
		{
			if (current == null)
			{
				var go = new GameObject("UICamera");
				go.AddComponent<Camera>();
				current = go.AddComponent<MovieClipOverlayCameraBehaviour>();
			}
			return current;
		}
	}

	void Awake()
	{
		current = this;
	}

	void Update()
	{
		stage.Tick();
	}
}
