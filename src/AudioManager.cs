/*
 * Plays music, sound effects and a repeating voice through small pools of AudioSources that Init
 * creates, so Init must run before any play or stop call. Sound effects and voices rotate through
 * their pools in turn, so a new sound can start while earlier ones still play. Music goes through
 * RhythmHandler: PlayMusic registers a looping sound event whose callback alternates between two
 * music sources and schedules the track on the DSP clock. SetBPM must be called first so the
 * handler knows the beat length.
 */
using UnityEngine;

using System.Collections;

public class AudioManager : MonoBehaviour {
    public static AudioManager instance;

    [SerializeField]
    private AudioClip[] _tracks;
    [SerializeField]
    private AudioClip[] _sfx;
    [SerializeField]
    private AudioClip[] _voices;

    /// <summary>
    /// The pause in seconds before each repeat of a voice clip is drawn from this range.
    /// </summary>
    private float _minVoiceTime = 0.1f;
    private float _maxVoiceTime = 0.2f;

    /// <summary>
    /// Each voice clip plays at a pitch drawn from this range.
    /// </summary>
    private float _minPitch = 0.9f;
    private float _maxPitch = 1.1f;

    private int _musicSourcesCount = 2;
    private int _sfxSourcesCount = 4;
    private int _voiceSourcesCount = 4;

    /// <summary>
    /// _sid and _vid are the next pool index for sound effects and for voices. _mflip is the music
    /// source scheduled last, either 0 or 1.
    /// </summary>
    private int _sid;
    private int _mflip;
    private int _vid;

    private RhythmHandler _rhythmHandler;

    private AudioSource[] _musicSources;
    private AudioSource[] _sfxSources;
    private AudioSource[] _voiceSources;

    private Coroutine _voiceCtine;

    private float _curVoiceTime;
    private int _curVoiceId;
    private int _curMusicId;


    /// <summary>
    /// Index of the music source that received the latest scheduled track.
    /// </summary>
    public int CurrentMusicSID {
        get { return _mflip; }
    }

    private void Awake() {
        instance = this;
        _rhythmHandler = GetComponent<RhythmHandler>();
    }

    public void Init()
    {
        GameObject g;

        // Music init
        _musicSources = new AudioSource[_musicSourcesCount];
        for (int i = 0; i < _musicSourcesCount; i++)
        {
            g = new GameObject("Music");
            g.transform.parent = gameObject.transform;
            _musicSources[i] = g.AddComponent<AudioSource>();
            _musicSources[i].volume = 0.5f;
            _musicSources[i].playOnAwake = false;
        }

        // SFX init
        _sfxSources = new AudioSource[_sfxSourcesCount];
        for (int i = 0; i < _sfxSourcesCount; i++)
        {
            g = new GameObject("SFX");
            g.transform.parent = gameObject.transform;
            _sfxSources[i] = g.AddComponent<AudioSource>();
            _sfxSources[i].volume = 0.5f;
            _sfxSources[i].playOnAwake = false;
        }

        // Voice init
        _voiceSources = new AudioSource[_voiceSourcesCount];
        for (int i = 0; i < _voiceSourcesCount; i++)
        {
            g = new GameObject("VOICE");
            g.transform.parent = gameObject.transform;
            _voiceSources[i] = g.AddComponent<AudioSource>();
            _voiceSources[i].volume = 0.5f;
            _voiceSources[i].playOnAwake = false;
        }
    }

    public void SetBPM(float bpm)
    {
        // The BPM is static on RhythmHandler, so Init runs afterwards to recompute the cached beat
        // length and recreate its event lists.
        RhythmHandler.SetBPM(bpm);
        _rhythmHandler.Init();
    }

    public void PlayVoice(int id)
    {
        // Every voice source gets the same clip, so the coroutine's later replays repeat this clip
        // without setting one.
        for (int i = 0; i < _voiceSources.Length; i++)
        {
            _voiceSources[i].clip = _voices[id];
        }

        _voiceSources[_vid].Stop();

        _voiceSources[_vid].pitch = Random.Range(_minPitch, _maxPitch);
        _voiceSources[_vid].Play();

        _vid = (_vid + 1) % _voiceSourcesCount;

        // This is the delay before the next repeat. The coroutine keeps replaying the clip until
        // StopVoice or StopVoiceFull is called.
        _curVoiceTime = Random.Range(_minVoiceTime, _maxVoiceTime);

        // Only one repeat loop runs at a time, so a new voice replaces the previous loop.
        if (_voiceCtine != null)
        {
            StopCoroutine(_voiceCtine);
        }
        _voiceCtine = StartCoroutine(_onVoicePlay());
    }

    /// <summary>
    /// Ends the repeat loop but lets clips that are already playing finish.
    /// </summary>
    public void StopVoice()
    {
        if (_voiceCtine != null)
        {
            StopCoroutine(_voiceCtine);
        }
    }

