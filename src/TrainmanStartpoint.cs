/*
 * Animates the map marker (_gameUnit) onto a stage child of the waypoint object. The stage is the
 * last played stage stored in PlayerPrefs, else the first completed stage, else the first child.
 * InToTheStartPoint places the marker and calls Moving. Moving dips the marker, then BackStep
 * raises it and may play a star reward, then AutoMove either raises TrainmanStartpointControll or
 * scrolls the map to the marker. Winner or NextStageActivate set NextStage, which makes that final
 * step raise the event.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections.Generic;

public class TrainmanStartpoint : MonoBehaviour {


	[SerializeField]
	private GameObject _wayPointObject;


	internal Vector3 BackStagePosition;
	[SerializeField]
	private float DownSpeed = 0.8f;

	internal Transform StartPosition;

	internal bool FirstTimeGame;

	public delegate void TrainmanStartpointDelegate ();
	public static event TrainmanStartpointDelegate TrainmanStartpointControll;

	private List<GameObject> _complitedLevels;

	private bool _animationStart;

	private string _lastStageID;

	private Vector3 _endPosition;
	private GameObject _gameUnit;

	private Transform _reward;

	private bool _firstStart;

	private bool _winner;

	internal	bool	NextStage;

	private void Start ()
	{
		_firstStart = true;
		if (PlayerPrefs.GetString("LastStage").Length == 0)
			_lastStageID = null;
		else
			_lastStageID = PlayerPrefs.GetString("LastStage");
		StartPosition = new RectTransform ();
		_gameUnit = _wayPointObject.GetComponent<MapWaypointsController>()._unit;
		BackStagePosition = _gameUnit.transform.localPosition;
	}

	/// <summary>
	/// _animationStart must be true here for InToTheStartPoint to animate; StartFromAnotherPlace
	/// clears it.
	/// </summary>
	void OnEnable()
	{
		_animationStart = true;

		_lastStageID = PlayerPrefs.GetString("LastStage" + FindObjectOfType<GameManager>()._chapterId);
		if (_gameUnit == null) return;
		var scale = _gameUnit.transform.localScale;
		// Any x scale strictly between -1 and 1 ends up as 1. For 0.5, Floor gives 0, then
		// (int)0.5 is 0, so the second check sets 1. For -0.5, Floor gives -1, but (int)-0.5 is
		// also 0, so it becomes 1 as well.
		if (Math.Abs(scale.x) > 0 && Math.Abs(scale.x) < 1)
			_gameUnit.transform.localScale = 
				new Vector3((float) Math.Floor(scale.x), scale.y, scale.z);
		if ((int)scale.x == 0) _gameUnit.transform.localScale = new Vector3(1, scale.y, scale.z);
	}

	void OnDisable()
	{
		if (_gameUnit != null)
			_gameUnit.SetActive(false);
	}

	private void CreateWaypointMass ()
	{
		// Collects children with a StageController that are complete or match _lastStageID. The
		// matching stage is included even when it is not complete.
		_complitedLevels = new List<GameObject> ();
		for (int i = 0; i < _wayPointObject.transform.childCount; i++)
		{
			Transform child = _wayPointObject.transform.GetChild(i);
			if (!child.GetComponent<StageController>()) continue;
			var stage = child.GetComponent<StageController>();
			if (GameManager.IsComplete(stage) || stage.Id == _lastStageID)
				_complitedLevels.Add (child.gameObject);
		}
	}

	public void WaypointParser()
	{
		var waypointsObject = GetComponentInChildren<MapWaypointsController>();
		int countStages = waypointsObject.transform.childCount;
		if (countStages <= 0) return;
		
		// The loop runs one step past the last child. That extra step calls InToTheStartPoint once
		// the Waypoint array is filled.
		waypointsObject.Waypoint = new Transform[countStages];
		for (int i = 0; i <= countStages; i++)
		{
			if (i != countStages)
				waypointsObject.Waypoint[i] = waypointsObject.transform.GetChild(i);
			else
				InToTheStartPoint();
		}
	}

	public void InToTheStartPoint() {
		if (_gameUnit)
		{
			_gameUnit.SetActive (true);
			_gameUnit.transform.localPosition = BackStagePosition;
		}
		if (!_animationStart) return;
		// With no waypoints yet, WaypointParser fills them and calls back into this method, which
		// then continues past this check.
		if (_wayPointObject.GetComponent<MapWaypointsController>().Waypoint.Length <= 0)
		{
			WaypointParser();
			return;
		}
		CreateWaypointMass ();
		_animationStart = true;
		// The start stage is chosen only on the first call. Later calls reuse StartPosition.
		if (_firstStart) {
			if (_lastStageID != null) {
				foreach (var child in _complitedLevels) {
					if (child.GetComponent<StageController> ().Id == _lastStageID) {
						StartPosition = child.transform;
					}
				}
			} else
			{
				// An empty completed list throws on index 0, so the first child of the waypoint
				// object is used.
				try {
					StartPosition = _complitedLevels [0].transform;
				} catch (Exception) {
					StartPosition = _wayPointObject.transform.GetChild(0);
				}
			}
			_firstStart = false;
		}

		if (!StartPosition)
			StartPosition = _wayPointObject.transform.GetChild(0);
		_reward = StartPosition;
		_endPosition = StartPosition.localPosition;
		// The marker jumps to the stage's x but keeps the saved backstage y and z, so Moving drops
		// it from there.
		_gameUnit.transform.localPosition = new Vector3(_endPosition.x, BackStagePosition.y, BackStagePosition.z);
		Moving ();
	}

	public void StartFromAnotherPlace(Transform needpoint)
	{
		CreateWaypointMass ();
		_animationStart = false;
		_endPosition = needpoint.localPosition;
		// The move runs after 0.4 s, and only when more than one stage is completed or current.
		if (_complitedLevels.Count > 1)
			Invoke ("Moving", 0.4f);
		
	}

	public void Winner(bool won)
	{
		_winner = won;
		if (won)
			NextStage = true;
	}

	/// <summary>
	/// The marker dips 0.5 below the target in DownSpeed seconds and rises back in half that. With
	/// 0.8, that is 0.8 s down and 0.4 s up. The Vector2 sets local z to 0.
	/// </summary>
	private void Moving ()
	{
		_gameUnit.transform.DOLocalMove (new Vector2(_endPosition.x, _endPosition.y - 0.5f),DownSpeed,false).OnComplete(BackStep);
	}

	private void BackStep ()
	{
		_gameUnit.transform.DOLocalMove (new Vector2(_endPosition.x , _endPosition.y),DownSpeed/2,false).OnComplete(AutoMove);
		// A "True" value of the state-machine variable WinTheMiniGame plays the star reward on the
		// target stage. The variable is then reset to false, so the reward plays once per win.
		if (FirstTimeGame)
		{
			if (FindObjectOfType<ICode.ICodeBehaviour>().stateMachine.GetVariable("WinTheMiniGame").GetValue().ToString() == "True")
			{
				if (ICode.FsmUtility.FindChild(_reward.gameObject, "Star", true))
				{
					ICode.FsmUtility.FindChild(_reward.gameObject, "Inner", true).SetActive(true);
					_reward.GetComponent<Animator>().Play("Animate", 0);
				}
				else if (ICode.FsmUtility.FindChild(_reward.gameObject, "Cup", true))
				{
					Debug.Log("Fucking WIN CUP!");
				}
				FindObjectOfType<ICode.ICodeBehaviour>().stateMachine.SetVariable("WinTheMiniGame", false);
			}
		}
	}

	public void AutoMove ()
	{
		// NextStage is cleared before the event is raised, so each win triggers the event only
		// once. The map scroll happens only before InToTheStartPoint has cleared _firstStart.
		if (NextStage)
		{
			NextStage = false;
			TrainmanStartpointControll();
		}
		else if (_firstStart) FindObjectOfType<MapScroller>().MoveToTrainman();
	}


    public void NextStageActivate()
    {
        NextStage = true;
    }
}
