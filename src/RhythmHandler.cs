/*
 * Keeps a beat clock on the audio DSP time and fires RhythmEvents on it. Init, called after the
 * static BPM is set, caches the beat length and creates both event lists. Activate clears the
 * lists and starts the clock one beat ahead. Sound events tick a second early and receive the
 * exact beat time, while plain events tick once the beat has been reached.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class RhythmHandler : MonoBehaviour {
    private static float _bpm = 0;

    private bool _running = false;

    private float _beat;

    private double _nextBeat;
    private double _nextSoundBeat;
    private bool _isEndingVoice = false;
    private float _voiceTime;
    private double _voiceTimer;

    private List<RhythmEvent> _currentSoundEvents;
    private List<RhythmEvent> _currentEvents;

    private void Update()
    {
        if (!_running) return;

        double dTime = AudioSettings.dspTime;

        // Sound events run up to one second ahead of the beat, so their callbacks can schedule
        // audio exactly on it.
        if (dTime + 1.0f >= _nextSoundBeat)
        {
            // The index advances only when nothing was removed, so no event is skipped after
            // RemoveAt.
            for (int i = 0; i < _currentSoundEvents.Count;)
            {
                if (_currentSoundEvents[i].DecreaseBeats())
                {
                    _currentSoundEvents[i].Invoke(_nextSoundBeat);

                    if (!_currentSoundEvents[i].IsLooped)
                    {
                        _currentSoundEvents.RemoveAt(i);
                    }
                    else i++;
                }
                else i++;
            }
            _nextSoundBeat += _beat;
        }

        // At most one beat is processed per frame, so a long frame is caught up one beat per later
        // frame.
        if (dTime >= _nextBeat)
        {
            for (int i = 0; i < _currentEvents.Count;)
            {
                if (_currentEvents[i].DecreaseBeats())
                {
                    _currentEvents[i].Invoke();

                    if (!_currentEvents[i].IsLooped)
                    {
                        _currentEvents.RemoveAt(i);
                    }
                    else i++;
                }
                else i++;
            }
            _nextBeat += _beat;
        }
    }

    public static float GetTime(int beats)
    {
        // At 120 BPM one beat lasts 0.5 seconds, so GetTime(4) returns 2.
        return beats * (60 / _bpm);
    }

    public static void SetBPM(float bpm)
    {
        _bpm = bpm;
    }

    public void Init()
    {
        _currentEvents = new List<RhythmEvent>();
        _currentSoundEvents = new List<RhythmEvent>();
        _beat = GetTime(1);
    }

    public void Activate()
    {
        RemoveAllEvents();

        _nextBeat = AudioSettings.dspTime + _beat;
        _nextSoundBeat = _nextBeat;

        _running = true;
    }

    public void Deactivate()
    {
        _running = false;
    }

    /// <summary>
    /// An event with a delay of one fires at once. If it is not looped, it is never stored.
    /// </summary>
    public void AddEvent(RhythmEvent ev)
    {
        if (ev.DecreaseBeats())
        {
            ev.Invoke();

            if (ev.IsLooped)
            {
                _currentEvents.Add(ev);
            }
        }
        else
        {
            _currentEvents.Add(ev);
        }
    }

    public void AddSoundEvent(RhythmEvent ev)
    {
        if (ev.DecreaseBeats())
        {
            ev.Invoke(AudioSettings.dspTime);

            if (ev.IsLooped)
            {
                _currentSoundEvents.Add(ev);
            }
        }
        else
        {
            _currentSoundEvents.Add(ev);
        }
    }

    public void RemoveAllEvents()
    {
        if (_currentEvents.Count > 0)
        {
            _currentEvents.Clear();
        }
        if (_currentSoundEvents.Count > 0)
        {
            _currentSoundEvents.Clear();
        }
    }

    private IEnumerator WaitForAction(float time, System.Action action)
    {
        yield return new WaitForSeconds(time);
        action();
    }
}
