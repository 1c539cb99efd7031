/*
 * Wraps the UTNotifications manager behind ILocalNotifications, with a do-nothing variant that
 * posts nothing and exposes an empty click stream. The real variant takes the manager singleton
 * and routes its click events into a subject that it exposes as receivedNotifications. It then
 * initializes the manager and adds debug-console buttons that call its own post and schedule
 * methods. Each public method copies the fields of NotificationBasicParams into the matching
 * manager call. A string formatter for received notifications and a value type for a title/text
 * pair with field-wise equality complete the file.
 */
using System;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.LocalNotifications {
  public class LocalNotificationsNoOp : ILocalNotifications {
    public com.beltelor.LORVARELLib.Reactive.IObservable<UTNotifications.ReceivedNotification> receivedNotifications { get; } =
      Observable.empty<UTNotifications.ReceivedNotification>();
    public void post(NotificationBasicParams p) {}
    public void schedule(Duration notifyAfter, NotificationBasicParams p) {}
    public void scheduleRepeating(Duration notifyAfter, Duration interval, NotificationBasicParams p) {}
    public void cancelAll() {}
    public void cancelNotification(LocalNotificationId id) {}
  }

  public class LocalNotificationsReal : ILocalNotifications {
    readonly UTNotifications.Manager instance;
    readonly ReplaySubject<UTNotifications.ReceivedNotification> _receivedNotifications =
      new ReplaySubject<UTNotifications.ReceivedNotification>();

    public com.beltelor.LORVARELLib.Reactive.IObservable<UTNotifications.ReceivedNotification> receivedNotifications => _receivedNotifications;

    public LocalNotificationsReal() {
      instance = UTNotifications.Manager.Instance;
      // The handler is attached before Initialize runs, so a click event raised from inside
      // Initialize is already pushed into the subject.
      instance.OnNotificationClicked += _receivedNotifications.push;
      instance.Initialize(true, new UTNotifications.UTNotificationSettings());

      // This lambda runs on every console show and calls this instance's own methods, so the
      // buttons go through the same path as game code.
      DConsole.instance.onShow += dc => {
        var r = dc.registrarFor("LocalNotifications");
        var testUserData = F.dict(F.t("param-a", "value-a"));
        // The same value serves as the delay and as the repeat interval below, and its seconds
        // count appears in the button labels.
        var duration = 10.seconds();
        r.register("post", () => post(new NotificationBasicParams("Simple Local", "This is simple local notification.", userData: testUserData)));
        // The title holds emoji outside the Basic Multilingual Plane, which C# strings store as
        // surrogate pairs, to exercise non-ASCII text on the native side.
        r.register(
          $"post unicode bug",
          () => post(new NotificationBasicParams("Dragon Panda world unlocked!🐲🐼", "DRAGON PANDA world is free for a limited time!", userData: testUserData))
        );
        r.register(
          $"{nameof(schedule)} (in {duration.seconds}s)", 
          () => schedule(duration, new NotificationBasicParams("Delayed local", "This is delayed local notification.", userData: testUserData))
        );
        r.register(
          $"{nameof(scheduleRepeating)} (delay & interval = {duration.seconds}s)", 
          () => scheduleRepeating(duration, duration, new NotificationBasicParams("Delayed Repeating", "This is delayed repeating notification.", userData: testUserData))
        );
        r.register(nameof(cancelAll), cancelAll);
      };
    }

    /// <summary>
    /// The raw id value is passed, and an absent profile becomes null.
    /// </summary>
    public void post(NotificationBasicParams p) =>
      instance.PostLocalNotification(
        p.title, p.text, p.id.id, p.userData, p.notificationProfile.getOrNull()
      );
    /// <summary>
    /// The delay is handed over in seconds, computed as milliseconds divided by 1000; a Duration of
    /// 10000 ms becomes 10.
    /// </summary>
    public void schedule(Duration notifyAfter, NotificationBasicParams p) =>
      instance.ScheduleNotification(
        notifyAfter.millis / 1000, p.title, p.text, p.id.id, p.userData, p.notificationProfile.getOrNull()
      );
    /// <summary>
    /// The first delay and the repeat interval are converted the same way, e.g. 10000 ms and 10000
    /// ms become 10 and 10.
    /// </summary>
    public void scheduleRepeating(Duration notifyAfter, Duration interval, NotificationBasicParams p) =>
      instance.ScheduleNotificationRepeating(
        notifyAfter.millis / 1000, interval.millis / 1000,
        p.title, p.text, p.id.id, p.userData, p.notificationProfile.getOrNull()
      );
    public void cancelAll() => instance.CancelAllNotifications();
    /// <summary>
    /// Uses the same raw id that post and schedule pass as p.id.id, so an id given when scheduling
    /// can be cancelled here.
    /// </summary>
    public void cancelNotification(LocalNotificationId id) => instance.CancelNotification(id.id);
  }

  public static class LocalNotificationsExts {
    /// <summary>
    /// Builds a one-line debug description; userData goes through asDebugString, while profile,
    /// title and text are wrapped in quotes.
    /// </summary>
    public static string asString(this UTNotifications.ReceivedNotification n) => $"{nameof(UTNotifications.ReceivedNotification)}[" +
      $"{nameof(n.id)}: {n.id}, " +
      $"{nameof(n.notificationProfile)}: '{n.notificationProfile}', " +
      $"{nameof(n.title)}: '{n.title}', " +
      $"{nameof(n.text)}: '{n.text}', " +
      $"{nameof(n.userData)}: {n.userData.asDebugString()}" +
      "]";
  }

  /// <summary>
  /// Compared by value: two instances are equal when both title and text match by string.Equals,
  /// which treats two nulls as equal.
  /// </summary>
  public struct NotificationTexts : IEquatable<NotificationTexts> {
    public readonly string title;
    public readonly string text;

    public NotificationTexts(string title, string text) {
      this.title = title;
      this.text = text;
    }

    public bool Equals(NotificationTexts other) {
      return string.Equals(title, other.title) && string.Equals(text, other.text);
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      // A boxed value of any other type, or null, is unequal.
      return obj is NotificationTexts && Equals((NotificationTexts) obj);
    }

    public override int GetHashCode() {
      unchecked {
        // Null fields hash as 0, e.g. null title and null text give (0 * 397) ^ 0 = 0; unchecked
        // lets the multiplication wrap instead of throwing.
        return ((title != null ? title.GetHashCode() : 0) * 397) ^ (text != null ? text.GetHashCode() : 0);
      }
    }

    public static bool operator ==(NotificationTexts left, NotificationTexts right) {
      return left.Equals(right);
    }

    public static bool operator !=(NotificationTexts left, NotificationTexts right) {
      return !left.Equals(right);
    }

    public override string ToString() => $"{nameof(NotificationTexts)}[" +
      $"{nameof(title)}: '{title}', " +
      $"{nameof(text)}: '{text}'" +
    "]";
  }
}
