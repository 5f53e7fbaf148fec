/*
 * Runs one driving attempt on the selected map. Start loads the chosen car and map theme,
 * registers itself as the vehicle's and driver's listener, and reads the stored best distance and
 * the map's bonus settings. Update turns the car's position into distance and target rewards,
 * drains fuel, adds up signed rotation for flip bonuses, times jumps for air bonuses, keeps the
 * air wall behind the car and checks the map's drop zones. FixedUpdate reads keyboard or touch
 * input and applies drive, brake and spin in the air. Each failure coroutine waits, then freezes
 * time, shows the summary, saves and requests a snapshot, and mGameOver lets only the first one do
 * so.
 */
using UnityEngine;
using System.Collections;

public class GameControllerScript : MonoBehaviour, IVehicleListener, IHeadBreakListener {
	private GameObject vehicleGameObject;
	public  GameObject canvasGameObject;
	public  GameObject airWallGameObject;
	public  GameObject bgGameObject;
	
	private CarAndDriverScript mCarAndDriverScript;
	private Vehicle2D mVehicleScript;
	private GameSceneUIScript mGameUIScript;
	private SnapshotScript mSnapshotScript;
	
	private float mMaxFuelValue;
	private float mCurrentFuelValue;
	
	private int mMaxDistance;
	
	private int mFlipCount;
	private int mAirCount;
	/// <summary>
	/// Accumulated angle, in degrees, at which the last flip bonus was paid; it moves in steps of
	/// 360, so each further turn pays again.
	/// </summary>
	private float mLastBonusFlipAngle;
	/// <summary>
	/// Signed running total of rotation in degrees, growing as the Euler z angle grows; it is never
	/// wrapped, so two full spins read 720.
	/// </summary>
	private float mCurrentAngle;
	private float mLastZEulerRadians;
	
	/// <summary>
	/// Seconds airborne in the current jump, the airborne time when the last reward step was paid,
	/// and the reward earned so far in that jump; all three reset on touching ground.
	/// </summary>
	private float mTotalTimeOneAir;
	private float mLastBonusTimeOneAir;
	private int mTotalRewardOneAir;
	
	private float mLastSkidTime;
	private float mSkidRemainTime;
	private float mDeathIndex;
	
	private bool mCarFirstLanded;
	
	private int mBestDistance;
	/// <summary>
	/// Distance in meters between targets; it must be positive, since Update divides by it.
	/// </summary>
	private int mBonusInterval;
	private int mTargetBonusStartValue;
	private int mTargetBonusDeltaValue;
	/// <summary>
	/// Direction, +1 or -1, in which the low-fuel warning's alpha is moving.
	/// </summary>
	private int mLowFuelParam = 1;
	private int mTargetLevel = 1;
	private bool mGameOver;
	private bool mHeadBroken;
	private int mCollectedCoin;
	
	/// <summary>
	/// Set while a failure coroutine is pending, so Update does not start another one of the same
	/// kind every frame.
	/// </summary>
	private bool mOutOilCoroutine = false;
	private bool mDropOutCoroutine = false;
	
