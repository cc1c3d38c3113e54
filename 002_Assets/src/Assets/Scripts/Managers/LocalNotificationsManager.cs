/*
 * Schedules device local notifications while the app is paused and cancels them when it starts or
 * resumes, so they only fire while the game is in the background. On pause, if the user enabled
 * notifications, it builds candidates from the fuel refill time, sorts them by delay and schedules
 * the first one or two with time-of-day adjustments. It then adds retention reminders for 18:00
 * one and three days ahead.
 */
using System;
using System.Collections.Generic;
using TaldeNor.DesignPatterns;
using TaldeNor.Utils;
using UnityEngine;

namespace Game.Managers
{
    public class LocalNotificationsManager : Singleton<LocalNotificationsManager>
    {
        /// <summary>
        /// Rebuilt on every scheduling pass; each entry's Seconds is its delay from now.
        /// </summary>
        List<LocalNotificationInfo> _relevantNotifications;

        protected override void Awake()
        {
            base.Awake();
            _relevantNotifications = new List<LocalNotificationInfo>();
        }

        /// <summary>
        /// Clears anything scheduled during an earlier pause.
        /// </summary>
        void Start()
        {
            CancelAllScheduledLocalNotifications();
        }

        void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                if (UserManager.Instance.UserSettingsNotifications)
                    ScheduleAllLocalNotifications();
            }
            else
            {
                CancelAllScheduledLocalNotifications();
            }
        }
        
        /// <summary>
        /// Times are based on local DateTime.Now, and each delay is passed as whole seconds from
        /// now. Hours 9 to 22 form the allowed window, and 18 and 19 bound the peak slot.
        /// </summary>
        public void ScheduleAllLocalNotifications()
        {
            _relevantNotifications.Clear();
            
            DateTime now = DateTime.Now;
            DateTime notificationTime;
            int stopHour = 22;
            int startHour = 9;
            int peakHour1 = 18;
            int peakHour2 = 19;

            // Fuel (1/3)
            int refillSeconds = (int)UserManager.Instance.GetTimeSpanForCompleteFuelRefill().TotalSeconds;
            // Added only while a refill is still pending, i.e. the delay is positive.
            if (refillSeconds > 0)
            {
                _relevantNotifications.Add(new LocalNotificationInfo(refillSeconds, GlobalConstants.NotificationRelevantFuel));
            }
            
            // Sort Notifications by Time (Ascending)
            _relevantNotifications.Sort((x,y) => { return x.Seconds.CompareTo(y.Seconds); });
            
            // Keep up to 2 notifications
            if (_relevantNotifications.Count >= 1)
            {
                LocalNotificationInfo mostRelevantNotification = _relevantNotifications[0];
                // Delays under an hour fire as computed, whatever the clock says.
                if (mostRelevantNotification.Seconds < 3600)
                {
                    ScheduleLocalNotification(mostRelevantNotification.Seconds, mostRelevantNotification.Text);
                }
                else
                {
                    // Don't schedule it in the wrong time
                    notificationTime = now.AddSeconds(mostRelevantNotification.Seconds);
                    if (notificationTime.Hour >= startHour && notificationTime.Hour < stopHour)
                    {
                        ScheduleLocalNotification(mostRelevantNotification.Seconds, mostRelevantNotification.Text);
                    }
                    else
                    {
                        // Outside the window, hours 22 to 23 move to 09:00 the next day and hours
                        // 0 to 8 move to 09:00 the same day. Example: at 20:00 with a 3 h refill,
                        // 23:00 becomes 09:00 tomorrow, a delay of 13 h = 46800 s.
                        bool moveToNextDay = notificationTime.Hour >= startHour;
                        notificationTime = new DateTime(notificationTime.Year, notificationTime.Month, notificationTime.Day, startHour, 0, 0);
                        if (moveToNextDay)
                        {
                            notificationTime = notificationTime.AddDays(1);
                        }
                        ScheduleLocalNotification((int)(notificationTime - now).TotalSeconds, mostRelevantNotification.Text);
                    }
                }
            }

            // Hour 18 is kept as it is; e.g. 14:30 becomes 18:00 the same day.
            if (_relevantNotifications.Count >= 2)
            {
                LocalNotificationInfo secondMostRelevantNotification = _relevantNotifications[1];
                notificationTime = now.AddSeconds(secondMostRelevantNotification.Seconds);

                // Se tiver antes das 09, manda pras 09
                // Se tiver antes das 18, manda pras 18
                // Se tiver antes das 19, deixa como está
                // Se tiver depois de 19, manda pra 9 (dia seguinte)
                if (notificationTime.Hour < startHour)
                {
                    notificationTime = new DateTime(notificationTime.Year, notificationTime.Month, notificationTime.Day, startHour, 0, 0);
                }
                else if (notificationTime.Hour < peakHour1)
                {
                    notificationTime = new DateTime(notificationTime.Year, notificationTime.Month, notificationTime.Day, peakHour1, 0, 0);
                }
                else if (notificationTime.Hour >= peakHour2)
                {
                    notificationTime = new DateTime(notificationTime.Year, notificationTime.Month, notificationTime.Day, startHour, 0, 0);
                    notificationTime = notificationTime.AddDays(1);
                }

                ScheduleLocalNotification((int)(notificationTime - now).TotalSeconds, secondMostRelevantNotification.Text);
            }
            
            // Retention (1/3) - D+1
            notificationTime = new DateTime(now.Year, now.Month, now.Day, peakHour1, 0, 0);
            notificationTime = notificationTime.AddDays(1);
            ScheduleLocalNotification((int)(notificationTime - now).TotalSeconds, GlobalConstants.NotificationVisibilityD1);
            
            // Retention (1/3) - D+3
            notificationTime = new DateTime(now.Year, now.Month, now.Day, peakHour1, 0, 0);
            notificationTime = notificationTime.AddDays(3);
            ScheduleLocalNotification((int)(notificationTime - now).TotalSeconds, GlobalConstants.NotificationVisibilityD3);
        }

        /// <summary>
        /// Cancelling first means the previous schedule is replaced rather than added to.
        /// </summary>
        public void ResetAllLocalNotifications()
        {
            CancelAllScheduledLocalNotifications();
            ScheduleAllLocalNotifications();
        }

        public void ScheduleLocalNotification(int seconds, string notificationText)
        {
            LocalNotifications.Schedule(seconds, notificationText);
        }

        public void CancelAllScheduledLocalNotifications()
        {
            LocalNotifications.CancelAll();
        }

        /// <summary>
        /// A candidate notification: its delay in seconds from scheduling and the text to show.
        /// </summary>
        private class LocalNotificationInfo
        {
            public int Seconds;
            public string Text;

            public LocalNotificationInfo(int seconds, string text)
            {
                Seconds = seconds;
                Text = text;
            }
        }
    }
}
