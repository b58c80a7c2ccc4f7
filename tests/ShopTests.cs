/*
 * Checks that purchases and rewards pay out only when the payment or ad succeeds. Store, OK and ad
 * outcomes are set through stub hooks such as TakeOnePayment, PayNext and NextResult before each
 * click. A separate host run checks that web-page VK orders are granted according to their status
 * on its own server. State switched for a test, such as the social type or the NoAds preference,
 * is put back in a finally block.
 */
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    public class ShopTests : GameTest
    {
        public ShopTests(GameFixture fixture) : base(fixture) { }

        [Fact]
        public void StorePurchaseGivesCoinsAndMaxHealthOnlyWhenPaid()
        {
            ToMap();
            Run("click btn_BayCoin");
            Assert.Equal("39", Get<ButtonBuy>("btn_gold45").TextPrice.text);

            int coins = P.Coins;
            // Without a queued payment, buying changes no coins.
            Run("click btn_gold45");
            Assert.Equal(coins, P.Coins);

            // TakeOnePayment lets one purchase through: 55 coins arrive, and the next click, with
            // no payment queued, adds nothing.
            UnityPurchasing.TakeOnePayment();
            Run("click btn_gold45");
            Assert.Equal(coins + 55, P.Coins);
            Run("click btn_gold45");
            Assert.Equal(coins + 55, P.Coins);

            int max = P.HealthMaxValue;
            Run("click btn_Health");
            UnityPurchasing.TakeOnePayment();
            // The health purchase sets both maximum and current health to 10.
            Run("click btn_healthmax");
            Assert.Equal((10, 10), (P.HealthMaxValue, P.Health));
            P.HealthMaxValue = max;
        }

        [Fact]
        public void VkPageOrderGivesTheItemOnceForAChargeableOrder()
        {
            using var server = GameServerHost.Start();
            // Order 77 is chargeable and order 78 cancelled; success is sent twice for 77 and once
            // for 78, and order 77 must end up marked as picked.
            server.Store.AddOrder("1001", 77, 3, "chargeable");
            server.Store.AddOrder("1001", 78, 3, "cancelled");
            string output = HostProcess.Run(server, "vkweb", "send VKManager ReceiveUserId 1001", "wait 5",
                "click btnStart", "click btn_BayCoin", "click btn_gold45", "send VKManager OnOrderSuccess 77", "send VKManager OnOrderSuccess 77",
                "send VKManager OnOrderSuccess 78", "send VKManager OnOrderCancel", "show");
            Assert.Contains("coins 145;", output);
            // Both visibility strings must appear in the output, so the page is told to hide and
            // to show.
            Assert.Contains("visibility = 'hidden'", output);
            Assert.Contains("visibility = 'visible'", output);
            Assert.True(server.Store.GetOrder("1001", 77).IsPicked);
        }

        [Fact]
        public void OkPaymentPaysOnlyWhenThePageSaysOk()
        {
            ToMap();
            Run("click btn_BayCoin");
            // The OK manager and social type are set so the purchase goes through the OK payment
            // path; PayNext lets the next payment succeed and yield 15 coins.
            P.OKManager = Object.FindObjectOfType<OKAPI>();
            P.SocialType = Const.PlType.ok;
            try
            {
                int coins = P.Coins;
                Run("click btn_gold15");
                Assert.Equal(coins, P.Coins);
                OdnoklassnikiWebplayerAPI.PayNext();
                Run("click btn_gold15");
                Assert.Equal(coins + 15, P.Coins);
            }
            finally { P.SocialType = Const.PlType.none; }
        }

        [Fact]
        public void FinishedRewardedAdGivesFifteenCoinsSkippedOrNoAdsGiveNothing()
        {
            ToMap();
            Run("click btn_BayCoin");
            int coins = P.Coins;
            Run("click btn_FreeAds");
            Assert.Equal(coins + 15, P.Coins);
            try
            {
                // A skipped ad and an ad with NoAds set both leave the coins at the single 15 from
                // the finished ad.
                Advertisement.NextResult = ShowResult.Skipped;
                Run("click btn_FreeAds");
                Advertisement.NextResult = ShowResult.Finished;
                PlayerPrefs.SetInt("NoAds", 1);
                Run("click btn_FreeAds");
                Assert.Equal(coins + 15, P.Coins);
            }
            finally
            {
                Advertisement.NextResult = ShowResult.Finished;
                PlayerPrefs.DeleteKey("NoAds");
            }

            // Saving games[4] as the current game must leave an "[Ads] show video" line as the
            // last ad log entry.
            var current = P.CurrentGame;
            P.CurrentGame = P.Games[4];
            P.SrvConnect.SaveGame(P.Games[4]);
            P.CurrentGame = current;
            Assert.StartsWith("[Ads] show video", Engine.Log.Last(l => l.StartsWith("[Ads]")));
        }
    }
}