	void Start() {
		string path = MapsConfigLoader.instance.GetThemePath(RamData.selectedMapKey);
		Texture bgTexture = Resources.Load(path + "bg") as Texture;
		bgGameObject.renderer.material.mainTexture = bgTexture;
		
		// Restores normal speed, since a pause or failure leaves timeScale at zero and that value
		// carries across scene loads.
		Time.timeScale = 1;
		
		GameObject car = CarsConfigLoader.instance.LoadCar(RamData.CARS[RamData.selectedCarIndex]);
		
		mCarAndDriverScript = car.GetComponent<CarAndDriverScript>();
		vehicleGameObject = mCarAndDriverScript.vehicleGameObject;
		mVehicleScript = vehicleGameObject.GetComponent<Vehicle2D>();
		// The controller registers as listener, so coin and oil trigger hits reach
		// OnVehicleEnterTrigger and the driver's head hit reaches OnHeadBreak.
		mVehicleScript.vehicleListener = this;
		mGameUIScript = canvasGameObject.GetComponent<GameSceneUIScript>();
		
		mCarAndDriverScript.headBreakListener = this;
		
		mSnapshotScript = GameObject.Find("SnapshotCamera").GetComponent<SnapshotScript>();
		mSnapshotScript.target = vehicleGameObject;
		
		if(RamData.selectedMapKey == "darknight"){
			Debug.Log("selectedMapKey night");
			RenderSettings.ambientLight = new Vector4(0.15f,0.15f,0.15f,1f);
			GameObject.Find("Light").SetActive(false);
			mCarAndDriverScript.TurnLightOn();
		}else{
			RenderSettings.ambientLight = new Vector4(0.92f,0.92f,0.92f,1f);
		}
			
		Camera.main.gameObject.GetComponent<SmoothCamera>().target = vehicleGameObject.transform;
		
		// Fuel is measured in seconds of driving, because Update subtracts frame time; a max of 60
		// lasts one minute without refills.
		mCurrentFuelValue = mMaxFuelValue = mVehicleScript.maxFuelValue;
		
		mMaxDistance = 0;
	    
	    // Seeds the previous rotation so the first frame adds no spurious angle.
	    mLastZEulerRadians = Mathf.Deg2Rad * vehicleGameObject.rigidbody.rotation.eulerAngles.z;
		
		mTotalTimeOneAir = 0;
		mLastBonusTimeOneAir = 0;
		mTotalRewardOneAir = 0;
		mHeadBroken = false;
		
		mCarFirstLanded = false;
		
		mBestDistance = DBHandler.instance.GetBestForMap(RamData.selectedMapKey);
		mBonusInterval = MapsConfigLoader.instance.GetDistanceBonusInterval(RamData.selectedMapKey);
		mTargetBonusStartValue = MapsConfigLoader.instance.GetBonusStartValue(RamData.selectedMapKey);
		mTargetBonusDeltaValue = MapsConfigLoader.instance.GetBonusDeltaValue(RamData.selectedMapKey);
	}
	
