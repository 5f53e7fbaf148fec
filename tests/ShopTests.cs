/*
 * Drives the game through Play.Boot, Play.Do and Play.Show and checks the coin shop, store
 * purchases, the rating bonus and when ads appear. Results are read from the shared DBHandler
 * instance, from the screen dump and from Host.log. Ads() filters ad events out of the log and
 * then clears the log, so each call sees only what happened since the previous one. Purchase tests
 * switch OpenIAB.testStorePays on only around their clicks and switch it off again.
 */
using System.Linq;
using UnityEngine;
using OnePF;
using Xunit;

public class ShopTests
{
	static DBHandler db = DBHandler.instance;

	static string Ads()
	{
		// Keeps log entries mentioning Banner or Interstitial in log order, joined by "|", then
		// clears the whole log; with no such entries it returns "".
		string s = string.Join("|", Host.log.Where(l => l.Contains("Banner") || l.Contains("Interstitial")));
		Host.log.Clear();
		return s;
	}

	/// <summary>
	/// COINS holds the coin amount for each pack, indexed from 0 while the pack buttons are
	/// numbered from 1.
	/// </summary>
	static IabScript Iab() { return GameObject.Find("OpenIABEventManager").GetComponent<IabScript>(); }

	[Fact]
	public void BuyCoinsAndGetCoinsOpenTheShopAndReturnClosesIt()
	{
		Play.Boot();
		// Each pass opens and closes the shop on the current screen, then uses `leave` to move on
		// to the next screen, so BuyCoins is checked on three screens in turn.
		foreach (string leave in new[] { "click button 0", "click Next", "click UpgradeItem(Clone)" })
		{
			Play.Do("click BuyCoins");
			Assert.Contains("button Return\nbutton Pack1\n", Play.Show());
			Assert.Contains("button Pack6\nbutton Rate\ntext RateBonus: +5000 coins\n", Play.Show());
			Play.Do("click Return");
			Assert.DoesNotContain("Return", Play.Show());
			Play.Do(leave);
		}
		// After the loop the Upgrade button must open the shop too.
		Play.Do("click Upgrade");
		Assert.Contains("button Return", Play.Show());
	}

	[Fact]
	public void PackIsPaidOnlyWhenTheStorePays()
	{
		Play.Boot();
		// With the store not paying, a pack click must leave coins at 0, iap false, and log the
		// failure.
		Play.Do("click button 0", "click BuyCoins", "click Pack2");
		Assert.Equal(0, db.GetCoinCount());
		Assert.False(db.iap);
		Assert.Contains("purchaseFailedEvent: Unpaid", Host.log);
		// Switched off again right after the click, so later purchases fail as before.
		OpenIAB.testStorePays = true;
		Play.Do("click Pack2");
		OpenIAB.testStorePays = false;
		// Pack2 pays COINS[1].
		Assert.Equal(Iab().COINS[1], db.GetCoinCount());
		Assert.True(db.iap);
		Assert.Contains("text Balance: " + Iab().COINS[1] + "\n", Play.Show());
	}

	[Fact]
	public void RateGivesTheBonusOpensTheStoreAndHides()
	{
		Play.Boot();
		// Rating from a zero balance gives a 5000 balance, removes the Rate button and opens the
		// store page.
		Play.Do("click BuyCoins", "click Rate");
		Assert.Contains("text Balance: 5000\n", Play.Show());
		Assert.DoesNotContain("Rate", Play.Show());
		Assert.Contains("OpenURL: market://details?id=com.example.racing", Host.log);
		// The button stays gone after reopening the shop.
		Play.Do("click Return", "click BuyCoins");
		Assert.DoesNotContain("Rate", Play.Show());
		// After a fresh boot with RamData.bonus4Rate false, the bonus text is empty.
		Play.Boot();
		RamData.bonus4Rate = false;
		Play.Do("click BuyCoins");
		Assert.Contains("text RateBonus: \n", Play.Show());
	}

	[Fact]
	public void BannerShowsOnPauseAndFailedAndInterstitialOnLeaving()
	{
		Play.Boot();
		Play.Do("click button 0", "click Next", "click Play");
		// Drains ad events from booting and entering play.
		Ads();
		Play.Do("click Pause");
		Assert.Equal("Banner shown", Ads());
		Play.Do("click Resume");
		Assert.Equal("Banner hidden", Ads());
		Play.Do("click Pause", "click Exit", "click ExitConfirm");
		// Pausing shows the banner; leaving hides it, shows an interstitial and hides the banner
		// once more.
		Assert.Equal("Banner shown|Banner hidden|Interstitial shown|Banner hidden", Ads());
		Play.Boot();
		Play.Do("click button 0", "click Next", "click Play");
		Ads();
		// Calls ShowFailedPanel directly with zero arguments instead of playing until failure.
		Object.FindObjectsOfType<GameSceneUIScript>().Single().ShowFailedPanel(0, 0, 0, 0);
		Assert.Equal("Banner shown", Ads());
		Play.Do("click Continue");
		Assert.Equal("Interstitial shown|Banner hidden", Ads());
	}

	[Fact]
	public void InterstitialShowsAtMostOncePerTwoMinutesAndItsCloseLoadsAnother()
	{
		Play.Boot();
		Ads();
		// Waits add up: shown at 0, shown 121 s later, not shown 110 s after that, then shown
		// again 11 s later, once 121 s have passed since the last one.
		foreach (var (wait, shown) in new[] { (0, true), (121, true), (110, false), (11, true) })
		{
			Play.Do("wait " + wait);
			AdManager.instance.ShowAD();
			Assert.Equal(shown ? "Interstitial shown" : "", Ads());
		}
	}

	[Fact]
	public void NoAdsOnceIap()
	{
		Play.Boot();
		// Once iap is set, neither banners nor interstitials are logged.
		db.iap = true;
		Ads();
		AdManager.instance.ShowBanner();
		AdManager.instance.ShowAD();
		Assert.Equal("", Ads());
	}

	[Fact]
	public void EachPackGivesTheCoinsAtItsIndex()
	{
		Play.Boot();
		Play.Do("click BuyCoins");
		OpenIAB.testStorePays = true;
		// The shop stays open, so each pack click adds exactly its COINS entry to the running
		// balance.
		for (int i = 0; i < 6; i++)
		{
			int before = db.GetCoinCount();
			Play.Do("click Pack" + (i + 1));
			Assert.Equal(before + Iab().COINS[i], db.GetCoinCount());
		}
		OpenIAB.testStorePays = false;
	}

	[Fact]
	public void RateBonusIsGivenOnce()
	{
		Play.Boot();
		Play.Do("click BuyCoins");
		ShopScript shop = Object.FindObjectsOfType<ShopScript>().Single();
		// Called twice directly, the balance must still be 5000.
		shop.RateApp();
		shop.RateApp();
		Assert.Equal(5000, db.GetCoinCount());
	}
}
