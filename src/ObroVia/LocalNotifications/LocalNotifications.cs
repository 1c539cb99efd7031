/*
 * Defines an int-backed notification id, a parameter bundle for one notification, and a factory
 * that picks an implementation. The parameter constructor substitutes DEFAULT (id 1) when no id is
 * given, so every notification built without an explicit id shares id 1. The factory returns a
 * no-op implementation inside the editor and the real implementation otherwise.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.LocalNotifications {
  public struct LocalNotificationId : IEquatable<LocalNotificationId> {
    public readonly int id;
    public LocalNotificationId(int id) { this.id = id; }
    public bool Equals(LocalNotificationId other) {
      return id == other.id;
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      return obj is LocalNotificationId && Equals((LocalNotificationId) obj);
    }

    public override int GetHashCode() {
      // The hash is the raw id, consistent with Equals comparing only id.
      return id;
    }

    public static bool operator ==(LocalNotificationId left, LocalNotificationId right) {
      return left.Equals(right);
    }

    public static bool operator !=(LocalNotificationId left, LocalNotificationId right) {
      return !left.Equals(right);
    }

    public override string ToString() => $"{nameof(LocalNotificationId)}({id})";

    /// <summary>
    /// Used as the fallback id whenever a caller omits one.
    /// </summary>
    public static readonly LocalNotificationId DEFAULT = new LocalNotificationId(1);
  }

  public struct NotificationBasicParams {
    public readonly string title;
    public readonly string text;
    public readonly LocalNotificationId id;
    public readonly IDictionary<string, string> userData;
    public readonly Option<string> notificationProfile;

    /// <summary>
    /// The id Option is resolved immediately through getOrElse, so the stored id is never optional.
    /// userData defaults to null and is stored unchanged, so readers must allow for null.
    /// notificationProfile is kept as an Option.
    /// </summary>
    public NotificationBasicParams(
      string title, string text, Option<LocalNotificationId> id = new Option<LocalNotificationId>(),
      IDictionary<string, string> userData = null,
      Option<string> notificationProfile = new Option<string>()
    ) {
      this.title = title;
      this.text = text;
      this.id = id.getOrElse(LocalNotificationId.DEFAULT);
      this.userData = userData;
      this.notificationProfile = notificationProfile;
    }
  }

  public static class LocalNotifications {
    /// <summary>
    /// Application.isEditor decides the choice, so any non-editor player gets
    /// LocalNotificationsReal.
    /// </summary>
    public static ILocalNotifications createInstance() =>
      Application.isEditor
        ? (ILocalNotifications) new LocalNotificationsNoOp()
        : new LocalNotificationsReal();
  }
}