	void Update() {
		if(mHeadBroken == true){
			return;
		}
		
		// The target tip waits until a wheel first touches ground. The first target is the next
		// interval above the stored best: best 250 with interval 100 gives level 3 and a 300 m
		// target.
		if(mCarFirstLanded == false && mVehicleScript.parts.HasAnyWheelLandedBefore()){
			mTargetLevel = mBestDistance / mBonusInterval + 1;
			mGameUIScript.ShowTargetTip(mBonusInterval*mTargetLevel);
			mCarFirstLanded = true;
		}
		
		//Show Score
		float metersPerUnit = 2;
		// Two meters per world unit, so an x of 12.4 gives 24 m. Only the furthest distance
		// counts, so driving backwards does not lower it.
		int distance = (int)(vehicleGameObject.transform.position.x * metersPerUnit);
		mMaxDistance = (mMaxDistance < distance) ? distance : mMaxDistance;
		mBestDistance = Mathf.Max(mMaxDistance, mBestDistance);
		mGameUIScript.ShowDistance(mMaxDistance, mBonusInterval * mTargetLevel, mBestDistance);
		
		//Target Bonus
		if(mMaxDistance/mBonusInterval >= mTargetLevel){
			int reward = mTargetBonusStartValue + mTargetBonusDeltaValue * (mTargetLevel-1);
			mTargetLevel = mMaxDistance/mBonusInterval + 1;
			// Coins are added only when the count-up finishes, one second later.
			StartCoroutine(ShowTargetBonusJump(reward, 1, 30, 1.0f, mBonusInterval * mTargetLevel)); 
		}
		
		//Deal with Oil
		mCurrentFuelValue -= Time.deltaTime;
		// Fuel bar shows the current fuel against the car's max.
		mGameUIScript.ShowFuel(mCurrentFuelValue, mMaxFuelValue);
		
		// Running dry does not end the run at once; the coroutine waits three seconds, so an oil
		// pickup can still save it.
		if(mCurrentFuelValue < 0 && mOutOilCoroutine == false)
		{
			StartCoroutine(ShowFailedForOutOil());
		}
		
		// Under ten seconds of fuel the warning image pulses, with alpha moving at two per second
		// and reversing whenever it reaches 0 or 1.
		if(mCurrentFuelValue <= 10)
		{
			Color col = mGameUIScript.lowFuelImage.color;
			if(col.a <= 0 || col.a >= 1){
				mLowFuelParam *= -1;
			}
			col.a += Time.deltaTime * mLowFuelParam * 2;
			mGameUIScript.lowFuelImage.color = col;
		}
		else
		{
			// With enough fuel the warning is hidden and its direction is reset.
			Color col = mGameUIScript.lowFuelImage.color;
			col.a = 0;
			mLowFuelParam = 1;
			mGameUIScript.lowFuelImage.color = col;
		}
		
		//Record Rotation
		float currentZEulerRadians = Mathf.Deg2Rad * vehicleGameObject.rigidbody.rotation.eulerAngles.z;
		// Angles are compared as unit vectors so the 360 wrap is handled: going from 350 to 10
		// degrees adds +20, not -340. The cross product's z supplies the sign of the turn.
		Vector2 lastRotation = new Vector2(Mathf.Cos(mLastZEulerRadians), Mathf.Sin(mLastZEulerRadians));
		Vector2 currentRotation = new Vector2(Mathf.Cos(currentZEulerRadians), Mathf.Sin(currentZEulerRadians));
		mCurrentAngle += Vector2.Angle(lastRotation, currentRotation) * Mathf.Sign(Vector3.Cross(lastRotation, currentRotation).z);
		mLastZEulerRadians = currentZEulerRadians;
		
		//Flip Bonus
		if(Mathf.Abs(mCurrentAngle - mLastBonusFlipAngle) >= 300)
		{
			mLastBonusFlipAngle += 360 * Mathf.Sign(mCurrentAngle-mLastBonusFlipAngle);
			
			mGameUIScript.ShowFlipBonus();
			mCollectedCoin += 1000;
			mFlipCount ++;
			mGameUIScript.ShowCoinValue(mCollectedCoin);
			
			UIAudioManager.instance.PlayBonusSound();
		}
		
		//Air Bonus
		if(mVehicleScript.HasCollisionOnGround() == false && mCarFirstLanded == true)
		{
			int lastRewardOneAir = mTotalRewardOneAir;
			mTotalTimeOneAir += Time.deltaTime;
			CalculateAirBonus();
			// A jump is counted once, when its first reward step is paid, not on every step.
			if(lastRewardOneAir == 0 && mTotalRewardOneAir > 0){
				mAirCount ++;
			}
		}
		else
		{
			// On ground the jump's reward is banked and the timers reset; this runs on every
			// grounded frame and adds zero when nothing is pending.
			mCollectedCoin += mTotalRewardOneAir;
			mGameUIScript.ShowCoinValue(mCollectedCoin);
			mTotalTimeOneAir = 0;
			mLastBonusTimeOneAir = 0;
			mTotalRewardOneAir = 0;
		}
		
		//AirWall
		Vector3 airWallPos = airWallGameObject.transform.position;
		// Keeps the air wall at most 25 units behind the car; it only ever moves forward.
		if(vehicleGameObject.transform.position.x - airWallPos.x > 25)
		{
			airWallPos.x = vehicleGameObject.transform.position.x - 25;
			airWallGameObject.transform.position = airWallPos;
		}
		
		//Dropout
		if(mDropOutCoroutine == false)
		{
			Vector3 vehiclePos = vehicleGameObject.transform.position;
			
			// deathList is read as pairs of points: each pair spans an x range, and the first
			// point's y is the drop height. The loop stops at the first pair that starts ahead of
			// the car, which needs pairs ordered by x.
			for(int i=0; i<SvgParser.instance.deathList.Count; i+=2)
			{
				if(vehiclePos.x < SvgParser.instance.deathList[i].x)
				{
					break;
				}
				
				if(vehiclePos.x >= SvgParser.instance.deathList[i].x && vehiclePos.x <= SvgParser.instance.deathList[i+1].x)
				{
					if(vehiclePos.y <= SvgParser.instance.deathList[i].y)
					{
						// Falling to or below that height inside the range starts the drop-out
						// failure.
						StartCoroutine(ShowFailedForDropOut());
					}
				}
			}
		}
	}
	
