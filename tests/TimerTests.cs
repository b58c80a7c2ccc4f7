using System;
using GameServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TimerTests : GameTest
    {
        public TimerTests(GameFixture fixture) : base(fixture) { }

        /// <summary>Waits for the next point, then checks the one after comes exactly one period later.</summary>
        static void AssertPeriod(float seconds)
        {
            int health = P.Health;
            Assert.True(Engine.RunUntil(() => P.Health > health, seconds + 1));
            health = P.Health;
            Engine.Run(seconds - 10);
            Assert.Equal(health, P.Health);
            Engine.Run(20);
            Assert.Equal(health + 1, P.Health);
        }

        [Fact]
        public void Job10_HealthComesBackHourlyHalfHourlyWithStaminaPotionUpToTheMaximum()
        {
            ToMap();
            P.GetInventoryMenu(6).SetInventory(null);
            P.Health = 1;
            AssertPeriod(3600);
            Assert.True(Fixture.Server.Store.Read(P.VKId, p => p.Health == P.Health));

            Run("click btn_Inventory");
            var potion = P.GetInventoryObject(Player.InventoryType.StaminaPotion);
            potion.Quantity = Math.Max(potion.Quantity, 1);
            Run("drag Item_StaminaPotion Slot_6");
            AssertPeriod(1800);

            P.Health = P.HealthMaxValue;
            Engine.Run(3700);
            Assert.Equal(P.HealthMaxValue, P.Health);
        }

        [Fact]
        public void RestartingTheRefillKeepsOnePointAnHour()
        {
            ToMap();
            P.GetInventoryMenu(6).SetInventory(null);
            P.Health = P.HealthMaxValue - 2;
            int health = P.Health;
            Assert.True(Engine.RunUntil(() => P.Health > health, 3601));
            P.Start_RestoreHealth();
            P.Start_RestoreHealth();
            P.Start_RestoreHealth();
            health = P.Health;
            Engine.Run(3590);
            Assert.Equal(health, P.Health);
        }

        [Fact]
        public void Job10_OfflineHoursAreAddedAtLoadUpToTheMaximum()
        {
            using var server = GameServerHost.Start();
            server.Store.Edit(SystemInfo.deviceUniqueIdentifier, p => { p.Health = 1; p.HealthMax = 5; p.GameDate = DateTime.Now.AddHours(-10); });
            string output = HostProcess.Run(server, "none", "click btnStart", "show");
            Assert.Contains("health 5/5", output);
        }
    }
}
