/*
 * Plays a looping camera tour built from marker objects in the level. Start treats each child of
 * LevelRoot's SlideShow object as one show, whose own children are numbered source and target
 * pairs. It stores their positions and then destroys the markers. While the tour runs, each step
 * of stepTime seconds blends the camera from its start pose toward the next source while looking
 * at the next target. After a show's last step the next show begins, wrapping to the first, and
 * fade messages are broadcast around each show.
 */
using UnityEngine;

public class SlideShow : MonoBehaviour {
	public class SlideShowData {
		public Vector3[] sources;
		public Vector3[] targets;
		
		public SlideShowData(Vector3[] _sources, Vector3[] _targets) {
			sources = _sources;
			targets = _targets;
		}
		
		public void Trace() {
			for(int i= 0; i < sources.Length; i ++)
				Debug.Log("sources[" + i + "] = " + sources[i] + "targets[" + i +"] = " + targets[i]);
		}
	}
	
	protected SlideShowData[] slideShowInfo;
	protected SlideShowData currentSlideShowInfo;
	protected int currentSlideShow;
	protected int totalSlideShowSteps;
	protected int currentSlideShowStep;
	protected float stepTime = 4f;
	protected float startStepTime;
	protected Quaternion startRot;
	protected Vector3 startPos;
	protected float smoothVel;
	
	public float _fov = 50f;
	public bool _withFade = true;
	public float _fadeInTime = 0.5f;
	public float _fadeOutTime = 0.5f;
	
	void Start() {
		Transform slideShowRoot = LevelRoot.Instance.transform.Find("SlideShow");
		
		if(slideShowRoot == null)
			return;
		
		int numSlideShows = slideShowRoot.childCount;
		slideShowInfo = new SlideShowData[numSlideShows];

		for(int i =0; i < numSlideShows; i ++) {
			Transform slideShowCurRoot= slideShowRoot.GetChild(i);
			int numPoints= slideShowCurRoot.childCount;
			// Children are counted in pairs, so an odd extra child is ignored. Markers must be
			// named source1, target1 and so on, numbered from 1.
			numPoints /= 2;
			Vector3[] sources= new Vector3[numPoints];
			Vector3[] targets= new Vector3[numPoints];
			for(int j= 0; j< numPoints; j ++) {
				sources[j] = slideShowCurRoot.Find("source" + (j+1)).transform.position;
				targets[j] = slideShowCurRoot.Find("target" + (j+1)).transform.position;
			}
			SlideShowData slideShowData= new SlideShowData(sources, targets);
			slideShowInfo[i] = slideShowData;
		}
		
		// Only the positions are kept, so the marker objects can be removed.
		Destroy(slideShowRoot.gameObject);
	}
	
	/// <summary>
	/// Fades in if enabled, resets the step counter and timer, and snaps to the first source
	/// looking at its first target. That pose becomes the start of the blend.
	/// </summary>
	private void SetupSlideShow(int _currentSlideShow, float time) {
		if(_withFade)
			LevelRoot.Instance.BroadcastMessage("StartFadeIn", _fadeInTime, SendMessageOptions.DontRequireReceiver);
		
		currentSlideShow = _currentSlideShow;
		currentSlideShowInfo = slideShowInfo[currentSlideShow];
		
		// Steps count transitions between points, so n points give n-1 steps.
		totalSlideShowSteps = currentSlideShowInfo.sources.Length- 1;
		
		currentSlideShowStep = 0;
		
		startStepTime = time;
		
		transform.position = currentSlideShowInfo.sources[0];
		transform.LookAt(currentSlideShowInfo.targets[0]);
		
		startPos= transform.position;
		startRot= transform.rotation;

		smoothVel= 0.5f;
	}
	
	void OnSlideShowEnter(float time) {
		int firstShow = 0;
		
		SetupSlideShow(firstShow, time);
		
		transform.position= startPos;
		transform.rotation= startRot;
		
		gameObject.GetComponent<Camera>().fieldOfView = _fov;
	}
	
	void OnSlideShowExec(float time) {
		// d is the elapsed fraction of stepTime, capped at 1; with a 4-second step and 1 second
		// elapsed it is 0.25.
		float d= (time - startStepTime) / stepTime;
		
		if(d > 1f)
			d = 1f;
		
		// Step k blends toward point k+1. A show with a single point has no steps, so the camera
		// stays there and the next show begins after stepTime.
		if(currentSlideShowStep <= (totalSlideShowSteps - 1)) {
			transform.position = slideShowInfo[currentSlideShow].sources[currentSlideShowStep + 1];
			transform.LookAt(slideShowInfo[currentSlideShow].targets[currentSlideShowStep + 1]);
			
			transform.position = Vector3.Lerp(startPos, transform.position, d);
			transform.rotation = Quaternion.Lerp(startRot, transform.rotation, d);
		}
		
		// In the last step, once the time left is at most _fadeOutTime, StartFadeOut is broadcast
		// on every exec call with the remaining time.
		if(_withFade && (currentSlideShowStep == totalSlideShowSteps - 1) && (stepTime - (time - startStepTime)) <= _fadeOutTime)
			LevelRoot.Instance.BroadcastMessage("StartFadeOut", (stepTime - (time - startStepTime)), SendMessageOptions.DontRequireReceiver);
		
		// The exact comparison works because d was capped to exactly 1 above.
		if(d == 1.0f) {
			currentSlideShowStep++;
			if(currentSlideShowStep > (totalSlideShowSteps - 1)) {
				currentSlideShow++;
				
				if(currentSlideShow >= slideShowInfo.Length)
					currentSlideShow = 0;
				
				SetupSlideShow(currentSlideShow, time);
			}
			else {
				// The next step starts from the pose just reached.
				startPos= transform.position;
				startRot= transform.rotation;
				startStepTime= time;
				smoothVel= 0.5f;
			}
		}
	}
	
	void OnSlideShowExit(float time) {
		LevelRoot.Instance.BroadcastMessage("OnEndSlideShow");

		if(_withFade)
			LevelRoot.Instance.BroadcastMessage("StartFadeIn", _fadeInTime, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Adds offset to every stored source and target. This changes later poses but not the current
	/// startPos and startRot.
	/// </summary>
	public void SlideShowCorrection(Vector3 offset) {
		for(int i= 0; i < slideShowInfo.Length; i ++) {
			for(int j= 0; j < slideShowInfo[i].sources.Length ; j ++) {
				slideShowInfo[i].sources[j] += offset;
				slideShowInfo[i].targets[j] += offset;
			}
		}
	}
}
