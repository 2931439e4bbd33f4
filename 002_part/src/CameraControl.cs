using UnityEngine;
using System.Collections;

public class CameraControl : MonoBehaviour {

	public Transform target;
	private Camera cam;

	//Zoom
	private bool multiTouch = false;
	private bool zoomIn = false; //If false then zooming out
	public const float DEFAULT_ZOOM_IN = 7f;
	public const float DEFAULT_ZOOM_OUT = 15f;
	public float zoomSpeed = 0.1f; //The time that the zoom takes to transition from one zoom to another
	private float mouseSensitivity = 10f;
	private float panSensitivity = 6f;
	private float mapPanSensitivity = 6f; //Got tired of editing this back and forth between levels and overworld so just added a second variable since it's a simple enough thing to do
	private float touchSensitivity = .05f; //The amount that pinch to zoom reacts to fingers spreading
	private bool manualZoomEnabled = true; //Allows/ disables manual zoom
	private float previousMouse=0f;
	private float previousTouchDist=0f;

	//Dragging
	private Vector3 velocity = Vector3.zero; //The velocity of the added momentum
	private bool drag=false;
	private bool snapWait=false;
	private bool moving=false;
	private Vector2 previousMousePos;
	private Vector3 startPos;
	private Vector3 camStartPos;

	public PlayerInput TargetPlayerInput; //Used to disable conflicting click-listeners
	public Color[] BackgroundColors; //Colors associated with each level

	private float doubleTap = -100000f;

	private void Start(){
		cam = GetComponent<Camera>();
		cam.backgroundColor = BackgroundColors[ObjectiveController.Singleton.ChapterIndex];
	}

