using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Observers by notification name. PostNotification sends the name as a message, with no
/// argument, to each observer that is not destroyed.
/// </summary>
public class NotificationCenter {

	private static NotificationCenter mDefaultCenter = new NotificationCenter();

	public static NotificationCenter DefaultCenter {
		get {
			return mDefaultCenter;
		}
	}

	private Dictionary<string, List<Component>> mObservers = new Dictionary<string, List<Component>>();

	public void AddObserver(Component observer, string name) {
		if (!mObservers.ContainsKey(name)) {
			mObservers[name] = new List<Component>();
		}
		mObservers[name].Add(observer);
	}

	public void RemoveObserver(Component observer, string name) {
		if (mObservers.ContainsKey(name)) {
			mObservers[name].Remove(observer);
		}
	}

	public void PostNotification(Component sender, string name) {
		if (!mObservers.ContainsKey(name)) {
			return;
		}
		foreach (Component tObserver in mObservers[name].ToArray()) {
			if (tObserver != null) {
				tObserver.SendMessage(name, null, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
