/*
 * Exercises the inventory screen and the match skill slots on the fixture's shared player P,
 * driving the UI with text commands passed to Run and then checking both the in-memory player and
 * the record the fixture's server Store keeps under P.VKId. Item and InSlot resolve the player's
 * object for a kind and the object a menu slot holds, so assertions compare identity rather than
 * equal copies. Each test first reaches the map with ToMap or a level with StartLevel. Quantities
 * and slot contents set early in a method are what later drags in the same method act on.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Tests
{
    public class InventoryTests : GameTest
    {
        public InventoryTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// Item gives the player's single object for a kind; InSlot gives whatever object menu slot
        /// n holds, which is null when the slot is empty.
        /// </summary>
        static Player.InventoryObject Item(Player.InventoryType type) => P.GetInventoryObject(type);
        static Player.InventoryObject InSlot(int n) => P.GetInventoryMenu(n).GetInventory();

        /// <summary>
        /// The inventory button lives on the map scene, so the map has to be loaded before it can
        /// be clicked.
        /// </summary>
        void OpenInventory()
        {
            ToMap();
            Run("click btn_Inventory");
        }

        [Fact]
        public void DraggedItemsFillSlotsPotionStartsItsTimerAmuletCountsGames()
        {
            OpenInventory();
            Run("drag Item_Bow Slot_1");
            Assert.Same(Item(Player.InventoryType.Bow), InSlot(1));
            // The server record for slot 1 must carry the bow's Id, which proves the drop is saved
            // and not only shown.
            Assert.True(Fixture.Server.Store.Read(P.VKId, p => p.Menu[1].InventoryId == Item(Player.InventoryType.Bow).Id));

            var potion = Item(Player.InventoryType.StaminaPotion);
            // At least two potions are ensured so the drop has stock, and the next assert shows
            // that placing a potion in a slot does not consume it.
            potion.Quantity = Math.Max(potion.Quantity, 2);
            int potions = potion.Quantity;
            Run("drag Item_StaminaPotion Slot_6");
            Assert.Same(potion, InSlot(6));
            Assert.Equal(potions, potion.Quantity);
            // The drop sets the potion date about 24 hours ahead; the lower bound of 23.9 allows
            // for time spent running the test, and the remaining time text then starts with
            // "23:5".
            Assert.InRange((P.PotionDate - DateTime.Now).TotalHours, 23.9, 24);
            Assert.StartsWith("23:5", P.GetPotionTime());

            var amulet = Item(Player.InventoryType.MidasHandAmulet);
            amulet.Quantity = Math.Max(amulet.Quantity, 1);
            Run("drag Item_MidasHandAmulet Slot_7");
            Assert.Same(amulet, InSlot(7));
            // Placing the amulet sets its game counter to 10, and slot 7's stored Value on the
            // server must match it.
            Assert.Equal(10, P.AmuletGame);
            Assert.True(Fixture.Server.Store.Read(P.VKId, p => p.Menu[7].Value == 10));
        }

        [Fact]
        public void DropRulesKeepEachKindInItsOwnOpenSlot()
        {
            if (P.Level < 1) WinNextLevel();
            OpenInventory();
            var bow = Item(Player.InventoryType.Bow);
            bow.Quantity = Math.Max(bow.Quantity, 1);
            // With zero dragons the drag into slot 1 must be refused, so slot 1 is emptied
            // beforehand to show that nothing lands there.
            Item(Player.InventoryType.Dragon).Quantity = 0;
            P.GetInventoryMenu(1).SetInventory(null);
            // Slot 6's current contents are kept to prove a bow drop onto slot 6 leaves them
            // untouched.
            var before = P.GetInventoryMenu(6).GetInventory();

            // Each refused drop is checked by identity: a zero-quantity dragon, a bow on slots 3
            // and 6, and a power potion on slots 7 and 1 are all rejected.
            Run("drag Item_Dragon Slot_1");
            Assert.NotSame(Item(Player.InventoryType.Dragon), InSlot(1));
            Run("drag Item_Bow Slot_3");
            Assert.Null(InSlot(3));
            Run("drag Item_Bow Slot_6");
            Assert.Same(before, InSlot(6));
            Item(Player.InventoryType.PowerPotion).Quantity = 1;
            Run("drag Item_PowerPotion Slot_7");
            Assert.NotSame(Item(Player.InventoryType.PowerPotion), InSlot(7));
            Run("drag Item_PowerPotion Slot_1");
            Assert.NotSame(Item(Player.InventoryType.PowerPotion), InSlot(1));

            // Moving the bow from slot 1 to slot 2 leaves slot 1 empty, so one object occupies a
            // single slot at a time.
            Run("drag Item_Bow Slot_1");
            Run("drag Item_Bow Slot_2");
            Assert.Same(bow, InSlot(2));
            Assert.Null(InSlot(1));
        }

        [Fact]
        public void SkillSlotPicksAndDropsTheWeaponAndTheDragonFollowsAndFires()
        {
            OpenInventory();
            var dragon = Item(Player.InventoryType.Dragon);
            dragon.Quantity = 1;
            Run("drag Item_Dragon Slot_1");
            StartLevel(1);

            // The first click on the dragon's skill slot selects it for the match, enters skill
            // click mode and lights the slot border.
            Run("click Skill_1");
            Assert.Same(dragon, StartMatch.InvObjct);
            Assert.True(StartMatch.IsClickMenuSkill);
            Assert.True(Find("Skill_1").transform.Find("Img_Border").gameObject.activeSelf);
            // With the mouse at x = 100, the dragon settles at y = -25 after 0.1 s, checked to
            // three decimals.
            Engine.MousePosition = new Vector3(100, 0, 0);
            Engine.Run(0.1f);
            Assert.Equal(-25f, StartMatch.Dragon_anim.transform.position.y, 3);
            StartMatch.Dragon_anim.StartFire();
            Engine.Run(0.1f);
            Assert.True(StartMatch.Dragon_anim.fire.gameObject.activeSelf);

            // The dragon object is kept because the second click destroys it; Unity's overloaded
            // == reports a destroyed object as null, which Assert.Null would not see.
            var dragonObject = StartMatch.Dragon_anim.gameObject;
            Run("click Skill_1");
            Assert.Null(StartMatch.InvObjct);
            Assert.False(StartMatch.IsClickMenuSkill);
            Assert.True(dragonObject == null);
            Assert.False(Find("Skill_1").transform.Find("Img_Border").gameObject.activeSelf);

            // A clone of Skill_2 with Number 0 stands for an unassigned slot: clicking it enters
            // skill click mode but selects no object.
            var unassigned = Find("Skill_2").GetComponent<InventoryMenuPrefab>();
            unassigned.Number = 0;
            UnityEngine.Object.Instantiate(unassigned.gameObject, unassigned.transform.parent).name = "Skill_Unassigned";
            Engine.Run(0.1f);
            Run("click Skill_Unassigned");
            Assert.Null(StartMatch.InvObjct);
            Assert.True(StartMatch.IsClickMenuSkill);
            Run("click Skill_1");
            var fired = StartMatch.Dragon_anim.gameObject;
            StartMatch.Dragon_anim.DestroyFire();
            Engine.Run(0.1f);
            Assert.True(fired == null);

            // SetParameters spawns 20 glowworm clones, each placed 50 units from its parent.
            Get<Glowworm_anim>("Glowworm").SetParameters();
            var glowworms = System.Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "Glowworm_pref(Clone)");
            Assert.Equal(20, glowworms.Length);
            Assert.All(glowworms, t => Assert.Equal(50f, t.localPosition.magnitude, 2));
            var hand = Get<Hand_anim>("Hand");
            // The hand moving toward (5, 5, 0) is near x 4–5 after 1.5 s while the possible-move
            // check is still false; after 5 more seconds the check is true and the hand is gone.
            hand.StartCoroutine(hand.StartAnim(new Vector3(5, 5, 0)));
            Engine.Run(1.5f);
            Assert.False(JMFUtils.gm.checkedPossibleMove);
            Assert.InRange(hand.transform.localPosition.x, 4f, 5f);
            Engine.Run(5);
            Assert.True(JMFUtils.gm.checkedPossibleMove);
            Assert.Null(Find("Hand"));
            var gem = Get<Gems>("Gem");
            // Shadow(true) shows the shadow and the call without an argument hides it.
            gem.Shadow(true);
            Assert.True(gem.shadow.activeSelf);
            gem.Shadow();
            Assert.False(gem.shadow.activeSelf);
        }

        [Fact]
        public void OptionsPauseAndResumeTheMatchExtraMovesCostMoreEachTime()
        {
            StartLevel(1);
            var wc = JMFUtils.wc;
            // Opening options stops moves and the timer and enables the Tonemapping effect;
            // closing restores both flags.
            Run("click btn_Options");
            Assert.False(JMFUtils.gm.canMove);
            Assert.False(wc.canTimer);
            Assert.True(UnityEngine.Object.FindObjectOfType<Tonemapping>().enabled);
            Assert.NotNull(Find("Popup_Options"));
            Run("click Btn_Close");
            Assert.True(JMFUtils.gm.canMove);
            Assert.True(wc.canTimer);
            Assert.Null(Find("Popup_Options"));

            // Worked prices: with 100 coins the first extra moves cost 25 (75 left, +5 moves,
            // label then 50), the second costs 50 (25 left, label 75), and the third cannot be
            // paid, so moves stay at +10 and the coin shop opens while moves stay blocked.
            P.Coins = 100;
            int moves = wc.movesLeft;
            Run("click btn_Bay");
            Assert.Equal(75, P.Coins);
            Assert.Equal(moves + 5, wc.movesLeft);
            Assert.Equal("50", Text("lbl_Price"));
            Run("click btn_Bay");
            Assert.Equal(25, P.Coins);
            Assert.Equal("75", Text("lbl_Price"));
            Run("click btn_Bay");
            Assert.Equal(25, P.Coins);
            Assert.Equal(moves + 10, wc.movesLeft);
            Assert.NotNull(Find("Popup_BayCoin"));
            Assert.Equal("39", Get<ButtonBuy>("btn_gold45").TextPrice.text);
            Assert.False(JMFUtils.gm.canMove);
        }
    }
}
