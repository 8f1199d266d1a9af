/*
 * Drives one puzzle tile. A tap starts a quarter turn clockwise, and FixedUpdate animates the tile
 * lifted and enlarged until it reaches the target angle, then snaps it and asks the owning
 * PuzzleGame to check for a win. It also fades the overlay out and shows stardust while the tile
 * is upright. The game is found two parents up, because each tile hangs under the grid parent that
 * PuzzleGame creates.
 */
using System;
using UnityEngine;
public class PuzzleGameQuadController : MonoBehaviour {
	private Quaternion _targetAngle;
	private bool _locked;
	public GameObject overlay;
	public ParticleSystem stardust;
	public GameObject Shadow;

	public bool LockIfZeroAngle = false;
	public bool AtPlace = false;

	void FixedUpdate () {

		if (gameObject.GetComponent<MeshRenderer> ().material == null)
			return;

		var angle = gameObject.transform.localRotation;
		var ang = angle.eulerAngles;
		// An upright tile has an euler z of 0. On the first step it gets there with AtPlace false,
		// the correct sound plays unless a turn is still running.
		if(ang.z != 0){
			SetOverlayOpacity(1f);
			if(stardust != null)
				stardust.gameObject.SetActive(false);
		} else {
			SetOverlayOpacity(0);
			if(!AtPlace){
				PuzzleGame g = transform.parent.parent.GetComponent<PuzzleGame>();
				if(g != null && !_locked)
					g.PlayCorrectSound();
				AtPlace = true;
				if(stardust != null)
					stardust.gameObject.SetActive(true);
			}
		}
		if(_locked){
			transform.rotation = Quaternion.Slerp(transform.rotation, _targetAngle, Time.deltaTime * 8);
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -0.5f);
			transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(1.1f, 1.1f, 1), Time.deltaTime * 8);

			if(Shadow != null){
				var outherRatio =  transform.localScale.y * transform.localScale.y * 0.85f;
				Shadow.transform.localScale = Vector3.Lerp(Shadow.transform.localScale, new Vector3(outherRatio, outherRatio, 1), Time.deltaTime / 2);
				Shadow.transform.position = Vector3.Lerp(Shadow.transform.position, transform.position + new Vector3(0.05f , -0.05f, 0), Time.deltaTime * 8);
			}
		}
		if(_locked){
			var angl = transform.rotation.eulerAngles;
			// Compared in whole degrees, since the slerp approaches the target and may not hit it
			// exactly.
			if(Mathf.RoundToInt(angl.z) == Mathf.RoundToInt(_targetAngle.eulerAngles.z)){
				_locked = false;
				transform.rotation = Quaternion.Euler(0, 0, Mathf.RoundToInt(_targetAngle.eulerAngles.z));
				transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
				transform.localScale = new Vector3(1, 1, 1);
				PuzzleGame g = transform.parent.parent.GetComponent<PuzzleGame>();
				if(g != null)
					g.CheckResult();
			}
		}
	}

	public void Randomize(){
		// Integer Range excludes the upper bound, so the tile gets 1 to 3 quarter turns and never
		// ends upright.
		int r = UnityEngine.Random.Range(1, 4);
		for(int i = 0; i < r; i++){
			transform.Rotate(Vector3.forward, -90);
		}
	}

	void OnEnable()
	{
		EasyTouch.On_TouchStart += OnTap;
	}
	
	void OnDisable()
	{
		EasyTouch.On_TouchStart -= OnTap;
	}

	private void SetOverlayOpacity(float opacity){
		if (overlay == null)
			return;
		// Moves the colour a fraction of the way each step, so the fade spreads over several
		// updates.
		overlay.GetComponent<MeshRenderer>().material.SetColor("_Color", Color.Lerp(overlay.GetComponent<MeshRenderer>().material.GetColor("_Color"), new Color(1, 1, 1, opacity), Time.deltaTime * 2));
	}

	void OnTap(Gesture tap){
		if (tap.pickedObject != gameObject || _locked)
			return;
		
		// Clearing AtPlace lets the next return to upright play the sound again.
		if(!LockIfZeroAngle)
			AtPlace = false;
		Quaternion angle = transform.rotation;
		if(angle.z == 0 && LockIfZeroAngle){
			return;
		}
		_locked = true;
		_targetAngle = Quaternion.Euler(0, 0, transform.rotation.eulerAngles.z - 90);

		PuzzleGame g = transform.parent.parent.GetComponent<PuzzleGame>();
		if(g != null){
			g.PlaySound();
		}
	}
}
