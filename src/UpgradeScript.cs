/*
 * Runs the upgrade screen for the selected car and map: it shows the map's best distance, spawns
 * the car as a preview, and builds one card per upgrade item with its level and next price.
 * Clicking a card records its index and opens a popup; confirming either deducts coins and raises
 * the level through DBHandler or opens the coin shop when the balance is short, then refreshes
 * that card. The balance text follows DBHandler, including after shop purchases announced through
 * NotificationCenter, and the observer is removed before either scene change.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SimpleJSON;

public class UpgradeScript : MonoBehaviour {

	public GameObject shopPanelPrefab;
	public GameObject upgradeItemPrefab;
	public GameObject scrollContent;

	public GameObject upgradePop;
	public GameObject upgradeConfirmBtnGameObject;

	public Text mapTitleText;

	public Text upgradeTitleText;
	public Text upgradeDescriptionText;
	public Text upgradePriceMarginText;
	public Text upgradePriceText;
	public Text upgradeConfirmText;
	
	/// <summary>
	/// Index of the last clicked card; OnUpgradeBtnClicked uses it both as the position in
	/// GetUpgradeItems and as the child index under scrollContent, so both orders must match.
	/// </summary>
	private int mLastClickedItemIndex;

	private Text mBalanceText;
	
	// Use this for initialization
	void Awake()
	{
		//clear first
		foreach (Transform child in scrollContent.transform)
		{
			// Removes any cards already in the content so only the cards built in Start remain.
			Destroy(child.gameObject);
		}

		this.mBalanceText = GameObject.Find("Balance").GetComponent<Text>();

		// Paired with RemoveObserver in OnPlay and OnBack, the two exits that load another scene.
		NotificationCenter.DefaultCenter.AddObserver(this, "OnPurchaseDoneNotifycation");
	}

	void Start () {
		
		//map title
		string tMapName = MapsConfigLoader.instance.GetMapNameByKey(RamData.selectedMapKey);
		int tBest = DBHandler.instance.GetBestForMap(RamData.selectedMapKey);
		this.mapTitleText.text = string.Format("{0} - best:{1}m",tMapName, tBest);

		GameObject  tCar = CarsConfigLoader.instance.LoadCar(RamData.selectedCarKey);

		// Transform.Find with a plain name searches direct children, so "CarBody" must sit
		// directly under the object LoadCar returns.
		Rigidbody tRigidbody = tCar.transform.Find("CarBody").rigidbody;
		tRigidbody.constraints |= RigidbodyConstraints.FreezePositionX;

		this.upgradePop.SetActive(false);

		//balance
		int tBalance = DBHandler.instance.GetCoinCount();
		this.mBalanceText.text = tBalance.ToString();
		
		string tCarKey = RamData.CARS[RamData.selectedCarIndex];
		List<string> tUpgradeItems = CarsConfigLoader.instance.GetUpgradeItems(tCarKey);
		
		Dictionary<string, int> tCarInfo = DBHandler.instance.GetCarInfo(tCarKey);
		
		RectTransform tContent = this.scrollContent.GetComponent<RectTransform>();
		// Width fits all cards at 240 each plus a 10 margin, matching positions 10 + 240 * i
		// below; 3 items give width 730 and cards at 10, 250 and 490.
		tContent.sizeDelta = new Vector2(tUpgradeItems.Count*240 + 10,0);
		//process buttons
		for(int i = 0 ; i < tUpgradeItems.Count; i++)
		{
			string tItem = tUpgradeItems[i];
		
			GameObject tButtonGameObject =  Instantiate(this.upgradeItemPrefab,Vector3.zero,Quaternion.identity) as GameObject;
		
			Vector2 pos = new Vector2(10 + 240 * i, 0);
		
			RectTransform tButtonRectTransform = tButtonGameObject.GetComponent<RectTransform>();
			tButtonRectTransform.SetParent(this.scrollContent.transform,false);
			tButtonRectTransform.anchoredPosition = pos;
		
			Button tButton = tButtonGameObject.GetComponent<Button>();
		
			//texts
			Text[] tTexts = tButtonGameObject.GetComponentsInChildren<Text>();

			//thumbnail
			Transform imageTrans = tButtonGameObject.gameObject.transform.Find(tItem);
			// The card prefab holds one image per item, named after the item; only the matching
			// one is switched on.
			imageTrans.gameObject.SetActive(true);
			for (int j = 0; j < tTexts.Length; j++) {

				if(tTexts[j].gameObject.name == "title")
				{
					tTexts[j].text = tUpgradeItems[i];
				}
				else if(tTexts[j].gameObject.name == "level")
				{
					// Shows the saved level over the level count, for example levels: 2/5.
					tTexts[j].text = "levels: "+tCarInfo[tItem] + "/"+CarsConfigLoader.instance.GetMaxForUpgradeItem(tCarKey, tItem);
				}
				else if(tTexts[j].gameObject.name == "price")
				{
					// No price is shown once the saved level reaches the number of level entries.
					if(tCarInfo[tItem] >= CarsConfigLoader.instance.GetMaxForUpgradeItem(tCarKey, tItem)){
						tTexts[j].text = string.Empty;
					}else
					{
						tTexts[j].text = (CarsConfigLoader.instance.GetNextPriceForUpgradeItem(tCarKey, tItem,tCarInfo[tItem])).ToString();
					}
				}
			}


			// tButton is declared inside the loop body, so each listener captures its own button.
			tButton.onClick.AddListener(delegate() {

				this.OnItemClicked(tButton);
				
			});
		
		}
	}
	
	// Update is called once per frame
	void Update () {

	}

	void OnDisable()
	{
	}
	
	
	public void OnPlay () {

		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnPurchaseDoneNotifycation");

		UIAudioManager.instance.PlayButtonSound();
		UIAudioManager.instance.PlayInGameMusic();
		Application.LoadLevel("GameScene");

	}
	
	public void OnItemClicked(Button sender) {

		UIAudioManager.instance.PlayButtonSound();

		// Get all the buttons attached to the upgrade items
		Button[] buttons = this.scrollContent.GetComponentsInChildren<Button>();
		
		// Get the item that has been clicked
		for (int i = 0; i < buttons.Length; i++) {
			// The loop index equals the card index because cards are added to scrollContent in
			// item order; any Button nested inside the card prefab would shift these indexes.
			if (sender ==  buttons[i]) {
				
				this.mLastClickedItemIndex = i;

				string tCarKey = RamData.CARS[RamData.selectedCarIndex];
				List<string> tUpgradeItems = CarsConfigLoader.instance.GetUpgradeItems(tCarKey);
				
				Dictionary<string, int> tCarInfo = DBHandler.instance.GetCarInfo(tCarKey);
				
				string tItem = tUpgradeItems[i];
				
				bool tIsMax = tCarInfo[tItem] >= CarsConfigLoader.instance.GetMaxForUpgradeItem(tCarKey, tItem);

				this.upgradePop.SetActive(true);
				
				this.upgradeTitleText.text = "Upgrade "+ tItem;
				
				if(tIsMax)
				{
					this.upgradeConfirmBtnGameObject.SetActive(false);	

					this.upgradeDescriptionText.text = "You have already upgraded this to the maximum \nlevel available.";
					
					this.upgradePriceText.text = string.Empty;
					this.upgradePriceMarginText.text = string.Empty;
				}else
				{
					this.upgradeConfirmBtnGameObject.SetActive(true);

					this.upgradeDescriptionText.text = RamData.ITEMS_DESCRIPTION[tItem];
					
					int tNextPrice = CarsConfigLoader.instance.GetNextPriceForUpgradeItem(tCarKey, tItem,tCarInfo[tItem]);
					
					int tBanlance = DBHandler.instance.GetCoinCount();
					
					// Positive means the balance is short: price 700 with 500 coins gives 200, and
					// the confirm button reads Get Coins.
					int tNeedMoreCoin = tNextPrice - tBanlance;
					
					this.upgradePriceText.text = string.Format("Upgrade cost: {0} coins",tNextPrice);
					
					if(tNeedMoreCoin > 0)
					{
						this.upgradePriceMarginText.text = string.Format("You need {0} more coins",tNeedMoreCoin);
						this.upgradeConfirmText.text = "Get Coins";
					}else
					{
						this.upgradePriceMarginText.text = string.Empty;
						this.upgradeConfirmText.text = "Upgrade";
					}
				}

				break;
			}
		}
		
		
	}

	public void OnUpgradeBtnClicked()
	{
		UIAudioManager.instance.PlayButtonSound();

		string tCarKey = RamData.CARS[RamData.selectedCarIndex];
		Dictionary<string, int> tCarInfo = DBHandler.instance.GetCarInfo(tCarKey);
		List<string> tUpgradeItems = CarsConfigLoader.instance.GetUpgradeItems(tCarKey);

		// Items and levels are read again rather than kept from OnItemClicked, so the decision
		// uses current saved data.
		string tItem = tUpgradeItems[this.mLastClickedItemIndex];

		bool tIsMax = tCarInfo[tItem] >= CarsConfigLoader.instance.GetMaxForUpgradeItem(tCarKey, tItem);
		
		this.upgradePop.SetActive(false);
		
		if(!tIsMax)
		{
			int tNextPrice = CarsConfigLoader.instance.GetNextPriceForUpgradeItem(tCarKey, tItem,tCarInfo[tItem]);
			
			int tBanlance = DBHandler.instance.GetCoinCount();
			
			int tNeedMoreCoin = tNextPrice - tBanlance;
			
			if(tNeedMoreCoin > 0)
			{
				// A short balance opens the coin shop instead of upgrading, parented under this
				// screen.
				GameObject  tPanel = Instantiate(this.shopPanelPrefab,Vector3.zero,Quaternion.identity) as GameObject;
				RectTransform tPanelTransform = tPanel.GetComponent<RectTransform>();
				tPanelTransform.SetParent(transform, false);
				
			
			}else
			{
                UIAudioManager.instance.PlayPurchaseSound();
				// AddCoin returns the new balance, which is shown directly.
				tBanlance = DBHandler.instance.AddCoin(-tNextPrice);
				DBHandler.instance.UpgradeCar(tCarKey, tItem);
				
				this.mBalanceText.text = tBanlance.ToString();
			}
		}
		
		//update new car info
		tCarInfo = DBHandler.instance.GetCarInfo(tCarKey);
		
		// Only the clicked card is refreshed, and only its direct children are searched, so its
		// level and price Texts must sit directly under the card, unlike Start, which searches at
		// any depth.
		foreach (Transform child in this.scrollContent.transform.GetChild(this.mLastClickedItemIndex))
		{
			if(child.gameObject.name == "level")
			{
				child.gameObject.GetComponent<Text>().text = "levels: "+ tCarInfo[tItem] + "/"+CarsConfigLoader.instance.GetMaxForUpgradeItem(tCarKey, tItem);

			}else if(child.gameObject.name == "price")
			{	
				if(tCarInfo[tItem] >= CarsConfigLoader.instance.GetMaxForUpgradeItem(tCarKey, tItem)){
					child.gameObject.GetComponent<Text>().text = string.Empty;
				}else
				{
					Text tPriceText = child.gameObject.GetComponent<Text>();
					
					int nextPrice = CarsConfigLoader.instance.GetNextPriceForUpgradeItem(tCarKey, tItem,tCarInfo[tItem]);
					
					tPriceText.text = nextPrice.ToString();
				}
			}
		}
		
	}
	
	public void OnUpgradeBtnCancelClicked()
	{
		UIAudioManager.instance.PlayButtonSound();

		this.upgradePop.SetActive(false);
	}
	
	public void OnBack()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnPurchaseDoneNotifycation");

		UIAudioManager.instance.PlayButtonSound();

		Application.LoadLevel("SelectCarScene");
	}
	
	//get coins click handler
	public void OnBuyCoinClicked()
	{
		UIAudioManager.instance.PlayButtonSound();

		GameObject  tPanel = Instantiate(this.shopPanelPrefab,Vector3.zero,Quaternion.identity) as GameObject;
		RectTransform tPanelTransform = tPanel.GetComponent<RectTransform>();
		tPanelTransform.SetParent(transform, false);
	}


	/// <summary>
	/// Called through NotificationCenter after a shop purchase so the shown balance matches
	/// DBHandler.
	/// </summary>
	private void OnPurchaseDoneNotifycation()
	{
		int tBalance = DBHandler.instance.GetCoinCount();
		this.mBalanceText.text = tBalance.ToString();
	}
}
