/*
 * Builds the level's chest and merchant part. BuildChestAndShop first makes four templates inside
 * one Engine.Assets() scope: a chest costing 50 coins, plus card views for the chest, the shop and
 * the shop's slots. It then spawns one chest through LeanPool, scatters coins and wires the chest
 * and shop panels and the merchant. It reads lv.Canvas and lv.Shared["CoinPickupPrefab"], so the
 * HUD and the enemies' loot must already exist. It stores "ChestPrefab", "Chest" and "Merchant" in
 * lv.Shared for later parts, and Kit.Set fills each component's private fields by name.
 */
using Lean.Pool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TheRebirthKnight.Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The chest sits at x 20, z -34, and the merchant starts 4 further along x and 4 further
        /// along -z.
        /// </summary>
        public static readonly Vector3 ChestPosition = new Vector3(20f, 0f, -34f), MerchantStart = new Vector3(24f, 0f, -38f);

        /// <summary>The chest (a pooled prefab, one placed now), the chest's and the shop's card panels, the merchant.</summary>
        static void BuildChestAndShop(Level lv)
        {
            Transform canvas = lv.Canvas;
            GameObject chest;
            CardView chestCard, shopCard, slotCard;
            using (Engine.Assets())
            {
                chest = ChestPrefab(50);
                chestCard = CardPrefab("Chest", CardField.Chest, "Выбрать");
                shopCard = CardPrefab("Shop", CardField.Shop, "Купить");
                slotCard = CardPrefab("Slot", CardField.RandomSlot, "Взять");
            }
            // Both the template and the placed chest go into lv.Shared, and the extras part looks
            // both up to add billboards to their world-space canvases.
            lv.Shared["ChestPrefab"] = chest;
            GameObject placed = LeanPool.Spawn(chest, ChestPosition, Quaternion.identity);
            placed.name = "Chest";
            lv.Shared["Chest"] = placed;
            // A few coins on the way from the start to the chest.
            for (int i = 0; i < 5; i++)
                LeanPool.Spawn((GameObject)lv.Shared["CoinPickupPrefab"], Vector3.Lerp(PlayerStart, ChestPosition, 0.25f + 0.15f * i), Quaternion.identity).GetComponent<CoinPickup>().Init(25);

            ChestUI(canvas, chestCard);

            var shopUI = Kit.Add<ShopUIController>("ShopUI", canvas);
            CanvasGroup panel = Kit.Panel("ShopPanel", shopUI.transform);
            Kit.Text("Shop_Title", panel.transform, "Лавка торговца");
            Kit.Set(shopUI, "_panel", panel.gameObject);
            Kit.Set(shopUI, "_coinsText", Kit.Text("Shop_Coins", panel.transform));
            Kit.Set(shopUI, "_staticContainer", Kit.UI("ShopStatic", panel.transform));
            Kit.Set(shopUI, "_randomContainer", Kit.UI("ShopRandom", panel.transform));
            Kit.Set(shopUI, "_closeButton", Kit.Button("Shop_Close", panel.transform, "Закрыть"));
            // The shop gets two card templates: shopCard ("Shop" prefix) for the static container
            // and slotCard (RandomSlot field) for the random one.
            Kit.Set(shopUI, "_cardStaticViewPrefab", shopCard);
            Kit.Set(shopUI, "_cardViewPrefab", slotCard);

            // The MerchantAI component is stored, not its GameObject; Shared(lv, key) in the level
            // flow file unwraps a Component to its gameObject.
            lv.Shared["Merchant"] = BuildMerchant();
        }

        /// <summary>The chest's card panel (ChestUIController) on <paramref name="canvas"/>.</summary>
        static void ChestUI(Transform canvas, CardView card)
        {
            var chestUI = Kit.Add<ChestUIController>("ChestUI", canvas);
            CanvasGroup panel = Kit.Panel("ChestPanel", chestUI.transform);
            Kit.Text("Chest_Title", panel.transform, "Выбери награду");
            Kit.Set(chestUI, "_panel", panel.gameObject);
            Kit.Set(chestUI, "_cardsContainer", Kit.UI("ChestCards", panel.transform));
            Kit.Set(chestUI, "_cardViewPrefab", card);
        }

        /// <summary>A world-space label over an object (hints, speech).</summary>
        static TextMeshProUGUI Label(string name, Transform parent, float height, string text, bool active)
        {
            // Kit.Canvas makes a canvas named name_Canvas under parent, and the text goes inside
            // it. The next line raises that canvas, not the text, by height above the parent's
            // origin: 1.8 for the chest hint, 1.6 for the merchant's.
            var t = Kit.Text(name, Kit.Canvas(name + "_Canvas", parent), text);
            t.transform.parent.localPosition = new Vector3(0f, height, 0f);
            // Hints start inactive, and the owner receives the text's GameObject rather than the
            // text component.
            t.gameObject.SetActive(active);
            return t;
        }

        /// <summary>A chest costing <paramref name="cost"/> coins (0: free), its hint saying so.</summary>
        static GameObject ChestPrefab(int cost)
        {
            GameObject go = Kit.Obj("Chest");
            // Each state is paired with a length; Close is the shortest at 0.8, the same as the
            // close sound below.
            Animator anim = Kit.Animator(go, ("Idle", 1f), ("Open", 1f), ("Close", 0.8f));
            Kit.Trigger(go, new Vector3(4f, 2f, 4f), new Vector3(0f, 1f, 0f));
            var chest = go.AddComponent<ChestInteractable>();
            Kit.Set(chest, "_cost", cost);
            Kit.Set(chest, "_openSound", Kit.Clip("Chest_Open", 1f));
            Kit.Set(chest, "_closeSound", Kit.Clip("Chest_Close", 0.8f));
            Kit.Set(chest, "_cardPool", Data.ChestPool());
            Kit.Set(chest, "_animator", anim);
            // With cost 50 the hint reads "[E] Открыть сундук — 50 монет"; cost 0 leaves out the
            // price part.
            string hint = cost > 0 ? $"[E] Открыть сундук — {cost} монет" : "[E] Открыть сундук";
            Kit.Set(chest, "_interactHint", Label("Chest_Hint", go.transform, 1.8f, hint, false).gameObject);
            // The highlight is a separate loose object with only a ParticleSystem, handed over as
            // a prefab rather than placed on the chest; the anchor sits half a metre up under the
            // chest.
            GameObject glow = Kit.Obj("Chest_Highlight");
            glow.AddComponent<ParticleSystem>();
            Kit.Set(chest, "_highlightPrefab", glow);
            Kit.Set(chest, "_highlightAnchor", Kit.Obj("HighlightAnchor", go.transform, new Vector3(0f, 0.5f, 0f)).transform);
            return go;
        }

        /// <summary>A card of the given field; its elements are named Prefix_Name, Prefix_Price, Prefix_Button etc.</summary>
        static CardView CardPrefab(string prefix, CardField field, string action)
        {
            // With a null parent, the card root is a free-standing template named prefix + "Card",
            // e.g. "ChestCard".
            RectTransform root = Kit.UI(prefix + "Card", null);
            var cv = root.gameObject.AddComponent<CardView>();
            Kit.Set(cv, "_field", field);
            Kit.Set(cv, "coverImage", Kit.Image(prefix + "_CoverArt", root));
            Kit.Set(cv, "iconImage", Kit.Image(prefix + "_Icon", root));
            Kit.Set(cv, "nameText", Kit.Text(prefix + "_Name", root));
            Kit.Set(cv, "rarityText", Kit.Text(prefix + "_Rarity", root));
            Kit.Set(cv, "descriptionText", Kit.Text(prefix + "_Desc", root));
            Kit.Set(cv, "priceText", Kit.Text(prefix + "_Price", root));
            Kit.Set(cv, "button", Kit.Button(prefix + "_Button", root, action));
            // Chest cards get a hidden back showing "???". Shop and slot cards instead get a
            // hidden lock overlay and a hidden notice panel, so each card sets either _cover or
            // _lockOverlay and _notifyText.
            if (field == CardField.Chest)
            {
                Image back = Kit.Image(prefix + "_Back", root);
                Kit.Text(prefix + "_BackText", back.transform, "???");
                back.gameObject.SetActive(false);
                Kit.Set(cv, "_cover", back.gameObject);
            }
            else
            {
                Image lockImg = Kit.Image(prefix + "_Lock", root);
                Kit.Text(prefix + "_LockText", lockImg.transform, "Пусто");
                lockImg.gameObject.SetActive(false);
                Kit.Set(cv, "_lockOverlay", lockImg.gameObject);
                CanvasGroup notice = Kit.Panel(prefix + "_Notice", root, active: false);
                // The text component sits on the panel object itself, and that object is what
                // _notifyText receives.
                notice.gameObject.AddComponent<TextMeshProUGUI>().text = "Слот закрыт — загляни позже";
                Kit.Set(cv, "_notifyText", notice.gameObject);
            }
            return cv;
        }

        static MerchantAI BuildMerchant()
        {
            // Unlike the chest, the merchant is built directly in the scene at MerchantStart,
            // outside the templates scope.
            var ai = Kit.Add<MerchantAI>("Merchant", null, MerchantStart);
            GameObject go = ai.gameObject;
            MerchantDataSO data = Data.Merchant();
            Animator anim = Kit.Animator(go, ("Idle", 1f), ("Walk", 1f), ("Run", 0.6f));
            Kit.Set(ai, "_data", data);
            Kit.Set(ai, "_cardPool", Data.MerchantPool());
            Kit.Set(ai, "_staticCard1", Data.SharpBolts());
            Kit.Set(ai, "_staticCard2", Data.HealPotion());
            // Layer 0 (Unity's Default layer) is passed to Mask for obstacles, next to EnemyLayer
            // and PlayerLayer.
            Kit.Set(ai, "_enemyMask", Mask(EnemyLayer));
            Kit.Set(ai, "_obstacleMask", Mask(0));
            Kit.Set(ai, "_playerMask", Mask(PlayerLayer));
            // The overhead canvas, 2.2 up, holds the shop icon (its sprite from the merchant data)
            // and the speech bubble, which starts hidden.
            Transform ui = Kit.Canvas("Merchant_UI", go.transform);
            ui.localPosition = new Vector3(0f, 2.2f, 0f);
            Image icon = Kit.Image("Merchant_ShopIcon", ui);
            icon.sprite = data.ShopOpenIcon;
            Kit.Set(ai, "_shopIcon", icon);
            RectTransform bubble = Kit.UI("Merchant_Bubble", ui);
            bubble.gameObject.AddComponent<Image>();
            Kit.Set(ai, "_replicaText", Kit.Text("Merchant_Replica", bubble));
            bubble.gameObject.SetActive(false);
            Kit.Set(ai, "_replicaBubble", bubble.gameObject);
            Kit.Set(ai, "_interactHint", Label("Merchant_Hint", go.transform, 1.6f, "[E] Торговать", false).gameObject);
            Kit.Set(ai, "_animator", anim);
            Kit.Set(ai, "_objectMerchant", go);
            Kit.Set(ai, "_footstepClips", new[] { Kit.Clip("Merchant_Step1", 0.3f), Kit.Clip("Merchant_Step2", 0.3f) });
            return ai;
        }
    }
}
