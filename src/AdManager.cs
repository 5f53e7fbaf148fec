/*
 * Keeps one ad object alive across scenes that loads a banner and an interstitial on start and
 * shows them when asked. Both show calls do nothing while DBHandler.instance.iap is true. Whenever
 * the interstitial closes, fails to load or is found unloaded at show time, it is destroyed and a
 * new one is requested, so mInterstitial holds the latest request.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;

public class AdManager : MonoBehaviour {
	
	public static AdManager instance = null;
	private InterstitialAd mInterstitial;
	private BannerView mBannerView;
	/// <summary>
	/// Starts far in the past so the first interstitial passes the 120-second gap check: at 5 s, 5
	/// - (-1000) = 1005.
	/// </summary>
	private int mLastInterstitialTime = -1000;
	// Use this for initialization
	
	
	void Awake () {
		
		if (instance == null) {
			instance = this;
		} else if (instance != this) {
			Destroy(this.gameObject);    
	    }
		
    	// Sets this to not be destroyed when reloading scene
    	DontDestroyOnLoad(this.gameObject);
		
		
	}
	
	void Start () {
		
		this.RequestInterstitial ();
		this.RequestBanner ();

	}

    private void RequestBanner()
    {
        string adUnitId = "YOUR_BANNER_AD_UNIT_ID";

		// Create a 300x250 banner at the bottom of the screen.
        mBannerView = new BannerView(adUnitId, AdSize.MediumRectangle, AdPosition.BottomLeft);
		AdRequest tRequest = new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build();
		mBannerView.LoadAd(tRequest);
        // Loaded hidden; it appears only through ShowBanner.
        mBannerView.Hide();
    }

    public void ShowBanner()
    {
        if (DBHandler.instance.iap)
        {
            return;
        }
        this.mBannerView.Show();
    }

    public void HideBanner()
    {
        this.mBannerView.Hide();
    }

    void RequestInterstitial()
	{
		string adUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
        this.mInterstitial = new InterstitialAd(adUnitId);
        AdRequest request = new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID").Build();
        this.mInterstitial.LoadAd(request);
        // Handlers go on each new InterstitialAd, because the previous one is destroyed before
        // every re-request.
        this.mInterstitial.AdClosed += HandleAdClosed;
        this.mInterstitial.AdFailedToLoad += HandleAdFailedToLoad;
	}
    public void ShowAD()
    {
        if (DBHandler.instance.iap)
        {
            return;
        }
        if (this.mInterstitial.IsLoaded())
        {
		    // realtimeSinceStartup keeps counting while Time.timeScale is 0, so paused time also
		    // counts toward the 120-second gap between interstitials.
		    int tTime = (int)(Time.realtimeSinceStartup);
		
	        if(tTime - this.mLastInterstitialTime >= 120){
				this.mInterstitial.Show();
	            this.mLastInterstitialTime = tTime;
	        }

        }else
        {
            this.mInterstitial.Destroy();
            this.RequestInterstitial();
        }
    }

	public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
		Debug.Log("HandleAdFailedToLoad");
		this.mInterstitial.Destroy();
		this.RequestInterstitial ();
    }
	public void HandleAdClosed(object sender, EventArgs args)
    {
        Debug.Log("HandleAdClosed");
        this.mInterstitial.Destroy();
		this.RequestInterstitial ();
    }
}
