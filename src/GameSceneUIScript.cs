/*
 * Drives the in-game HUD and menu panels. GameControllerScript pushes distance, coins, fuel, pedal
 * state and bonus messages in, and Update hides each timed message when its countdown runs out.
 * Pause, exit, restart and continue buttons change Time.timeScale, save through the controller
 * where needed, load scenes and show or hide ad banners.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GameSceneUIScript : MonoBehaviour {
	
	public GameObject pausePanel;
	public GameObject failedPanel;
	public GameObject exitPanel;
	public GameObject distanceGameObject;
	public GameObject coinGameObject;
	public GameObject fuelBarGameObject;
	public GameObject airBonusGameObject;
	public GameObject flipBonusGameObject;
	public GameObject targetTipGameObject;
	public GameObject targetBonusTipGameObject;
	public GameObject screenShotGameObject;
	public GameObject screenShotContainerGameObject;
	public GameObject brakeGameObject;
	public GameObject brakePressedGameObject;
	public GameObject throttleGameObject;
	public GameObject throttlePressedGameObject;
	public GameObject summarizeGameObject;
	public Image lowFuelImage;
	private GameControllerScript mGameControllerScript;
	
	private Text mDistanceText;
	private Text mCoinText;
	private Image mFuelBarImage;
	private Text mAirBonusText;
	private Text mTargetTipText;
	private Text mTargetBonusTipText;
	private RawImage mScreenShotImage;
	private Text mSummarizeText;
	
	private RectTransform mScreenShotContainer;
	/// <summary>
	/// Seconds each timed message has left on screen; the Show methods set them and Update counts
	/// them down.
	/// </summary>
	private float mShowAirBonusTime;
	private float mShowFlipBonusTime;
	private float mShowTargetTipTime;
	private int mTargetBonus;
	private float mShowTargetBonusTime;
	private float mTargetBonusJump;
	
	IabScript mIabScript;
	// Use this for initialization
	void Start () {
		// Finds the controller by object name, so the scene needs an object called GameController.
		mGameControllerScript = GameObject.Find("GameController").GetComponent<GameControllerScript>();
		pausePanel.SetActive(false);
		exitPanel.SetActive(false);
		failedPanel.SetActive(false);
		airBonusGameObject.SetActive(false);
		targetTipGameObject.SetActive(false);
		targetBonusTipGameObject.SetActive(false);
		
		mDistanceText = distanceGameObject.GetComponent<Text>();
		mCoinText = coinGameObject.GetComponent<Text>();
		mFuelBarImage = fuelBarGameObject.GetComponent<Image>();
		mAirBonusText = airBonusGameObject.GetComponent<Text>();
		mTargetTipText = targetTipGameObject.GetComponent<Text>();
		mTargetBonusTipText = targetBonusTipGameObject.GetComponent<Text>();
		mScreenShotImage = screenShotGameObject.GetComponent<RawImage>();
		mScreenShotContainer = screenShotContainerGameObject.GetComponent<RectTransform>();
		mSummarizeText = summarizeGameObject.GetComponent<Text>();
		
		mIabScript = GetComponent<IabScript>();
	}
	
	// Update is called once per frame
	void Update () {
		// Each timed message stays active while its countdown is above zero and is switched off
		// once it runs out.
		if(mShowAirBonusTime > 0){
			airBonusGameObject.SetActive(true);
			mShowAirBonusTime -= Time.deltaTime;
		}else{
			airBonusGameObject.SetActive(false);
		}
		
		if(mShowFlipBonusTime > 0){
			flipBonusGameObject.SetActive(true);
			mShowFlipBonusTime -= Time.deltaTime;
		}else{
			flipBonusGameObject.SetActive(false);
		}
		
		if(mShowTargetBonusTime > 0){
			targetBonusTipGameObject.SetActive(true);
			mShowTargetBonusTime -= Time.deltaTime;
			
			int val = mShowTargetBonusTime > 0 ? (int)(mTargetBonus - (mShowTargetBonusTime * mTargetBonusJump)) : mTargetBonus;
			mTargetBonusTipText.text = string.Format("Target Bonus: +{0} Coin",val);
		}
		
		// While the target tip shows, the target bonus message is hidden so the two never overlap.
		if(mShowTargetTipTime > 0){
			targetBonusTipGameObject.SetActive(false);
			targetTipGameObject.SetActive(true);
			mShowTargetTipTime -= Time.deltaTime;
		}else{
			targetTipGameObject.SetActive(false);
		}
		
	}
	
	public void ShowAirBonus(int airBonus){
		// Each call restarts the one-second display, so rapid air rewards keep the message up with
		// the latest total.
		mShowAirBonusTime = 1.0f;
		mAirBonusText.text = string.Format("AIR TIME \n+{0}",airBonus);
	}
	
	public void ShowFlipBonus(){
		mShowFlipBonusTime = 1.0f;
	}
	
	public void ShowTargetTip(int targetDistance){
		mShowTargetTipTime = 2.5f;
		mTargetTipText.text = string.Format("Target: Reach {0}m",targetDistance);
	}
	
	/// <summary>
	/// No timer is set here; the message stays until the target tip hides it.
	/// </summary>
	public void ShowRewardTargetBonus(int value){
		targetBonusTipGameObject.SetActive(true);
		mTargetBonusTipText.text = string.Format("Target Bonus: +{0} Coin",value);
	}
	
	public void ShowNextTarget(int targetDistance){
		// The tip appears one second later, and showing it hides the bonus message.
		StartCoroutine(DelayShowTargetTip(targetDistance));
	}
	
	IEnumerator DelayShowTargetTip(int targetDistance){
		yield return new WaitForSeconds(1);
		ShowTargetTip(targetDistance);
	}
	
	public void ShowDistance(int distance, int target, int bestDistance){
		mDistanceText.text = string.Format ("{0}m/{1}m(best:{2}m)", distance, target, bestDistance);
	}
	
	/// <summary>
	/// The bar fades from green to yellow over the top half and from yellow to red over the bottom:
	/// at 75% red is 0.5 and green 1, at 25% red is 1 and green 0.5. max must be nonzero.
	/// </summary>
	public void ShowFuel(float current, float max){
		float rate = current / max;
		if(rate >= 0.5f){
			float g = 1;
			float r = (1-rate) / 0.5f;
			mFuelBarImage.color = new Vector4(r, g, 0f, 1f);
		}else{
			float r = 1;
			float g = rate / 0.5f;
			mFuelBarImage.color = new Vector4(r, g, 0f, 1f);
		}
		mFuelBarImage.fillAmount = rate;
	}
	
	/// <summary>
	/// Positive input shows the throttle pressed, negative shows the brake pressed, and zero shows
	/// both released.
	/// </summary>
	public void ShowOperation(float value){
		if(value > 0){
			brakeGameObject.SetActive(true);
			brakePressedGameObject.SetActive(false);
			
			throttleGameObject.SetActive(false);
			throttlePressedGameObject.SetActive(true);
		}else if(value < 0){
			brakeGameObject.SetActive(false);
			brakePressedGameObject.SetActive(true);
			
			throttleGameObject.SetActive(true);
			throttlePressedGameObject.SetActive(false);
		}else{
			brakeGameObject.SetActive(true);
			brakePressedGameObject.SetActive(false);
			
			throttleGameObject.SetActive(true);
			throttlePressedGameObject.SetActive(false);
		}
		
	}
	
	public void ShowCoinValue(int value){
		mCoinText.text = value.ToString();
	}
	
	public void ShowFailedPanel(int collectedCoin, int distance, int airCount, int flipCount){
		failedPanel.SetActive(true);
		UIAudioManager.instance.PlayCameraSound();
		
		// The summary lists distance, coins, air count and flip count, in that order.
		mSummarizeText.text = string.Format("Distance: {0}m \n\n+{1} COINS \n\n{2} x AIR TIME \n\n{3} x FLIP", 
			distance, collectedCoin, airCount, flipCount);
		
		AdManager.instance.ShowBanner();
	}
	
	public void onPauseBtnClicked(){
		UIAudioManager.instance.PlayButtonSound();
		pausePanel.SetActive(true);
		// Freezing scaled time stops the controller's fuel drain and physics steps until resume.
		Time.timeScale = 0;
		AdManager.instance.ShowBanner();
	}
	
	public void OnExitBtnClicked(){
		UIAudioManager.instance.PlayButtonSound();
		exitPanel.SetActive(true);
		
		AdManager.instance.HideBanner();
	}
	
	public void OnExitConfirmBtnClicked(){
		UIAudioManager.instance.PlayButtonSound();
		UIAudioManager.instance.PlayInterfaceMusic();
		// timeScale is restored before leaving because it persists across scene loads; saving
		// first keeps this run's coins and distance.
		Time.timeScale = 1;
		mGameControllerScript.saveData();
		Application.LoadLevel("UpgradeScene");
		AdManager.instance.ShowAD();
		AdManager.instance.HideBanner();
	}
	
	public void OnExitCancelBtnClicked(){
		UIAudioManager.instance.PlayButtonSound();
		exitPanel.SetActive(false);
	}
	
	public void OnContinueBtnClicked(){
		UIAudioManager.instance.PlayButtonSound();
		UIAudioManager.instance.PlayInterfaceMusic();
		// Unlike exit, no save is made; the controller's failure coroutines save before the failed
		// panel appears.
		Time.timeScale = 1;
		Application.LoadLevel("UpgradeScene");
		AdManager.instance.ShowAD();
		AdManager.instance.HideBanner();
	}
	
	public void OnTestModeBtnClicked(){
		RamData.testMode = !RamData.testMode;
	}
	
	public void OnFPSBtnClicked(){
		RamData.showFPS = !RamData.showFPS;
	}
	
	public void OnRestartBtnClicked(){
		UIAudioManager.instance.PlayButtonSound();
		// Reloading does not reset timeScale here; the controller's Start sets it back to 1.
		mGameControllerScript.saveData();
		Application.LoadLevel(Application.loadedLevelName);
		AdManager.instance.HideBanner();
	}
	
	public void OnResumeBtnClicked(){
		UIAudioManager.instance.PlayButtonSound();
		pausePanel.SetActive(false);
		Time.timeScale = 1;
		AdManager.instance.HideBanner();
	}
	
	public void SetSnapshot(Texture tex) {
		mScreenShotImage.texture = tex;
	}
}
