// Stands in for UTNotifications (push notification plug-in): registration with a push service that hands out an id.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
	public class ReceivedNotification
	{
	}

	/// <summary>Initialize registers the device: the id it makes is reported through OnSendRegistrationId on the next frame.</summary>
	public class Manager
	{
		const string Provider = "GooglePlay";

		public delegate void OnNotificationsReceivedHandler(IList<ReceivedNotification> receivedNotifications);
		public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);

		static Manager _instance;
		readonly string _registrationId = Guid.NewGuid().ToString("N");
		bool _due;

		public event OnNotificationsReceivedHandler OnNotificationsReceived;
		public event OnSendRegistrationIdHandler OnSendRegistrationId;

		public static Manager Instance => _instance ?? (_instance = new Manager());

		public bool Initialize(bool willHandleReceivedNotifications, int startId, bool incrementalId)
		{
			_due = true;
			return true;
		}

		static void HostUpdateStep()
		{
			if (_instance == null || !_instance._due)
				return;
			_instance._due = false;
			_instance.OnSendRegistrationId?.Invoke(Provider, _instance._registrationId);
		}

		static void HostReset()
		{
			_instance = null;
		}
	}
}
