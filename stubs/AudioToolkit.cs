// Stand-in for ClockStone's Audio Toolkit (AudioController and friends), written from the game's calls: sounds "play" for their clip's length in engine time.
using System.Collections.Generic;
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>, new()
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null) instance = new GameObject(typeof(T).Name).AddComponent<T>();
            return instance;
        }
    }

    protected virtual void Awake()
    {
        if (instance == null) instance = (T)this;
    }
}

public class AudioCategory
{
    public string Name;
    public List<AudioItem> AudioItems = new List<AudioItem>();
}

public class AudioItem
{
    public enum LoopMode { DoNotLoop, LoopSubitem, LoopSequence }

    public string Name;
    public AudioClip clip;
    public AudioCategory category;
    public LoopMode Loop = LoopMode.DoNotLoop;
}

public class AudioObject : MonoBehaviour
{
    public string audioID;
    public AudioItem audioItem;
    public float volume = 1f;
    public float length;
    public float playTime;
    internal bool stopped, paused;
    float fadeLeft, fadeTime, fadeFrom;

    public bool IsPlaying() { return !stopped && !paused; }
    public void Pause() { paused = true; }
    public void Unpause() { paused = false; }

    public void Stop()
    {
        if (stopped) return;
        stopped = true;
        if (this != null) Destroy(gameObject);
    }

    internal void FadeOut(float p_time)
    {
        if (p_time <= 0) { Stop(); return; }
        fadeTime = fadeLeft = p_time;
        fadeFrom = volume;
    }

    internal void Tick(float p_dt)
    {
        if (paused) return;
        playTime += p_dt;
        if (fadeTime > 0)
        {
            fadeLeft -= p_dt;
            volume = fadeFrom * System.Math.Max(fadeLeft, 0) / fadeTime;
            if (fadeLeft <= 0) { Stop(); return; }
        }
        if (playTime >= length && audioItem.Loop == AudioItem.LoopMode.DoNotLoop) Stop();
    }
}

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    public float musicCrossFadeTime;
    readonly Dictionary<string, AudioCategory> categories = new Dictionary<string, AudioCategory>();
    readonly Dictionary<string, AudioItem> items = new Dictionary<string, AudioItem>();
    AudioObject currentMusic;
    static readonly List<AudioObject> playing = new List<AudioObject>();

    static void StepAll()
    {
        foreach (AudioObject audioObject in playing.ToArray())
        {
            if (audioObject == null || audioObject.stopped) { playing.Remove(audioObject); continue; }
            audioObject.Tick(Time.deltaTime);
        }
    }

    public static AudioCategory NewCategory(string p_name)
    {
        AudioController controller = Instance;
        AudioCategory category;
        if (!controller.categories.TryGetValue(p_name, out category))
        {
            category = new AudioCategory { Name = p_name };
            controller.categories[p_name] = category;
        }
        return category;
    }

    public static AudioItem AddToCategory(AudioCategory p_category, AudioClip p_clip, string p_audioID)
    {
        AudioItem item = new AudioItem { Name = p_audioID, clip = p_clip, category = p_category };
        p_category.AudioItems.RemoveAll(i => i.Name == p_audioID);
        p_category.AudioItems.Add(item);
        Instance.items[p_audioID] = item;
        return item;
    }

    public static void RemoveCategory(string p_name)
    {
        AudioController controller = Instance;
        AudioCategory category;
        if (!controller.categories.TryGetValue(p_name, out category)) return;
        controller.categories.Remove(p_name);
        foreach (AudioItem item in category.AudioItems)
        {
            AudioItem current;
            if (controller.items.TryGetValue(item.Name, out current) && current == item) controller.items.Remove(item.Name);
        }
    }

    public static AudioObject Play(string p_audioID)
    {
        return Play(p_audioID, null);
    }

    public static AudioObject Play(string p_audioID, Transform p_parent)
    {
        AudioController controller = Instance;
        AudioItem item;
        if (p_audioID == null || !controller.items.TryGetValue(p_audioID, out item))
        {
            Debug.Log("AudioController: unknown audio ID " + p_audioID);
            return null;
        }
        GameObject gameObject = new GameObject("AudioObject " + p_audioID);
        gameObject.transform.parent = p_parent != null ? p_parent : controller.transform;
        // Only a bare GameObject with no AudioSource is made, so nothing is heard; Audio Toolkit's
        // Play outputs the clip through an AudioSource on its AudioObject.
        AudioObject audioObject = gameObject.AddComponent<AudioObject>();
        audioObject.audioID = p_audioID;
        audioObject.audioItem = item;
        audioObject.length = item.clip != null ? item.clip.length : 1f;
        EngineHost.frameUpdate -= StepAll;
        EngineHost.frameUpdate += StepAll;
        playing.Add(audioObject);
        return audioObject;
    }

    public static AudioObject PlayMusic(string p_audioID)
    {
        return PlayMusic(p_audioID, null);
    }

    public static AudioObject PlayMusic(string p_audioID, Transform p_parent)
    {
        AudioController controller = Instance;
        AudioObject previous = GetCurrentMusic();
        AudioObject music = Play(p_audioID, p_parent);
        if (music == null) return null;
        if (previous != null) previous.FadeOut(controller.musicCrossFadeTime);
        controller.currentMusic = music;
        return music;
    }

    public static AudioObject GetCurrentMusic()
    {
        AudioObject music = Instance.currentMusic;
        return music != null && !music.stopped ? music : null;
    }

    public static bool IsPlaying(string p_audioID)
    {
        foreach (AudioObject audioObject in playing)
        {
            if (audioObject != null && audioObject.audioID == p_audioID && audioObject.IsPlaying()) return true;
        }
        return false;
    }
}
