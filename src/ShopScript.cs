/*
 * Runs the shop screen. The close button plays a click and destroys the screen. Each pack button
 * starts a purchase chosen by its position among the panel's buttons. A rate button, shown only
 * until the player has rated, may grant a coin bonus.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ShopScript : MonoBehaviour {
	public Button returnBtn;
	public GameObject packsPanel;
	public GameObject rateBtnGameObject;
	public Text rateBonusText;
	IabScript mIabScript;

	// Use this for initialization
	void Awake () {
		mIabScript = GameObject.Find("OpenIABEventManager").GetComponent<IabScript>();

		returnBtn.onClick.AddListener(()=>{
			OnReturn();
		});
		Button[] btns = packsPanel.GetComponentsInChildren<Button>();
		for(int i = 0; i< btns.Length;i++){
			// Copying into pack gives each listener its own button instead of sharing the loop
			// counter.
			Button pack = btns[i];
			pack.onClick.AddListener(()=>{
				OnPurchase(pack);
			});
		}

		rateBtnGameObject.SetActive(!DBHandler.instance.rated);
		if(!RamData.bonus4Rate){
			rateBonusText.text = string.Empty;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnReturn(){
		UIAudioManager.instance.PlayButtonSound();
		Destroy(this.gameObject);
	}

	void OnPurchase(Button sender){
		UIAudioManager.instance.PlayButtonSound();
		// The purchase index is the sender's position in this child-button list, so reordering
		// buttons under the panel changes which pack each one buys.
		Button[] btns = packsPanel.GetComponentsInChildren<Button>();
		for(int i = 0; i< btns.Length;i++){
			if(sender == btns[i]){
				mIabScript.Purchase(i);
				break;
			}
		}
	}

	public void RateApp(){
		UIAudioManager.instance.PlayButtonSound();
		if(!DBHandler.instance.rated){
			if(RamData.bonus4Rate)
				DBHandler.instance.AddCoin(5000);
			NotificationCenter.DefaultCenter.PostNotification(this, "OnPurchaseDoneNotifycation");
			DBHandler.instance.rated = true;
			Application.OpenURL("market://details?id=com.example.racing");
			rateBtnGameObject.SetActive(false);
		}
	}



}