	void FixedUpdate() {
		// Keyboard axis by default; a single touch overrides it, with the right half of the screen
		// giving full throttle and the left half full reverse.
		float torque = Input.GetAxis("Vertical");
		
		if(Input.touchCount == 1){
			Touch touch = Input.touches[0];
			if(touch.position.x > Screen.width/2){
				torque = 1;
			}else{
				torque = -1;
			}
		
		}
		// The UI gets the raw input before it is zeroed, so the pedals still react when out of
		// fuel or after a failure.
		mGameUIScript.ShowOperation(torque);
		
		if(mHeadBroken == true || mCurrentFuelValue <= 0 || mDropOutCoroutine == true)
		{
			torque = 0;
		}
		
		bool isEngineWorking = (torque != 0);
		bool isBraking = false;
		
		// Input against the motion brakes instead of driving: moving at 3 units/s with torque -1
		// gives -3 and brakes. The -1 margin lets torque reverse a slow roll.
		if(vehicleGameObject.rigidbody.velocity.x * torque < -1) {
			mVehicleScript.StepOnBrake();
			isEngineWorking = false;
			isBraking = true;
		}
		else {
			mVehicleScript.ReleaseWheels();
			mVehicleScript.SetTorque(torque);
		}
		
		float pitch = mCarAndDriverScript.engineSoundSource.pitch;
		float volume = mCarAndDriverScript.engineSoundSource.volume;
		
		if(isEngineWorking)
		{
			// While driving, engine pitch and volume rise by 3 per second toward 1.5 and 1;
			// otherwise both fall toward 0.5.
			mCarAndDriverScript.engineSoundSource.pitch = Mathf.Min(pitch + 3.0f * Time.fixedDeltaTime, 1.5f);
			mCarAndDriverScript.engineSoundSource.volume = Mathf.Min(volume + 3.0f * Time.fixedDeltaTime, 1.0f);
		}
		else
		{
			mCarAndDriverScript.engineSoundSource.pitch = Mathf.Max(pitch - 3.0f * Time.fixedDeltaTime, 0.5f);
			mCarAndDriverScript.engineSoundSource.volume = Mathf.Max(volume - 3.0f * Time.fixedDeltaTime, 0.5f);
		}
		
		bool hasCollisionOnGround = mVehicleScript.HasCollisionOnGround();
		
		// In the air, input spins the car. Any spin against the input is cancelled first, then
		// angular velocity gains 30 × rotationValue per second until its part along the input
		// reaches rotationValue; with rotationValue 2 and a 0.02 s step that adds 1.2 per step.
		if(!hasCollisionOnGround)
		{
			if(torque != 0)
			{
				if(vehicleGameObject.rigidbody.angularVelocity.z * torque < 0)
				{
					vehicleGameObject.rigidbody.angularVelocity = Vector3.zero;
				}
				
				float angularVelocity = vehicleGameObject.rigidbody.angularVelocity.z;
				float rotationValue = mVehicleScript.rotationValue;
				if((angularVelocity * torque) < rotationValue)
				{
					angularVelocity += torque * Time.fixedDeltaTime * 30 * rotationValue;
					vehicleGameObject.rigidbody.angularVelocity = new Vector3(0, 0, angularVelocity);
				}
			}
		}
		else
		{
			if(isBraking)
			{
				// The skid sound starts at most once a second and never over itself.
				if(Time.timeSinceLevelLoad - mLastSkidTime > 1 && mCarAndDriverScript.skidSoundSource.isPlaying == false)
				{
					mLastSkidTime = Time.timeSinceLevelLoad;
					mCarAndDriverScript.skidSoundSource.Play();
				}
			}
		}
	}
	
	#region IVehicleListener
	public void OnVehicleEnterTrigger(Collider other){
		if(other.gameObject.tag == "coin") {
			CoinScript script = other.gameObject.GetComponent<CoinScript>();
			// isCollected stops a coin from paying more than once if the trigger fires again.
			if(script.isCollected == false){
				mCollectedCoin += script.value;
				mGameUIScript.ShowCoinValue(mCollectedCoin);
				script.Collect();
			}
		} else if(other.gameObject.tag == "oil") {
			RefillFuel();
			other.gameObject.GetComponent<OilScript>().Collected();
		}
	}
	#endregion
	
	#region IHeadBreakListener
	public void OnHeadBreak(){
		// mHeadBroken halts Update and input at once, while the failure screen comes three seconds
		// later.
		mHeadBroken = true;
		StartCoroutine(ShowFailedForHeadBreak());
	}
	#endregion
	
	#region FuelStrategy
	public void RefillFuel(){
		// A fuel can refills the tank to the car's max.
		mCurrentFuelValue = mMaxFuelValue;
	}
	#endregion
	
