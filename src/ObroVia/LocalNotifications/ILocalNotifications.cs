/*
 * Local notification service: receivedNotifications is an observable stream of received
 * notifications, post takes a notification without delay, schedule delays it by a Duration,
 * scheduleRepeating adds a repeat interval, and cancelAll or cancelNotification remove
 * notifications.
 */
using System;
using Smooth.Compare;
using Smooth.Dispose;
using Smooth.Pools;
using Smooth.Slinq;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.LocalNotifications {
  public interface ILocalNotifications {
    com.beltelor.LORVARELLib.Reactive.IObservable<UTNotifications.ReceivedNotification> receivedNotifications { get; }

    void post(NotificationBasicParams p);

    void schedule(
      Duration notifyAfter, NotificationBasicParams p
    );

    /// <summary>
    /// notifyAfter sets the first delay and interval the gap between repeats.
    /// </summary>
    void scheduleRepeating(Duration notifyAfter, Duration interval, NotificationBasicParams p);

    void cancelAll();

    void cancelNotification(LocalNotificationId id);
  }
}