	/*Coroutine that changes the zoom from one to the next*/
	private IEnumerator Zoom(){
		float elapsedTime = 0f;
		manualZoomEnabled = false;
		float startSize = cam.orthographicSize;
		while(elapsedTime < zoomSpeed){
			cam.orthographicSize = Mathf.Lerp(startSize, zoomIn ? DEFAULT_ZOOM_IN : DEFAULT_ZOOM_OUT, (elapsedTime/zoomSpeed));
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		// The last frame of the lerp can stop short of 1, so the exact preset is set afterwards to
		// keep the == checks elsewhere true.
		cam.orthographicSize = zoomIn ? DEFAULT_ZOOM_IN : DEFAULT_ZOOM_OUT;
		manualZoomEnabled = true; //Zoom enabled again once the coroutine is finished
		doubleTap = -100000f;
		StartCoroutine(ResetCamera());
		doubleTap = -100000f;
	}

	private static Vector3 destinationPos;
	private static bool destinationChanged;
	public static void SetDestinationPos(Vector3 pos){
		destinationPos = pos;
		destinationChanged = true;
	}

	/*Moves camera back to center of player*/
	private IEnumerator ResetCamera(){
		Vector3 startPos = transform.position;
		float elapsedTime = 0f;
		// Within 0.2 units of the target (x/y only) the glide is skipped, but the destination flag
		// is still cleared and ResetVariables still runs.
		if(Vector2.Distance(startPos, target.position)>.2f){
			while(elapsedTime<.5f && !drag){
			    if(destinationChanged){
					// elapsedTime*4 reaches 1 at 0.25s, so the glide finishes halfway through the
					// 0.5s loop and holds at the destination for the rest. A new drag ends the
					// loop early.
					transform.position = Vector3.Lerp(startPos, destinationPos, elapsedTime*4);
				}else{
					transform.position = Vector3.Lerp(startPos, new Vector3(target.position.x, target.position.y, transform.position.z), elapsedTime * 4);
				}
				elapsedTime += Time.deltaTime;
				yield return null;
			}
		}
		if(destinationChanged){
			destinationPos = Vector3.zero;
			destinationChanged = false;
		}
		StartCoroutine("ResetVariables");
    }

	private IEnumerator ResetVariables(){
		// Movement and range cells are restored only after the player's path or move has finished.
		while(PlayerStateController.Player.Follower.IsPathOrMoveInProgress()){
			yield return null;
		}
		if(TargetPlayerInput){
			TargetPlayerInput.AllowMovement = true;
		}
		// Range cells are shown only when zoomed in on the player's turn.
		if(zoomIn && GameTurnController.Singleton.turn == GameTurnController.gameTurn.player){
			PlayerStateController.Player.MovementRanges.SetActive(true);
			if(PlayerStateController.Player.MovementRanges) {
				var mrcs = PlayerStateController.Player.MovementRanges.GetComponentsInChildren<MovementRangeCell>(true);
				foreach(MovementRangeCell mrc in mrcs){
					mrc.EnableObject();
				}
			}
		}
		drag=false;
		snapWait=false;
		if(EnemyStatInformation.Singleton)
		   EnemyStatInformation.Singleton.CameraMoved = false;
	}

	public void CallResetVariables(){
		StartCoroutine("ResetVariables");
	}

	public void StartResetCamera(){
		StartCoroutine("ResetCamera");
	}

	private IEnumerator ResetDelay(){
		destinationChanged = false;
		float elapsedTime=0f;
		// Waits at least 2 seconds and keeps waiting while the player is moving. A new destination
		// or an enemy-driven camera move ends the wait at once.
		while(elapsedTime<2f || moving){
			moving = PlayerStateController.Player.Follower.IsPathOrMoveInProgress();
			if(destinationChanged || (EnemyStatInformation.Singleton && EnemyStatInformation.Singleton.CameraMoved)){
				break;
			}
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		// With no EnemyStatInformation, or one whose camera has not moved, the camera glides back.
		// Otherwise only input and drag state are restored, leaving the camera where the enemy
		// view put it.
		if((EnemyStatInformation.Singleton && !EnemyStatInformation.Singleton.CameraMoved) || !EnemyStatInformation.Singleton)
			StartCoroutine("ResetCamera");
		else{
			if(TargetPlayerInput){
				TargetPlayerInput.AllowMovement = true;
			}
			drag=false;
			snapWait=false;
			destinationChanged = false;
		}
	}

	//Positions the camera over the player, when held down able to be moved and it returns to the player after release
	//Current timings have been set based on preference
	private void LateUpdate(){
		// The main branch needs EnemyStatInformation present and idle. Scenes without it fall to
		// the simpler mouse-only branch below, which never zooms.
		if(PlayerStateController.Player && !PlayerStateController.Player.CameraShakeOn && !PlayerStateController.Player.PanningToLarry && !PauseMenu.Paused && EnemyStatInformation.Singleton && !EnemyStatInformation.Singleton.CameraMoved){
			if(TargetPlayerInput.AllowMovement && !drag && !snapWait){
				// Minus Vector3.forward keeps the camera one unit behind the target on z so the
				// target stays in front of the camera.
				transform.position = target.position - Vector3.forward;
			}
			/*Drag gesture needs one finger touch in specified area*/
			if(Input.touchCount == 1 && manualZoomEnabled && !PlayerStateController.Player.Follower.IsPathOrMoveInProgress()){
				SetUpDrag();
				Drag();
				// Double-tap is only honoured while fully zoomed out: a release stamps doubleTap,
				// and a touch within half a second of it zooms in. Resetting to -100000 stops the
				// same stamp from firing twice.
				if((cam.orthographicSize == DEFAULT_ZOOM_OUT && Time.time - doubleTap < .5f)){
					doubleTap = -100000f;
					zoomIn = true;
					StartCoroutine("Zoom");
				}
			}
			if(Input.GetMouseButtonUp(0) && drag){
				//Releasing the finger once dragging waits and then moves the camera back when zoomed in
				drag = false;
				snapWait = true;
				if(cam.orthographicSize == DEFAULT_ZOOM_IN)
					StartCoroutine("ResetDelay");
			}else if(Input.GetMouseButtonUp(0)){
				doubleTap = Time.time;
			}
			UpdateZoom();
		}else if(!EnemyStatInformation.Singleton && !PauseMenu.Paused){
			SetUpDrag();
			if(!drag && !snapWait){
				transform.position = target.position - Vector3.forward;
			}
			if(Input.GetMouseButton(0) && !PlayerStateController.Player.Follower.IsPathOrMoveInProgress()){
				Drag();
			}else if(Input.GetMouseButtonUp(0) && drag){
				drag = false;
				snapWait = true;
				StartCoroutine("ResetDelay");
			}
		}
	}

	private void SetUpDrag(){
		//Sets up the drag system, calculates distance from the finger to the center and a pivot anchor
		if(Input.GetMouseButtonDown(0) && !PlayerStateController.Player.Follower.IsPathOrMoveInProgress() && !PauseMenu.Paused){
			previousMousePos = Input.mousePosition;
			startPos = cam.ScreenToWorldPoint(Input.mousePosition);
			camStartPos = transform.position;
			PauseMenu.PausedDuringDrag = false;
		}
	}

	private void Drag(){
		/*Dynamic drag determination*/
		float dynamicMouseSensitivity = .05f*Screen.width;
		dynamicMouseSensitivity = Mathf.Clamp(dynamicMouseSensitivity,0f,100f);
		// The drag threshold is 5% of screen width, capped at 100 pixels. A 1080-wide screen gives
		// 54 pixels, and 2560 gives 128 clamped to 100, so small finger jitter is still treated as
		// a tap.
		if(Vector2.Distance(previousMousePos, Input.mousePosition)>dynamicMouseSensitivity){
			drag = true;
			velocity = Vector3.zero;
		}
		if(drag){
			/*Dragging part-keep up with the finger*/
			StopCoroutine("ResetDelay");
			float sensitivity = panSensitivity;
			if(cam.orthographicSize == DEFAULT_ZOOM_OUT){
				sensitivity = mapPanSensitivity;
			}
			// The camera moves by the gap between the press point and the current world point
			// under the finger, so the grabbed spot stays under the finger.
			transform.position += (startPos - cam.ScreenToWorldPoint(Input.mousePosition));
			previousMousePos = Input.mousePosition;
		}
	}

	private void UpdateZoom(){
		if(manualZoomEnabled){
			float deltaMagnitudeDiff = 0;
			if(Input.touchCount == 2){
				Touch touchZero = Input.GetTouch(0);
				Touch touchOne = Input.GetTouch(1);
				Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
				Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
				float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
				float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

				// Scaling the distance to a 1080-wide reference gives the same pinch the same
				// value on any screen. Only its direction against the last frame decides zoomIn.
				float touchDist = Vector2.Distance(touchZero.position, touchOne.position) * 1080/Screen.width;
				if(touchDist < previousTouchDist){
					zoomIn = false;
				}else{
					zoomIn = true;
				}
				previousTouchDist = touchDist;

				deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
				deltaMagnitudeDiff = deltaMagnitudeDiff * touchSensitivity;
				multiTouch = true;
			}
			// When any finger of a pinch lifts, the zoom snaps to whichever preset the last pinch
			// direction chose, so the size never rests between the two presets.
			if(multiTouch){
				foreach(Touch touch in Input.touches){
					if(touch.phase == TouchPhase.Ended){
						manualZoomEnabled = false;
						StartCoroutine("Zoom");
						multiTouch = false;
						break;
					}
				}
			}
			if(manualZoomEnabled){
				float newZoom = cam.orthographicSize + deltaMagnitudeDiff;
				// Live pinching is kept inside the two presets, from 7 to 15.
				newZoom = Mathf.Clamp(newZoom, DEFAULT_ZOOM_IN, DEFAULT_ZOOM_OUT);
			    cam.orthographicSize = newZoom;
            }
		}
		if(manualZoomEnabled){
			if(Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.Plus)){
				manualZoomEnabled = false;
				zoomIn = true;
				StartCoroutine("Zoom");
			}
		}
		if(manualZoomEnabled){
			if(Input.GetKeyDown(KeyCode.Minus)){
				manualZoomEnabled = false;
				zoomIn = false;
				StartCoroutine("Zoom");
			}
		}
		// Player movement is blocked whenever the view is not fully zoomed in. ResetVariables
		// grants it back once the zoom and glide are done.
		if(cam.orthographicSize != DEFAULT_ZOOM_IN && TargetPlayerInput){
			TargetPlayerInput.AllowMovement = false;
		}
	}
}
