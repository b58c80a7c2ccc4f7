/*
 * Checks health regeneration on the shared player: one point an hour, one every half hour with a
 * stamina potion in slot 6, nothing above the maximum, no extra point from restarting the refill,
 * and offline hours credited once at load. Engine.Run and RunUntil advance simulated seconds so
 * each period can be timed.
 */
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
            // Waits for a tick first to line up with the timer. It then expects no change 10 s
            // before the period ends and one point 10 s after, so for 3600 there is none at 3590
            // and one by 3610.
            int health = P.Health;
            Assert.True(Engine.RunUntil(() => P.Health > health, seconds + 1));
            health = P.Health;
            Engine.Run(seconds - 10);
            Assert.Equal(health, P.Health);
            Engine.Run(20);
            Assert.Equal(health + 1, P.Health);
        }

        [Fact]
        public void HealthComesBackHourlyHalfHourlyWithStaminaPotionUpToTheMaximum()
        {
            ToMap();
            // Empties slot 6 so no potion speeds up the hourly refill.
            P.GetInventoryMenu(6).SetInventory(null);
            P.Health = 1;
            AssertPeriod(3600);
            Assert.True(Fixture.Server.Store.Read(P.VKId, p => p.Health == P.Health));
            Assert.Equal(P.Health.ToString(), Text("health_Player"));

            Run("click btn_Inventory");
            var potion = P.GetInventoryObject(Player.InventoryType.StaminaPotion);
            // Ensures at least one potion exists, so the drag into slot 6 has an item to move.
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
            // Three restarts right after a tick must not bring the next point forward; none may
            // arrive within 3590 s.
            P.Start_RestoreHealth();
            P.Start_RestoreHealth();
            P.Start_RestoreHealth();
            health = P.Health;
            Engine.Run(3590);
            Assert.Equal(health, P.Health);
        }

        [Fact]
        public void OfflineHoursAreAddedOnceAtLoadUpToTheMaximum()
        {
            // The "none" player is keyed by device id. Two hours offline from 0 gives 2, and ten
            // hours is capped at HealthMax 5.
            foreach (var (platform, id, hours, health) in new[] { ("none", SystemInfo.deviceUniqueIdentifier, 2, 2), ("ok", "5001", 10, 5) })
            {
                using var server = GameServerHost.Start();
                server.Store.Edit(id, p => { p.Health = 0; p.HealthMax = 5; p.GameDate = DateTime.Now.AddHours(-hours); });
                string output = HostProcess.Run(server, platform, "click btnStart", "show");
                Assert.Contains($"health {health}/5", output);
            }
        }
    }
}