	#region Score
	/// <summary>
	/// Pays after half a second airborne, then every 0.15 s: +25 up to 100, +100 up to 500, then
	/// +500 per step, so totals run 25, 50, 75, 100, 200, 300, 400, 500, 1000.
	/// </summary>
	private void CalculateAirBonus(){
		if(mTotalTimeOneAir >= 0.5f && (mTotalTimeOneAir - mLastBonusTimeOneAir) >= 0.15)
		{
			if(mTotalRewardOneAir < 100){
				mTotalRewardOneAir += 25;
			}else if(mTotalRewardOneAir < 500){
				mTotalRewardOneAir += 100;
			}else{
				mTotalRewardOneAir += 500;
			}
			
			mLastBonusTimeOneAir = mTotalTimeOneAir;
			
			UIAudioManager.instance.PlayBonusSound();
			mGameUIScript.ShowAirBonus(mTotalRewardOneAir);
		}
	}
	#endregion
	
	#region ShowFailed
	IEnumerator ShowFailedForHeadBreak() {
		yield return new WaitForSeconds(3);
		if(mGameOver == false)
		{
			mGameOver = true;
			// A timeScale of zero also stalls any other coroutine waiting on WaitForSeconds, since
			// that wait uses scaled time.
			Time.timeScale = 0;
			mGameUIScript.ShowFailedPanel(mCollectedCoin, mMaxDistance, mAirCount, mFlipCount);
			saveData();
			mSnapshotScript.TakeSnapshot(OnSnapshotReady);
		}
	}
	
	IEnumerator ShowFailedForOutOil() {
		mOutOilCoroutine = true;
		yield return new WaitForSeconds(3);
		if(mGameOver == false)
		{
			// If fuel was refilled during the wait, the flag is cleared so a later empty tank can
			// start this again.
			if(mCurrentFuelValue <= 0)
			{
				mGameOver = true;
				Time.timeScale = 0;
				mGameUIScript.ShowFailedPanel(mCollectedCoin, mMaxDistance, mAirCount, mFlipCount);
				saveData();
				mSnapshotScript.TakeSnapshot(OnSnapshotReady);
			}
			else
			{
				mOutOilCoroutine = false;
			}
		}
		
	}
	
	IEnumerator ShowFailedForDropOut() {
		// The flag stays set, which also zeroes torque in FixedUpdate during the one-second wait.
		mDropOutCoroutine = true;
		yield return new WaitForSeconds(1);
		if(mGameOver == false)
		{
			mGameOver = true;
			Time.timeScale = 0;
			mGameUIScript.ShowFailedPanel(mCollectedCoin, mMaxDistance, mAirCount, mFlipCount);
			saveData();
			mSnapshotScript.TakeSnapshot(OnSnapshotReady);
		}
		
	}
	
	/// <summary>
	/// Counts the shown bonus up in totalCount steps over totalTime. With 700, 30 and 1 s, step 1
	/// shows 700*1/30 = 23 by integer division, and step 30 shows 700. A bonus sound plays on every
	/// fourth step.
	/// </summary>
	IEnumerator ShowTargetBonusJump(int targetBonusValue, int count, int totalCount, float totalTime, int nextTarget){
		while(count <= totalCount){
			if(count%4 == 0){
				UIAudioManager.instance.PlayBonusSound();
			}
			int value = targetBonusValue * count / totalCount;
			mGameUIScript.ShowRewardTargetBonus(value);
			count ++;
			yield return new WaitForSeconds(totalTime/totalCount);
			ShowTargetBonusJump(targetBonusValue, count, totalCount, totalTime/totalCount, nextTarget);
		}
		
		// After the last step the full reward is banked and the next target tip is scheduled.
		if(count > totalCount){
			mCollectedCoin += targetBonusValue;
			mGameUIScript.ShowCoinValue(mCollectedCoin);
			mGameUIScript.ShowNextTarget(nextTarget);
		}
		
	}
	#endregion
	
	#region SnapshotReady
	/// <summary>
	/// Called by the snapshot camera once its capture is ready; the texture fills the failed
	/// panel's screenshot image.
	/// </summary>
	void OnSnapshotReady(Texture rt) {
		mGameUIScript.SetSnapshot(rt);
	}
	#endregion
	
	public void saveData(){
		// Pending air reward is banked before saving. Both are then zeroed so a second save, from
		// restart or exit after game over, adds no coins twice.
		mCollectedCoin += mTotalRewardOneAir;
		DBHandler.instance.AddCoin(mCollectedCoin);
		DBHandler.instance.SaveRecordForMap(RamData.selectedMapKey, RamData.selectedCarKey, mMaxDistance);
		mCollectedCoin = mTotalRewardOneAir = 0;
	}
}
