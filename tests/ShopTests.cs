/*
 * Tests the chest, the merchant's shop and the rules behind card offers and prices. The scene
 * tests start from LV_01 with its LevelManager and enemies removed. They swap in card pools built
 * with Data.Card and Data.Pool through Kit.Set, then open the chest by walking to it, or the shop
 * by teleporting the merchant beside the player, and pressing E. Results are read from named
 * screen lines, several at once through Lines, and from the log. Two tests call ChestSystem and
 * UpgradeSystem directly, without the scene.
 */
using System.Linq;
using Pathfinding;
using TheRebirthKnight.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TheRebirthKnight.Tests
{
    public class ShopTests
    {

        /// <summary>
        /// Every card from this helper costs 100 and applies +1 armor. maxStacks 0 means no limit,
        /// as the last test shows, and weight sets its drop chance.
        /// </summary>
        static CardUpgradeSO Card(string name, int maxStacks = 0, float weight = 1f, CardRarity rarity = CardRarity.Common)
        {
            CardUpgradeSO c = Data.Card(name, name, rarity, 100, maxStacks, (UpgradeType.Armor, 1f, "+1 брони"));
            c.weight = weight;
            return c;
        }

        static string[] Lines(GameHost host, string name) => host.Execute("screen").Split('\n').Where(l => l.StartsWith(name + ": ")).ToArray();
        static CharacterRuntimeData Hero => PlayerManager.Instance.Current;

        /// <summary>LV_01 with no enemies about (the tests that need them make their own).</summary>
        static GameHost Level()
        {
            GameHost host = Play.Level();
            // Object.Destroy takes effect at the end of the frame, so the short wait lets the
            // level settle without these objects before a test begins.
            Object.Destroy(Play.Find<LevelManager>());
            foreach (EnemyBase e in Object.FindObjectsByType<EnemyBase>(FindObjectsSortMode.None)) Object.Destroy(e.gameObject);
            host.Wait(0.5f);
            return host;
        }

        /// <summary>
        /// Walks to the chest over the coins and opens it; its pool's first card is maxed and heavy, so it is always
        /// offered, the others are <paramref name="cards"/> (armor cards if none).
        /// </summary>
        static (GameHost, ChestInteractable) OpenChest(params CardUpgradeSO[] cards)
        {
            GameHost host = Level();
            // Drop history lowers the weights of cards already dropped, so it is cleared to keep
            // earlier chests from skewing this offer.
            ChestSystem.ClearHistory();
            var chest = Play.Find<ChestInteractable>("Chest");
            if (cards.Length == 0) cards = new[] { Card("T_A"), Card("T_B"), Card("T_C") };
            // The chest's private pool is replaced. T_Maxed comes first with a stack limit of 1
            // and weight 1000, so any plain weighted pick would favour it.
            Kit.Set(chest, "_cardPool", Data.Pool("T_Pool", CardField.Chest, cards.Prepend(Card("T_Maxed", 1, 1000f)).ToArray()));
            // One stack already applied puts T_Maxed at its limit, so the chest must replace it.
            Hero.appliedUpgrades["T_Maxed"] = 1;
            host.Execute("aim 20 1 -34");
            host.Execute("key W 4");
            Assert.Equal("Chest_Hint: [E] Открыть сундук — 50 монет", host.Line("Chest_Hint"));
            int coins = Hero.coins;
            host.Execute("key E");
            host.Wait(3f);
            // The opening sequence runs for 3 s. Afterwards the coins shown are exactly 50 fewer
            // than before E.
            Assert.Equal("coinsText: " + (coins - 50), host.Line("coinsText"));
            return (host, chest);
        }

        static (GameHost, MerchantAI) OpenShop(CardPoolSO pool = null)
        {
            GameHost host = Level();
            var merchant = Play.Find<MerchantAI>("Merchant");
            if (pool != null) Kit.Set(merchant, "_cardPool", pool);
            PlayerManager.Instance.AddCoins(200);
            // Teleporting one unit to the player's right puts the merchant within talking range at
            // once. The 200 coins cover the purchases the shop tests make.
            merchant.GetComponent<FollowerEntity>().Teleport(PlayerController.Instance.transform.position + Vector3.right);
            host.Wait(0.1f);
            host.Execute("key E");
            host.Wait(1f);
            return (host, merchant);
        }

        [Fact]
        public void ChestOpensForItsCostAndRevealsThreeDistinctCards()
        {
            var (host, chest) = OpenChest();
            Assert.True(chest.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Open"));
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Cursor.visible);
            string[] names = Lines(host, "Chest_Name");
            // Three lines with three distinct names: no card is offered twice, and the maxed card
            // never shows despite its weight.
            Assert.Equal(3, names.Distinct().Count());
            Assert.DoesNotContain("Chest_Name: T_Maxed", names);
            Assert.Contains(host.Log, l => l.StartsWith("[ChestUIController] Replaced maxed 'T_Maxed'"));
            Assert.Null(host.Line("Chest_BackText"));
        }

        [Fact]
        public void ASecondChestTakesNoCoinsWhileTheFirstOpens()
        {
            GameHost host = Level();
            var chest = Play.Find<ChestInteractable>("Chest");
            var other = Object.Instantiate(chest.gameObject, chest.transform.position, chest.transform.rotation).GetComponent<ChestInteractable>();
            PlayerManager.Instance.AddCoins(200);
            host.Execute("aim 20 1 -34");
            host.Execute("key W 4");
            int coins = Hero.coins;
            // Both chests are tried in the same frame, with no frames between. Only one charge of
            // 50 is taken, so a second chest cannot open while the first's sequence runs.
            chest.TryInteract();
            other.TryInteract();
            Assert.Equal(coins - 50, Hero.coins);
        }

        [Fact]
        public void PickingAChestCardAppliesItAndTheChestCloses()
        {
            var (host, chest) = OpenChest();
            bool completed = false;
            chest.OnSequenceCompleted += () => completed = true;
            string name = host.Line("Chest_Name").Substring("Chest_Name: ".Length);
            float armor = Hero.armor;
            // The first offered card is picked. Every helper card grants armor, so armor rises by
            // exactly 1 whichever card it is, and the log shows stack 1 with no limit.
            Assert.Null(host.Execute("click Chest_Button"));
            Assert.Contains(host.Log, l => l.StartsWith($"[UpgradeSystem] '{name}' (Chest) [1/∞]"));
            Assert.Equal("ItemCard_Name: " + name, host.Line("ItemCard_Name"));
            Assert.Equal(armor + 1f, Hero.armor);
            Assert.Null(host.Line("Chest_Title"));
            // The completion event has fired by the time the click returns. The chest is switched
            // off only after the 2 s wait.
            Assert.True(completed);
            host.Wait(2f);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(chest.gameObject.activeSelf);
        }

        [Fact]
        public void ReserveBoltsCardPickedAtTheChestFillsTheCrossbowsReserve()
        {
            // All three offered cards add 20 reserve bolts, so whichever is clicked, the reserve
            // goes from 10 to 30.
            CardUpgradeSO Bolts(string name) => Data.Card(name, name, CardRarity.Common, 40, 0, (UpgradeType.AddReserveAmmo, 20f, "+20 болтов в запас"));
            var (host, _) = OpenChest(Bolts("T_A"), Bolts("T_B"), Bolts("T_C"));
            Assert.Equal("ammoText: 5 / 10", host.Line("ammoText"));
            host.Execute("click Chest_Button");
            Assert.Equal("ammoText: 5 / 30", host.Line("ammoText"));
        }

        [Fact]
        public void MerchantWandersGreetsFleesAndReopens()
        {
            GameHost host = Level();
            var merchant = Play.Find<MerchantAI>("Merchant");
            var icon = Play.Find<Image>("Merchant_ShopIcon");
            merchant.GetComponent<FollowerEntity>().Teleport(PlayerController.Instance.transform.position + Vector3.right);
            host.Wait(0.1f);
            Assert.Equal("Merchant_Hint: [E] Торговать", host.Line("Merchant_Hint"));
            // The greeting is one of two lines, chosen afresh, so either is accepted.
            Assert.Contains(host.Line("Merchant_Replica"), new[] { "Merchant_Replica: Заходи, путник, взгляни на товар.", "Merchant_Replica: А, рыцарь! Есть кое-что для тебя." });

            GameObject threat = Kit.Obj("Threat", null, merchant.transform.position + Vector3.forward * 3f);
            threat.layer = Scenes.EnemyLayer;
            threat.AddComponent<BoxCollider>();
            // An object on the enemy layer with a collider, 3 units away, is a threat. Within 1.5
            // s the shop closes and the merchant gets more than 6 units from it.
            host.Wait(1.5f);
            Assert.Equal("ShopClosed_Icon", icon.sprite.name);
            Assert.True(Vector3.Distance(threat.transform.position, merchant.transform.position) > 6f);
            Object.Destroy(threat);
            host.Wait(1f);
            Assert.Equal("ShopOpen_Icon", icon.sprite.name);

            float walked = 0f;
            for (int i = 0; i < 16; i++)
            {
                Vector3 was = merchant.transform.position;
                host.Wait(0.5f);
                walked += Vector3.Distance(was, merchant.transform.position);
            }
            Vector3 to = merchant.GetComponent<FollowerEntity>().destination;
            Vector3 node = AstarPath.active.GetNearest(to, NearestNodeConstraint.Walkable).position;
            // The walk is summed over sixteen half-second steps, 8 s in all. The wander
            // destination must sit on a walkable graph node, checked to within 0.01.
            Assert.True(walked > 5f && Vector3.Distance(node, to) < 0.01f, $"walked {walked} to {to}");

            // Switched off and on while fleeing, it still flees the next threat.
            threat = Kit.Obj("Threat", null, merchant.transform.position + Vector3.forward * 3f);
            threat.layer = Scenes.EnemyLayer;
            threat.AddComponent<BoxCollider>();
            host.Wait(1.5f);
            merchant.gameObject.SetActive(false);
            merchant.gameObject.SetActive(true);
            host.Wait(3f);
            // The threat is moved back beside the merchant after the disable and enable, so only a
            // merchant still reacting to threats gets away again.
            threat.transform.position = merchant.transform.position + Vector3.forward * 3f;
            host.Wait(2.5f);
            Assert.True(Vector3.Distance(threat.transform.position, merchant.transform.position) > 6f);
        }

        [Fact]
        public void ShopSellsStaticCardsAndRefillsRandomSlots()
        {
            var (host, merchant) = OpenShop();
            Assert.Equal(new[] { "Shop_Name: Острые болты", "Shop_Name: Зелье лечения" }, Lines(host, "Shop_Name"));
            Assert.Equal("Slot_Name: Автоматический взвод", host.Line("Slot_Name"));
            Assert.Equal(3, Lines(host, "Slot_Name").Length);

            int coins = Hero.coins - 50;
            // The second static card costs 50. Both the shop's and the HUD's coin lines show the
            // drop, and that card's price now reads 75 G.
            host.Execute("click Shop_Button 2");
            Assert.Equal("Shop_Coins: " + coins, host.Line("Shop_Coins"));
            Assert.Equal("coinsText: " + coins, host.Line("coinsText"));
            Assert.Equal("Shop_Price: 75 G", Lines(host, "Shop_Price")[1]);

            host.Execute("click Slot_Button 1");
            Assert.True(Hero.isAutoFire);
            // Buying the first random slot grants auto fire, and the slots refill with three other
            // cards.
            Assert.Equal(new[] { "Slot_Name: Двойной прыжок", "Slot_Name: Широкий колчан", "Slot_Name: Запасливость" }, Lines(host, "Slot_Name"));
            host.Execute("click Slot_Button 3");
            Assert.Equal("Slot_LockText: Пусто", host.Line("Slot_LockText"));
            host.Execute("click Slot_Button 3");
            Assert.Equal("Slot_Notice: Слот закрыт — загляни позже", host.Line("Slot_Notice"));
            RectTransform notice = Engine.LiveObjects.Single(g => g.name == "Slot_Notice" && g.activeInHierarchy).GetComponent<RectTransform>();
            host.Wait(1.3f);
            Vector2 rest = notice.anchoredPosition;
            host.Execute("click Slot_Button 3");
            host.Wait(0.6f);
            // The rest position was taken after the notice finished. After a restart the notice
            // returns to that same spot rather than to wherever the interrupted rise had reached.
            host.Execute("click Slot_Button 3"); // again while it rises: it starts over from its place
            host.Wait(1.3f);
            Assert.Equal(rest, notice.anchoredPosition);

            Hero.coins = 40;
            Transform card = Engine.LiveObjects.First(g => g.name == "Shop_Button" && g.activeInHierarchy).transform.parent;
            Vector3 at = card.localPosition;
            // With 40 coins the purchase fails, the coins stay put and the rarity text turns red.
            host.Execute("click Shop_Button 1");
            Assert.Equal(40, Hero.coins);
            Assert.Equal(new Color(1f, 0.25f, 0.25f), Play.Find<TMPro.TextMeshProUGUI>("Shop_Rarity").color);
            host.Wait(0.1f);
            host.Execute("click Shop_Button 1"); // again while it shakes: it settles where it was
            host.Wait(0.6f);
            // After shaking twice the card ends at its original local position. Both static cards
            // are still listed, so even the one bought earlier stays on sale.
            Assert.Equal(at, card.localPosition);
            Assert.Equal(2, Lines(host, "Shop_Name").Length);

            host.Execute("click Shop_Close");
            Assert.Null(host.Line("Shop_Title"));
            Assert.Equal(1f, Time.timeScale);
            Assert.False(merchant.GetComponent<FollowerEntity>().isStopped);
        }

        [Fact]
        public void AnEmptyEntryInTheMerchantsPoolIsPassedOver()
        {
            CardPoolSO pool = Data.MerchantPool();
            // A null entry at the head of the pool is skipped: the same first card and three slots
            // come up as with the stock pool.
            pool.cards.Insert(0, null);
            var (host, _) = OpenShop(pool);
            Assert.Equal("Slot_Name: Автоматический взвод", host.Line("Slot_Name"));
            Assert.Equal(3, Lines(host, "Slot_Name").Length);
        }

        [Fact]
        public void EscapeClosesTheShopInsteadOfPausing()
        {
            var (host, _) = OpenShop();
            Assert.NotNull(host.Line("Shop_Title"));
            host.Execute("key Escape");
            Assert.Null(host.Line("Shop_Title"));
            Assert.Null(host.Line("Pause_Title"));
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void ChestDropWeightsFallForCardsAlreadyDroppedUntilANewRun()
        {
            CardPoolSO pool = Data.Pool("W", CardField.Chest, Card("W_Legend", 0, 10f, CardRarity.Legendary), Card("W_Common"));
            int first = 0, fourth = 0;
            for (int i = 0; i < 200; i++)
            {
                ChestSystem.ClearHistory();
                // W_Legend holds 10 of the 11 weight units, so it leads a fresh offer in well over
                // 150 of 200 tries. After three offers its weight has fallen, so fewer than 80
                // fourth offers lead with it.
                if (ChestSystem.GenerateOffer(pool)[0].name == "W_Legend") first++;
                ChestSystem.GenerateOffer(pool);
                ChestSystem.GenerateOffer(pool);
                if (ChestSystem.GenerateOffer(pool)[0].name == "W_Legend") fourth++;
            }
            Assert.True(first > 150 && fourth < 80, $"first {first}, fourth {fourth}");

            Play.Boot(); // a new run (PlayerManager.ResetState) forgets the drops
            int fresh = 0;
            for (int i = 0; i < 200; i++)
            {
                // No ClearHistory here: ResetState alone must make the fourth offer behave like a
                // fresh first one.
                for (int k = 0; k < 3; k++) ChestSystem.GenerateOffer(pool);
                PlayerManager.Instance.ResetState();
                if (ChestSystem.GenerateOffer(pool)[0].name == "W_Legend") fresh++;
            }
            Assert.True(fresh > 150, $"fresh {fresh}");
        }

        [Fact]
        public void NoStackLimitAtZeroAndPriceGrowsPerStack()
        {
            var data = new CharacterRuntimeData(ScriptableObject.CreateInstance<CharacterStatsSO>());
            CardUpgradeSO unlimited = Card("R_Unlimited");
            for (int i = 0; i < 10; i++) Assert.True(UpgradeSystem.ApplyCard(unlimited, data, CardField.Shop));
            Assert.True(UpgradeSystem.CanApply(unlimited, data));

            CardUpgradeSO card = Card("R_Priced");
            Assert.Equal(100, UpgradeSystem.GetCurrentPrice(card, data));
            UpgradeSystem.ApplyCard(card, data, CardField.Shop);
            Assert.Equal(125, UpgradeSystem.GetCurrentPrice(card, data));
            UpgradeSystem.ApplyCard(card, data, CardField.Shop);
            // These prices fit 100 × 1.25 per stack, rounded up: 125, then 156.25 becomes 157.
            Assert.Equal(157, UpgradeSystem.GetCurrentPrice(card, data));
        }
    }
}
