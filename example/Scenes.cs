// The scene builders and UI templates: the objects that each scene and prefab would hold in Unity.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Example
{
	static void BuildSelectMapScene()
	{
		Transform t = Ui("Canvas", null).transform;
		SelectMapScript s = t.gameObject.AddComponent<SelectMapScript>();
		// The Balance label is not stored in any field of the script.
		Label("Balance", t);
		Btn("BuyCoins", t, s.OnBuyCoinClicked, "Buy coins");
		s.scrollContent = Ui("Content", t);
		Btn("Music", t, s.OnMusicSettingClicked);
		s.musicOnGameObject = Label("MusicOn", t, "Music: on").gameObject;
		s.musicOffGameObject = Label("MusicOff", t, "Music: off").gameObject;
		Btn("Sound", t, s.OnSoundSettingClicked);
		s.soundOnGameObject = Label("SoundOn", t, "Sound: on").gameObject;
		s.soundOffGameObject = Label("SoundOff", t, "Sound: off").gameObject;
		Btn("Settings", t, s.OnSettingBtnClicked);
		Btn("ClearData", t, s.ClearData);
		Btn("Exit", t, s.OnExitClicked);
		Text[] texts;
		// The order of texts is fixed by Popup: title, description, cost, cost margin, then the
		// Confirm button's label.
		s.unlockPop = Popup(t, s.onUnlockConfirmBtnClicked, s.onUnlockCancelBtnClicked, out texts);
		s.unlockTitleText = texts[0];
		s.unlockDescriptionText = texts[1];
		s.unlockCostText = texts[2];
		s.unlockCostMarginText = texts[3];
		s.unlockConfirmText = texts[4];
		// MapIcon gets Image children thumbnail and Gray and Text children MapName and Best.
		// Template decides the kind from the name.
		s.MapIconPrefab = Template("MapIcon", "thumbnail", "MapName", "Best", "Gray");
		s.shopPanelPrefab = ShopPanel();
	}

	static void BuildSelectCarScene()
	{
		Transform t = Ui("Canvas", null).transform;
		SelectCarScript s = t.gameObject.AddComponent<SelectCarScript>();
		s.mapTitleText = Label("MapTitle", t);
		Label("Balance", t);
		Btn("BuyCoins", t, s.OnBuyCoinClicked, "Buy coins");
		s.scrollContent = Ui("Content", t);
		Btn("Back", t, s.OnBack);
		// Next is the only button here kept in a field, so the script can reach it.
		s.nextBtn = Btn("Next", t, s.OnNext);
		Text[] texts;
		s.unlockPop = Popup(t, s.onUnlockConfirmBtnClicked, s.onUnlockCancelBtnClicked, out texts);
		s.unlockTitleText = texts[0];
		s.unlockDescriptionText = texts[1];
		s.unlockCostText = texts[2];
		s.unlockCostMarginText = texts[3];
		s.unlockConfirmText = texts[4];
		s.carIconPrefab = Template("CarIcon", "thumbnail", "border", "title", "price");
		s.shopPanelPrefab = ShopPanel();
		// A box for the preview car to stand on, since this scene shows a car.
		Ground();
	}

	static void BuildUpgradeScene()
	{
		Transform t = Ui("Canvas", null).transform;
		UpgradeScript s = t.gameObject.AddComponent<UpgradeScript>();
		s.mapTitleText = Label("MapTitle", t);
		Label("Balance", t);
		Btn("BuyCoins", t, s.OnBuyCoinClicked, "Buy coins");
		s.scrollContent = Ui("Content", t);
		Btn("Back", t, s.OnBack);
		Btn("Play", t, s.OnPlay);
		// Unlike Popup, this popup is built inline and not deactivated here.
		s.upgradePop = Ui("UpgradePopup", t);
		Transform pop = s.upgradePop.transform;
		s.upgradeTitleText = Label("UpgradeTitle", pop);
		s.upgradeDescriptionText = Label("UpgradeDescription", pop);
		s.upgradePriceText = Label("UpgradePrice", pop);
		s.upgradePriceMarginText = Label("UpgradePriceMargin", pop);
		s.upgradeConfirmBtnGameObject = Btn("Upgrade", pop, s.OnUpgradeBtnClicked, "").gameObject;
		// Finds the Text that Btn made for the "" label on the Upgrade button.
		s.upgradeConfirmText = s.upgradeConfirmBtnGameObject.GetComponentInChildren<Text>();
		Btn("Cancel", pop, s.OnUpgradeBtnCancelClicked);
		s.upgradeItemPrefab = Template("UpgradeItem", "title", "level", "price");
		// The upgrade item template gets one inactive Image child per upgrade item, named after
		// the item.
		foreach (string item in RamData.UPGRADEITEMS) Ui(item, s.upgradeItemPrefab.transform, typeof(Image)).SetActive(false);
		s.shopPanelPrefab = ShopPanel();
		Ground();
	}

	static void BuildGameScene()
	{
		GameControllerScript game = new GameObject("GameController").AddComponent<GameControllerScript>();
		Transform t = Ui("Canvas", null).transform;
		GameSceneUIScript ui = t.gameObject.AddComponent<GameSceneUIScript>();
		game.canvasGameObject = t.gameObject;
		game.airWallGameObject = new GameObject("AirWall", typeof(BoxCollider));
		game.bgGameObject = new GameObject("Background", typeof(MeshRenderer));
		ui.distanceGameObject = Label("Distance", t).gameObject;
		ui.coinGameObject = Label("Coins", t, "0").gameObject;
		// Show finds this object by its "FuelBar" name and reads the Image's fillAmount and color.
		ui.fuelBarGameObject = Ui("FuelBar", t, typeof(Image));
		ui.lowFuelImage = Ui("LowFuel", t, typeof(Image)).GetComponent<Image>();
		ui.airBonusGameObject = Label("AirBonus", t).gameObject;
		ui.flipBonusGameObject = Label("FlipBonus", t, "FLIP!").gameObject;
		ui.targetTipGameObject = Label("TargetTip", t).gameObject;
		ui.targetBonusTipGameObject = Label("TargetBonus", t).gameObject;
		ui.brakeGameObject = Ui("Brake", t);
		ui.brakePressedGameObject = Ui("BrakePressed", t);
		ui.throttleGameObject = Ui("Throttle", t);
		ui.throttlePressedGameObject = Ui("ThrottlePressed", t);
		Btn("Pause", t, ui.onPauseBtnClicked);
		ui.pausePanel = Ui("PausePanel", t);
		Transform pause = ui.pausePanel.transform;
		Btn("Resume", pause, ui.OnResumeBtnClicked);
		// Restart here and on the failed panel share a name, so "click Restart 2" reaches the
		// second one.
		Btn("Restart", pause, ui.OnRestartBtnClicked);
		Btn("Exit", pause, ui.OnExitBtnClicked);
		Btn("TestMode", pause, ui.OnTestModeBtnClicked);
		Btn("FPS", pause, ui.OnFPSBtnClicked);
		ui.exitPanel = Ui("ExitPanel", t);
		Btn("ExitConfirm", ui.exitPanel.transform, ui.OnExitConfirmBtnClicked);
		Btn("ExitCancel", ui.exitPanel.transform, ui.OnExitCancelBtnClicked);
		ui.failedPanel = Ui("FailedPanel", t);
		Transform failed = ui.failedPanel.transform;
		ui.summarizeGameObject = Label("Summary", failed).gameObject;
		ui.screenShotContainerGameObject = Ui("SnapshotFrame", failed);
		ui.screenShotGameObject = Ui("Snapshot", ui.screenShotContainerGameObject.transform, typeof(RawImage));
		Btn("Continue", failed, ui.OnContinueBtnClicked);
		Btn("Restart", failed, ui.OnRestartBtnClicked);
		// The "MainCamera" tag lets Unity's Camera.main find it. The world generator also holds it
		// directly through cameraObj.
		GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(SmoothCamera)) { tag = "MainCamera" };
		new GameObject("SnapshotCamera", typeof(SnapshotScript));
		new GameObject("Light");
		GameWorldGenerator world = new GameObject("World").AddComponent<GameWorldGenerator>();
		world.cameraObj = camera;
		world.coinPrefab = BuildCoinPrefab();
		world.oilPrefab = BuildOilPrefab();
		world.bridgePartPrefab = BuildBridgePartPrefab();
	}

	/// <summary>
	/// Returns the popup inactive, and hands back its five Texts in the order the scene builders
	/// index them.
	/// </summary>
	static GameObject Popup(Transform parent, UnityAction confirm, UnityAction cancel, out Text[] texts)
	{
		GameObject pop = Ui("UnlockPopup", parent);
		Transform t = pop.transform;
		texts = new[] { Label("UnlockTitle", t), Label("UnlockDescription", t), Label("UnlockCost", t), Label("UnlockCostMargin", t),
			Btn("Confirm", t, confirm, "").GetComponentInChildren<Text>() };
		Btn("Cancel", t, cancel);
		pop.SetActive(false);
		return pop;
	}

	// A button template whose children are Images (thumbnail, border, Gray) or Texts (the rest).
	static GameObject Template(string name, params string[] children)
	{
		// The root carries a Button, so each instance of the template is clickable as a whole.
		GameObject root = Ui(name, null, typeof(Button));
		foreach (string child in children)
			if (child == "thumbnail" || child == "border" || child == "Gray") Ui(child, root.transform, typeof(Image));
			else Label(child, root.transform);
		Host.MakePrefab(root);
		return root;
	}

	static GameObject ShopPanel()
	{
		GameObject root = Ui("ShopPanel", null);
		ShopScript shop = root.AddComponent<ShopScript>();
		shop.returnBtn = Btn("Return", root.transform, null);
		shop.packsPanel = Ui("Packs", root.transform);
		// Six pack buttons, Pack1 to Pack6, get no listener here.
		for (int i = 1; i <= 6; i++) Btn("Pack" + i, shop.packsPanel.transform, null);
		shop.rateBtnGameObject = Btn("Rate", root.transform, shop.RateApp).gameObject;
		// The rate bonus text is a child of the Rate button, so it goes away with that button.
		shop.rateBonusText = Label("RateBonus", shop.rateBtnGameObject.transform, "+5000 coins");
		Host.MakePrefab(root);
		return root;
	}

	// The stage that the preview car stands on.
	static void Ground()
	{
		GameObject ground = new GameObject("Ground", typeof(BoxCollider));
		// A box of height 1 centred at y = -0.5 spans y from -1 to 0, so its top face is the plane
		// y = 0.
		ground.transform.position = new Vector3(0, -0.5f, 0);
		ground.GetComponent<BoxCollider>().size = new Vector3(40, 1, 4);
	}
}
