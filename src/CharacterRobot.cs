/*
 * Runs the robot guest's talk cycle. Use opens a pre-handshake dialog with the current robot level
 * filled in, and the ungreeted state sends the lobby into the handshake scene. Afterwards OnShaken
 * shows whichever line SetMood picked. While the robot speaks, a coroutine flips the eye texture
 * between two frames at short random intervals.
 */
using System.Collections;
using UnityEngine;

public class CharacterRobot : Character
{
    private float _curEyesTime;
	private float _minEyesTime = 0.05f;
	private float _maxEyesTime = 0.15f;
    /// <summary>
    /// Index 0 is the resting eye frame, restored by StopTalk; index 1 is the alternate frame used
    /// while talking.
    /// </summary>
    private Vector2[] _eyesTalkOffset = new Vector2[] { new Vector2(0f, 0f), new Vector2(0.45f, 0f) };

    private void Start()
    {
        Init();
    }

    private void Init()
    {

    }

    private void FixedUpdate()
    {

    }

    public override void SetMood(Mood mood)
    {
        if(mood == Mood.NEUTRAL)
        {
            _curText = NeutralText;
        }
        else if(mood == Mood.HAPPY)
        {
            _curText = HappyText;
        }
        else
        {
            _curText = SadText;
        }
    }

    public override void Use()
    {
        // Resetting IsGreeted on every use makes LobbyHandler.OnDialogEnded load the handshake
        // scene again, so the robot can be challenged repeatedly.
        IsGreeted = false;
        _isTalking = true;

        Debug.Log("ROBOT ID: " + _id);

        // Works on a copy so the '#' placeholder survives in BeforeGreetingText for later visits.
        // The array needs at least one line; e.g. at level 3 a last line 'LEVEL #' becomes 'LEVEL
        // 3'.
        _curText = (string[])BeforeGreetingText.Clone();
        _curText[_curText.Length - 1] = _curText[_curText.Length - 1].Replace("#", LobbyHandler.instance.GetCurRobotLevel().ToString());
        LobbyHandler.instance.StartDialog(_id, _eyesPoint.position, _curText);
    }

    public override void EndTalk()
	{
		_isTalking = false;
	}

	public override void StartTalk()
	{
		// Stops any running blink coroutine first, because overwriting _eyesCtine would leave the
		// old one running and unreachable.
		StopTalk();

		_curEyesTime = Random.Range(_minEyesTime, _maxEyesTime);
		_eyesCtine = StartCoroutine(_onTalk());
    }

    public override void StopTalk()
    {
        if(_eyesCtine != null)
            StopCoroutine(_eyesCtine);

        _eyesRenderer.material.mainTextureOffset = _eyesTalkOffset[0];
    }

    public override void OnShaken()
    {
        IsGreeted = true;
        LobbyHandler.instance.StartDialog(_id, _eyesPoint.position, _curText);
    }

    private IEnumerator _onTalk()
    {
        float t = 0f;

        bool isOpened = false;

        while (t < 1f)
        {
            yield return null;

            // Dividing by _curEyesTime makes t reach 1 after that many seconds, so each eye frame
            // lasts 0.05–0.15 s. t is then reset, so the loop keeps cycling until StopTalk stops
            // it.
            t += Time.deltaTime / _curEyesTime;

            if (t > 1f)
            {
                t = 0f;
                _curEyesTime = Random.Range(_minEyesTime, _maxEyesTime);

                _eyesRenderer.material.mainTextureOffset = isOpened ? _eyesTalkOffset[0] : _eyesTalkOffset[1];

                isOpened = !isOpened;
            }
        }
    }
}
