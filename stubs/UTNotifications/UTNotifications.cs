// Stand-in for the UTNotifications asset: a local notification center on the engine's frame clock (Time.unscaledTime).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UTNotifications {
  public class UTNotificationSettings {}

  public class ReceivedNotification {
    public readonly string title, text;
    public readonly int id;
    public readonly IDictionary<string, string> userData;
    public readonly string notificationProfile;

    public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile) {
      this.title = title; this.text = text; this.id = id; this.userData = userData; this.notificationProfile = notificationProfile;
    }
  }

  // Lives on a hidden DontDestroyOnLoad object, made on first use; EngineHost.reset() destroys it, and all it held goes with it.
  public class Manager : MonoBehaviour {
    public delegate void OnNotificationClickHandler(ReceivedNotification notification);
    public event OnNotificationClickHandler OnNotificationClicked;

    // Not UTNotifications API: a notification waiting for its time; interval is 0 for a one-shot.
    public sealed class Scheduled {
      public readonly ReceivedNotification notification;
      public readonly double interval;
      public double due { get; internal set; }
      internal Scheduled(ReceivedNotification notification, double due, double interval) {
        this.notification = notification; this.due = due; this.interval = interval;
      }
    }

    static Manager s_Instance;
    public static Manager Instance { get {
      if (!s_Instance) {
        var go = new GameObject("UTNotificationsManager");
        DontDestroyOnLoad(go);
        s_Instance = go.AddComponent<Manager>();
      }
      return s_Instance;
    } }

    readonly List<Scheduled> _scheduled = new();
    readonly List<ReceivedNotification> _delivered = new();
    // Not UTNotifications API: what the host reads and does.
    public IReadOnlyList<Scheduled> scheduled => _scheduled;
    // Shown ones, in delivery order; one per id.
    public IReadOnlyList<ReceivedNotification> delivered => _delivered;

    public bool Initialize(bool willHandleReceivedNotifications, UTNotificationSettings settings) => true;

    public void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null) {
      _scheduled.RemoveAll(s => s.notification.id == id);
      deliver(new ReceivedNotification(title, text, id, userData, notificationProfile));
    }

    public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null) =>
      schedule(triggerInSeconds, 0, new ReceivedNotification(title, text, id, userData, notificationProfile));

    public void ScheduleNotificationRepeating(int firstTriggerInSeconds, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null) =>
      schedule(firstTriggerInSeconds, intervalSeconds, new ReceivedNotification(title, text, id, userData, notificationProfile));

    public void CancelNotification(int id) {
      _scheduled.RemoveAll(s => s.notification.id == id);
      _delivered.RemoveAll(n => n.id == id);
    }

    public void CancelAllNotifications() { _scheduled.Clear(); _delivered.Clear(); }

    // Not UTNotifications API: the user taps a shown notification; it leaves the tray and OnNotificationClicked fires. False if none has that id.
    public bool click(int id) {
      var n = _delivered.FirstOrDefault(d => d.id == id);
      if (n == null) return false;
      _delivered.Remove(n);
      OnNotificationClicked?.Invoke(n);
      return true;
    }

    void schedule(int secs, int intervalSecs, ReceivedNotification n) {
      _scheduled.RemoveAll(s => s.notification.id == n.id);
      _scheduled.Add(new Scheduled(n, Time.unscaledTime + secs, intervalSecs));
    }

    void deliver(ReceivedNotification n) {
      _delivered.RemoveAll(d => d.id == n.id);
      _delivered.Add(n);
    }

    // Each due one is shown once a frame; a repeating one re-arms by its interval, past the present time.
    void Update() {
      var now = Time.unscaledTime;
      foreach (var s in _scheduled.Where(s => s.due <= now).OrderBy(s => s.due).ToArray()) {
        var n = s.notification;
        deliver(new ReceivedNotification(n.title, n.text, n.id, n.userData, n.notificationProfile));
        if (s.interval <= 0) { _scheduled.Remove(s); continue; }
        do s.due += s.interval; while (s.due <= now);
      }
    }
  }
}
