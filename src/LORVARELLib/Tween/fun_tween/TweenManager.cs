/*
 * Drives a tween element from one shared runner object, created on first use and kept across scene
 * loads. Calling play resets the time to zero and registers the manager. Each Update adds
 * Time.deltaTime to every registered manager and drops those whose time has reached the tween's
 * duration. Calling rewind unregisters the manager and resets it to zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Tween.fun_tween {
  // Plays an animation over the engine's frames.
  public sealed class TweenManager {
    readonly TweenSequenceElement tween;
    float timePassed;

    public TweenManager(TweenSequenceElement tween) { this.tween = tween; }

    // Plays it from its start.
    public TweenManager play() {
      setTime(0);
      TweenManagerRunner.instance.add(this);
      return this;
    }

    // Stops it and puts it back to its start.
    public TweenManager rewind() {
      TweenManagerRunner.instance.remove(this);
      setTime(0);
      return this;
    }

    void setTime(float time) {
      timePassed = time;
      tween.setRelativeTimePassed(time);
    }

    // Whether it still plays after this frame.
    internal bool update(float deltaTime) {
      setTime(timePassed + deltaTime);
      // The last frame still sets a time past the end. For example, with duration 1, a time of
      // 0.98 plus 0.05 sets 1.03 and returns false.
      return timePassed < tween.duration;
    }
  }

  public static class TweenManagerExts {
    public static TweenManager managed(this TweenSequenceElement tween) => new TweenManager(tween);
  }

  class TweenManagerRunner : MonoBehaviour {
    static TweenManagerRunner _instance;
    readonly List<TweenManager> playing = new List<TweenManager>();

    internal static TweenManagerRunner instance { get {
      // Unity's bool test also recreates the runner if its object was destroyed.
      if (!_instance) {
        var go = new GameObject(nameof(TweenManagerRunner));
        DontDestroyOnLoad(go);
        _instance = go.AddComponent<TweenManagerRunner>();
      }
      return _instance;
    } }

    /// <summary>
    /// Calling play on a playing manager restarts it without adding it twice.
    /// </summary>
    internal void add(TweenManager manager) { if (!playing.Contains(manager)) playing.Add(manager); }
    internal void remove(TweenManager manager) => playing.Remove(manager);

    void Update() {
      // Looping over a copy lets finished managers be removed mid-loop.
      foreach (var manager in playing.ToArray()) if (!manager.update(Time.deltaTime)) playing.Remove(manager);
    }
  }
}