    public void StopVoiceFull()
    {
        if (_voiceCtine != null)
        {
            StopCoroutine(_voiceCtine);
        }

        for (int i = 0; i < _voiceSources.Length; i++)
        {
            _voiceSources[i].Stop();
        }
    }

    public void PlayMusic(int id, int durInBeats)
    {
        _curMusicId = id;
        _rhythmHandler.Activate();

        // AddSoundEvent's own countdown uses up the one-beat delay, so the track is scheduled at
        // once and then again every durInBeats beats. For example, 8 beats at 120 BPM reschedule
        // it every 4 seconds. Activate has already cleared earlier events.
        RhythmEvent ev = new RhythmEvent(1, OnMusicPlay, true, durInBeats);
        _rhythmHandler.AddSoundEvent(ev);
    }

    public void StopMusic(float fadeTime = 0)
    {
        // A positive fadeTime fades every music source out over that many seconds before stopping
        // it. Zero or less stops at once. Either way the rhythm handler is deactivated, which
        // halts the loop that reschedules the track.
        if (fadeTime > 0)
        {
            StartCoroutine(OnMusicFade(fadeTime));
        }
        else
        {
            for (int i = 0; i < _musicSources.Length; i++)
            {
                _musicSources[i].Stop();
            }

            _rhythmHandler.Deactivate();
        }
    }

    /// <summary>
    /// Same as above, but only for the source at index sid (0 or 1), such as CurrentMusicSID.
    /// </summary>
    public void StopMusic(int sid, float fadeTime = 0)
    {
        if (fadeTime > 0)
        {
            StartCoroutine(OnMusicFade(sid, fadeTime));
        }
        else
        {
            _musicSources[sid].Stop();
            _rhythmHandler.Deactivate();
        }
    }

    /// Pitch > 0 - set pitch mannual
    /// Pitch == 0 - without pitch
    public void PlaySFX(SFX s, float pitch = 0)
    {
        _sfxSources[_sid].clip = _sfx[(int)s];
        if (pitch > 0)
        {
            _sfxSources[_sid].pitch = pitch;
        }
        else
        {
            _sfxSources[_sid].pitch = 1;
        }
        _sfxSources[_sid].Play();
        // With four sources, the fifth call reuses the first source and restarts it with the new
        // clip.
        _sid = (_sid + 1) % _sfxSourcesCount;
    }

    /// Events
    private void OnMusicPlay(double time)
    {
        // Toggles between sources 0 and 1, so the new track goes on the source not used last time
        // while the other may still be finishing.
        _mflip = 1 - _mflip;

        // Restores the volume that an earlier fade may have left at zero.
        _musicSources[_mflip].volume = 0.5f;

        _musicSources[_mflip].clip = _tracks[_curMusicId];
        _musicSources[_mflip].PlayScheduled(time);
    }

    /// Coroutines
    private IEnumerator _onVoicePlay()
    {
        float t = 0;

        while (t < 1)
        {
            yield return null;
            // t reaches 1 after _curVoiceTime seconds. The next source then plays and t resets
            // with a new random interval, so the loop never ends by itself.
            t += Time.deltaTime / _curVoiceTime;            
            
            if (t >= 1)
            {
                t = 0;
                _curVoiceTime = Random.Range(_minVoiceTime, _maxVoiceTime);

                _voiceSources[_vid].pitch = Random.Range(_minPitch, _maxPitch);
                _voiceSources[_vid].Play();

                _vid = (_vid + 1) % _voiceSourcesCount;
            }
        }
    }

    private IEnumerator OnMusicFade(float fadeTime)
    {
        float t = 0;

        while (t < 1)
        {
            yield return null;
            // With fadeTime 2 at 60 fps, each frame adds about 0.0083 to t, lowering the volume
            // linearly from 0.5 to 0 over two seconds.
            t += Time.deltaTime / fadeTime;

            if (t >= 1)
            {
                for (int i = 0; i < _musicSources.Length; i++)
                {
                    _musicSources[i].volume = 0;
                    _musicSources[i].Stop();
                }
            }
            else
            {
                for (int i = 0; i < _musicSources.Length; i++)
                {
                    _musicSources[i].volume = Mathf.Lerp(0.5f, 0, t);
                }
            }
        }

        // This runs only after the fade completes, so the track-rescheduling event stays active
        // during the fade.
        _rhythmHandler.Deactivate();
    }

    private IEnumerator OnMusicFade(int sid, float fadeTime)
    {
        float t = 0;

        while (t < 1)
        {
            yield return null;
            t += Time.deltaTime / fadeTime;

            if (t >= 1)
            {
                _musicSources[sid].volume = 0;
                _musicSources[sid].Stop();
            }
            else
            {
                _musicSources[sid].volume = Mathf.Lerp(0.5f, 0, t);
            }
        }

        _rhythmHandler.Deactivate();
    }
}
