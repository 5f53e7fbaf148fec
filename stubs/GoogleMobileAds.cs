// Stand-in for the mobile ads plugin (GoogleMobileAds.Api): banner and interstitial that print.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdSize
	{
		public static readonly AdSize MediumRectangle = new AdSize();
	}

	public enum AdPosition { BottomLeft }

	public class AdRequest
	{
		public class Builder
		{
			public Builder AddTestDevice(string deviceId) { return this; }
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs {}

	public class BannerView
	{
		public BannerView(string adUnitId, AdSize adSize, AdPosition position) {}
		public void LoadAd(AdRequest request) {}
		public void Show() { Debug.Log("Banner shown"); }
		public void Hide() { Debug.Log("Banner hidden"); }
	}

	public class InterstitialAd
	{
		bool mLoaded;
		public event EventHandler<EventArgs> AdClosed;
		// Never raised: this stand-in always loads.
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public InterstitialAd(string adUnitId) {}
		public void LoadAd(AdRequest request) { mLoaded = true; }
		public bool IsLoaded() { return mLoaded; }
		public void Show()
		{
			Debug.Log("Interstitial shown");
			mLoaded = false;
			// Closes at once, inside Show; the real ad closes only when dismissed.
			if (AdClosed != null) AdClosed(this, EventArgs.Empty);
		}
		public void Destroy() { mLoaded = false; }
	}
}
