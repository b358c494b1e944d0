using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Unlocks with coins and the car selection (the menu's CarMenu panel), the test-drive choice, the
/// in-app store and the coin store (the Store panel) and the store's images, as the example's menu
/// joins them.
/// </summary>
public class StoreTests
{
  /// <summary>
  /// The assertions below show a fresh game holds 500 coins, so 500 after a purchase means the
  /// credited amount was spent exactly.
  /// </summary>
  static long Coins { get { return PlayerData.Instance.Coins.TotalValue; } }

  /// <summary>A finger on the button: the click the event system routes to it, then two frames.</summary>
  static void Click(Component button)
  {
    // ExecuteEvents.Execute calls the object's click handlers directly, so no raycast or screen
    // position is involved; the two frames after it let the UI react.
    ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    EngineHost.Frames(2);
  }

  /// <summary>The main menu's button of that name opens the panel.</summary>
  static Transform Open(string button, string panel)
  {
    Transform screens = ScreenManager.Active.transform;
    // Paths are relative to the active ScreenManager's transform, so "MainMenu/Cars" is the Cars
    // button of the MainMenu child.
    Click(screens.Find("MainMenu/" + button));
    Assert.True(screens.Find(panel).gameObject.activeSelf, panel + " open");
    return screens.Find(panel);
  }

  /// <summary>
  /// Returns the UnlockPanel inside the CarMenu panel once the Cars button has opened it.
  /// </summary>
  static UnlockPanel OpenCarMenu()
  {
    return Open("Cars", "CarMenu").GetComponentInChildren<UnlockPanel>();
  }

  static UnlockPanelItem[] Slots(UnlockPanel unlocks)
  {
    // Only the slots on the grid's current page are returned, at most four in these tests.
    return unlocks.grid.GetComponentsInChildren<UnlockPanelItem>();
  }

  /// <summary>Pages right to the item's slot and clicks it.</summary>
  static void Select(UnlockPanel unlocks, string key)
  {
    while (!Slots(unlocks).Any(s => s.item.Value.key == key))
    {
      // Fails instead of looping forever once the last page is reached without the key.
      Assert.True(unlocks.buttonRight.interactable, key + " listed");
      Click(unlocks.buttonRight);
    }
    // The slots are queried again here because paging changes which items they hold.
    Click(Slots(unlocks).First(s => s.item.Value.key == key));
  }

  /// <summary>Back to the main menu, whose Play button starts a run with the selected car.</summary>
  static PlayerCar Play(Transform openPanel)
  {
    Click(openPanel.Find("Back"));
    Click(ScreenManager.Active.transform.Find("MainMenu/Play"));
    // Waits up to 600 frames for the run's state machine to reach Playing.
    Assert.True(EngineHost.RunUntil(() => GameSceneManager.Active != null
      && GameSceneManager.Active.StateMachine.CurrentState == GameState.Playing, 600), "run started");
    return PlayerCar.active;
  }

  /// <summary>The Store panel once its listings are up (ShopMenuScreen shows it when purchasing is available).</summary>
  static StorePanelItem[] OpenStore()
  {
    while (NativeDialogs.Instance.PendingDialog != null) NativeDialogs.Instance.Answer(0);
    Transform store = Open("Store", "Store");
    // Waits up to 30 frames for all four catalogue entries to appear.
    Assert.True(EngineHost.RunUntil(() => store.GetComponentsInChildren<StorePanelItem>().Length == 4, 30), "listings");
    EngineHost.Frames(2);
    return store.GetComponentsInChildren<StorePanelItem>();
  }

  /// <summary>
  /// The Store panel's coin-store tiles, which hold the same products as the listings but in a
  /// different order.
  /// </summary>
  static ShopElement[] Tiles()
  {
    return ScreenManager.Active.transform.Find("Store").GetComponentsInChildren<ShopElement>();
  }

  static string DialogAnswered()
  {
    // Waits for a native dialog, keeps its message and answers with the first button so later
    // clicks are not blocked.
    Assert.True(EngineHost.RunUntil(() => NativeDialogs.Instance.PendingDialog != null, 30), "dialog");
    string message = NativeDialogs.Instance.PendingDialog.Message;
    NativeDialogs.Instance.Answer(0);
    return message;
  }

  static string StoreError()
  {
    Assert.True(EngineHost.RunUntil(() => StandInAnalytics.Events.Any(e => e.Name == "store.error"), 30), "store.error");
    // Last is used so that the newest error is read when a test reports more than one.
    return (string)StandInAnalytics.Events.Last(e => e.Name == "store.error").Parameters["error"];
  }

  // ------------------------------------------------------------ the jobs

  [Fact]
  public void TheCarMenuSellsCarsAndPowerUpsForCoinsPageByPage()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      UnlockPanel unlocks = OpenCarMenu();
      // The first page holds four cars; the left button is off because there is no previous page.
      Assert.Equal(new[] { "Cubara", "Coupe", "CopCar", "Pickup" }, Slots(unlocks).Select(s => s.item.Value.key));
      Assert.False(unlocks.buttonLeft.interactable);
      PricePanel price = unlocks.pricePanel;
      // The first car is free, so its price panel stays hidden.
      Assert.False(price.gameObject.activeSelf, "the free first car has no price");

      Click(Slots(unlocks)[1]);
      Assert.Same(game.GameData.PlayerCars.FindObject("Coupe").unlockable, unlocks.SelectedItem);
      Assert.True(price.gameObject.activeSelf);
      Assert.Equal("2000", price.text);
      PlayerData.Instance.Coins.CreditAmount(2000);
      Click(price.button);
      // 500 start + 2000 credited - 2000 price = 500.
      Assert.Equal(500, Coins);
      Assert.True(PlayerData.Instance.IsItemUnlocked("cars.Coupe"));
      Assert.True(game.GameData.PlayerCars.FindObject("Coupe").IsUnlocked);
      Assert.False(price.gameObject.activeSelf, "owned: no price");

      // Eight cars, the Tank last, and six power-ups: four pages.
      Select(unlocks, "Tank");
      Assert.Equal(new[] { "IceTruck", "Hackervan", "Hovercraft", "Tank" }, Slots(unlocks).Select(s => s.item.Value.key));
      Assert.Equal("10000", price.text);
      Select(unlocks, "hijack");
      // 8 cars + 6 power-ups = 14 items, four per page: pages of 4, 4, 4 and 2, so the last page
      // holds only explosive and hijack.
      Assert.Equal(new[] { "explosive", "hijack" }, Slots(unlocks).Select(s => s.item.Value.key));
      Assert.Equal("5000", price.text);
      Assert.False(unlocks.buttonRight.interactable);
      // Page indices count from zero, so 3 is the fourth and last page.
      Assert.Equal(3, unlocks.multiPageIndicator.indicatedPage.Value);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  [Fact]
  public void TheCarAndPowerUpChosenAreKeptAndTheRunSpawnsTheCarWithIt()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      PlayerData.Instance.Coins.CreditAmount(5000);
      UnlockPanel unlocks = OpenCarMenu();
      // Use is a sibling of the unlock panel under the CarMenu panel.
      Transform use = unlocks.transform.parent.Find("Use");
      Select(unlocks, "Coupe");
      Click(unlocks.pricePanel.button);
      Click(use);
      Assert.Equal("Coupe", PlayerData.Instance.CarModel.Value);
      // Hackervan is selected but not bought, so Use leaves the saved model unchanged.
      Select(unlocks, "Hackervan");
      Click(use);
      Assert.Equal("Coupe", PlayerData.Instance.CarModel.Value);
      Select(unlocks, "magnet");
      Click(unlocks.pricePanel.button);
      Click(use);
      // The car's choices are stored as JSON under a lower-case per-car key, and the run reads
      // them back.
      Assert.Equal("magnet", JsonUtility.FromJson<CarConfiguration>(PlayerPrefs.GetString("cars.coupe.config")).powerup);

      PlayerCar car = Play(unlocks.transform.parent);
      Assert.Equal("Coupe", car.modelName);
      Assert.NotNull(car.GetComponentInChildren<PowerUpMagnet>());

      // The next start opens the car menu on the player's car.
      EngineHost.Quit();
      // Reusing the data folder acts as a second start on the same device, with the prefs that
      // Quit wrote.
      using (var again = new TestGame(game.DataFolder))
      {
        again.StartToMenu();
        Assert.Equal("Coupe", OpenCarMenu().SelectedItem.key);
      }
    }
  }

  [Fact]
  public void ATestDriveIsPickedAmongTheCarsNotBought()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      PlayerData.Instance.Coins.CreditAmount(100000);
      // Every testable car except IceTruck is bought, so the random pick has exactly one
      // candidate.
      foreach (string model in PlayerCar.ksTestableCars.Where(m => m != "IceTruck"))
      {
        Assert.True(Unlockable.Unlock(game.GameData.PlayerCars.FindObject(model).unlockable));
      }
      Assert.True(PlayerCar.CanTestDriveCar());
      Assert.Equal("IceTruck", PlayerCar.PickRandomTestDriveCar().modelName);

      Unlockable.Unlock(game.GameData.PlayerCars.FindObject("IceTruck").unlockable);
      // Once every testable car is owned there is nothing left to test-drive.
      Assert.False(PlayerCar.CanTestDriveCar());
    }
  }

  [Fact]
  public void TheStoreListsTheCatalogueAndTheBillingServiceAnswersUnpaid()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      // The doubler was bought before: TitleData records a durable item this way.
      PlayerData.Instance.container.UnlockItem("doubler", null);
      StorePanelItem[] items = OpenStore();
      Assert.Equal(new[] { "5,000", "25,000", "", "Coin Doubler" }, items.Select(i => i.nameText.text));
      Assert.Equal(new[] { "$0.99", "$0.99", "$0.99", "PURCHASED" }, items.Select(i => i.priceText.text));
      Assert.False(items[3].buyButton.interactable);

      ShopElement[] tiles = Tiles();
      // The tiles put the doubler first ("x 2"), while the listings put it last.
      Assert.Equal(new[] { "x 2", "5,000", "25,000", "" }, tiles.Select(t => t.Coins.text));
      Assert.Equal(" Purchased", tiles[0].Price.text);
      Assert.False(tiles[0].GetComponent<Button>().interactable);
      Assert.Equal("$0.99", tiles[1].Price.text);

      // Unpaid: nothing is granted, the error shows, and the coin store reports it.
      Click(items[0].buyButton);
      Assert.Equal("Purchase failed", DialogAnswered());
      Click(tiles[1]);
      Assert.Equal("Error", StoreError());
      // The first listing and the second tile both request the same coins.small product.
      Assert.Equal(new[] { "coins.small", "coins.small" }, StandInStore.PurchaseRequests);
      Assert.Equal(500, Coins);
      Assert.False(PlayerData.Instance.PayingUser.Value);

      Click(ScreenManager.Active.transform.Find("Store").GetComponentInChildren<StorePanel>().transform.Find("Restore"));
      EngineHost.Frames(3);
      // Restore confirms nothing, so no coins are granted.
      Assert.Empty(StandInStore.ConfirmedPurchases);
      Assert.Equal(500, Coins);
      Assert.Empty(EngineHost.Exceptions);
    }
  }

  [Fact]
  public void StoreImagesComeFromStreamingAssetsElseTheDiskCacheElseTheUrl()
  {
    byte[] png = new Texture2D(8, 2).EncodeToPNG();
    // Port 0 lets the OS pick a free port; the probe is stopped at once so the HttpListener can
    // bind to it.
    var probe = new TcpListener(IPAddress.Loopback, 0);
    probe.Start();
    string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/img/icon.png";
    probe.Stop();
    var server = new HttpListener();
    // The prefix is the URL without "img/icon.png", which leaves the trailing slash that
    // HttpListener prefixes need.
    server.Prefixes.Add(url.Substring(0, url.Length - "img/icon.png".Length));
    server.Start();
    // Serves the same 8-pixel-wide PNG for every request for as long as the listener runs.
    Task.Run(async () =>
    {
      while (server.IsListening)
      {
        HttpListenerContext context = await server.GetContextAsync();
        context.Response.OutputStream.Write(png, 0, png.Length);
        context.Response.Close();
      }
    });

    using (var game = new TestGame())
    {
      game.StartToMenu();
      // Points the third listing's image at the local server whenever the title data delivers the
      // store.
      game.GameData.titleData.store.Subscribe(store => store.Listings[2].ImageUrl = url);
      StorePanelItem[] items = OpenStore();
      // The first icon is 4 pixels wide when the store opens, so it did not come from the server's
      // 8-wide image.
      Assert.Equal(4, items[0].icon.sprite.texture.width);
      // The download takes real time: frames until it is in, for at most ten seconds.
      var clock = System.Diagnostics.Stopwatch.StartNew();
      while (items[2].icon.sprite == null && clock.ElapsedMilliseconds < 10000) { EngineHost.Frame(); System.Threading.Thread.Sleep(5); }
      Assert.Equal(8, items[2].icon.sprite.texture.width);
      // The cache file name joins the host and the path segments with "__".
      Assert.True(File.Exists(Path.Combine(Application.temporaryCachePath, "127.0.0.1__img__icon.png")));
      // The server is closed before the second start, so the 8-wide icon read there must come from
      // the disk cache.
      server.Close();

      using (var again = new TestGame(game.DataFolder))
      {
        again.StartToMenu();
        again.GameData.titleData.store.Subscribe(store => store.Listings[2].ImageUrl = url);
        Assert.Equal(8, OpenStore()[2].icon.sprite.texture.width);
      }
    }
  }

  // ------------------------------------------------------------ the rules

  [Fact]
  public void WithTooFewCoinsTheUnlockFailsAndNothingChanges()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      UnlockPanel unlocks = OpenCarMenu();
      var failed = new List<IUnlockable>();
      // The subscription is disposed right after the click, so only failures caused by this click
      // are collected.
      using (Unlockable.onUnlockFailed.Subscribe(failed.Add))
      {
        Select(unlocks, "Coupe");
        Click(unlocks.pricePanel.button);
      }
      // The Coupe costs 2000 and only 500 coins are held, so the unlock fails once, for that item.
      Assert.Equal(new[] { unlocks.SelectedItem }, failed);
      Assert.Equal(500, Coins);
      Assert.False(PlayerData.Instance.IsItemUnlocked("cars.Coupe"));
      Assert.True(unlocks.pricePanel.gameObject.activeSelf);
    }
  }

  [Fact]
  public void ASavedSelectionDropsAPartThatIsNotUnlocked()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      // The saved selection names hijack, which is not unlocked on this fresh game.
      PlayerPrefs.SetString("cars.cubara.config", "{\"color\":\"White\",\"powerup\":\"hijack\"}");
      CarConfiguration config = game.GameData.SelectedCar.configuration;
      Assert.Equal("White", config.color);
      // The color is kept while the locked power-up is dropped.
      Assert.True(string.IsNullOrEmpty(config.powerup));
      Assert.Null(game.StartRun().GetComponentInChildren<PowerUpHijack>());
    }
  }

  [Fact]
  public void AReceiptThatFailsValidationGrantsNothingAndIsConfirmed()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      StorePanelItem[] items = OpenStore();
      // The forged receipt gets the purchase approved by the store, but validation rejects it.
      StandInStore.ApproveNextPurchase("coins.small", "{\"Store\":\"GooglePlay\",\"Payload\":\"forged\"}");
      Click(items[0].buyButton);
      Assert.Equal("Purchase failed", DialogAnswered());
      // The failed purchase is still confirmed to the store, and no coins are granted.
      Assert.Equal(new[] { "coins.small" }, StandInStore.ConfirmedPurchases);
      Assert.Equal(500, Coins);

      StandInStore.ApproveNextPurchase("doubler", "{\"Store\":\"GooglePlay\",\"Payload\":\"forged\"}");
      Click(Tiles()[0]);
      Assert.Equal("ValidationFailed", StoreError());
      Assert.Equal(new[] { "coins.small", "doubler" }, StandInStore.ConfirmedPurchases);
      Assert.False(PlayerData.Instance.IsItemUnlocked("doubler"));
      // The doubler tile stays buyable because validation failed and the doubler was not unlocked.
      Assert.True(Tiles()[0].GetComponent<Button>().interactable);
    }
  }

  [Fact]
  public void ACancelledPurchaseShowsNoErrorAndTheTileReportsCancelled()
  {
    using (var game = new TestGame())
    {
      game.StartToMenu();
      StorePanelItem[] items = OpenStore();
      StandInStore.CancelNextPurchase();
      Click(items[0].buyButton);
      EngineHost.Frames(5);
      // After a cancelled listing purchase no dialog appears within five frames.
      Assert.Null(NativeDialogs.Instance.PendingDialog);

      StandInStore.CancelNextPurchase();
      Click(Tiles()[1]);
      // The tile path still reports the cancellation as an analytics error.
      Assert.Equal("Cancelled", StoreError());
      Assert.Equal(500, Coins);
    }
  }
}
