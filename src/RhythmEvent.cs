/*
 * Counts down beats for a scheduled callback. Each DecreaseBeats call removes one beat and returns
 * true when the count reaches zero, refilling it with the loop length if the event repeats.
 */
using System;

public class RhythmEvent {
    private Action<double> _callbackD;
    private Action _callback;
    private int _beats;
    private int _currentBeats;
    private bool _isLooped;

    private int _delayBeats;

    /// <summary>
    /// The count starts at delayBeats, so a delay of 3 fires on the third call, and a looped event
    /// then fires every beats calls.
    /// </summary>
    public RhythmEvent(int delayBeats, Action<double> callback, bool isLooped, int beats = 0)
    {
        _callbackD = callback;
        _beats = beats;
        _delayBeats = delayBeats;
        _currentBeats = delayBeats;

        _isLooped = isLooped;
    }

    public  RhythmEvent(int delayBeats, Action callback, bool isLooped, int beats = 0)
    {
        _callback = callback;
        _beats = beats;
        _delayBeats = delayBeats;
        _currentBeats = delayBeats;

        _isLooped = isLooped;
    }

    public int DelayBeats {
        get { return _delayBeats; }
    }

    public bool IsLooped {
        get { return _isLooped; }
    }

    public bool DecreaseBeats()
    {
        _currentBeats--;
        if (_currentBeats <= 0)
        {
            if (_isLooped)
            {
                _currentBeats = _beats;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only the callback matching the constructor used is set, so the matching Invoke overload must
    /// be called.
    /// </summary>
    public void Invoke(double t)
    {
        _callbackD(t);
    }

    public void Invoke()
    {
        _callback();
    }
}
