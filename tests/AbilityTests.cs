using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TurnTests;

// Issue 17: the gadget's abilities from their cards in combat, and the status effects they leave.
// The player (20 TP) stands at (1,1) beside an enemy at (2,1) that faces it.
public class AbilityTests
{

    // The combat UI's cards: three normal ones and the special one, under an AbilityHint.
    static AbilityUI[] BuildCards(Map map)
    {
        var hint = Child(map.canvas, "AbilityHint").AddComponent<AbilityHint>();
        hint.AbilityCards = new AbilityUI[4];
        for (int i = 0; i < 4; i++)
        {
            var go = Child(hint.gameObject, "Card" + i);
            AbilityUI card = i < 3 ? go.AddComponent<AbilityUI>() : go.AddComponent<SpecialAbilityUI>();
            card.AbilityCard = (RectTransform)Child(go, "Card").AddComponent<Image>().transform;
            var box = Child(go, "HintBox");
            box.AddComponent<CanvasGroup>();
            card.HintBox = (RectTransform)box.AddComponent<Image>().transform;
            card.AbilityTitle = UiText(box, "Title");
            card.AbilityHelp = UiText(box, "Help");
            card.CountDownObject = Child(go, "CountDown");
            UiText(card.CountDownObject, "Text");
            card.CardHolder = Child(go, "Holder").AddComponent<Image>();
            UiText(card.CardHolder.gameObject, "Cost");
            hint.AbilityCards[i] = card;
        }
        return hint.AbilityCards;
    }

    static Map Map()
    {
        return Build(Grid(5, 6), new Vector2(1, 1));
    }

    static Map Fight(Map map, out EnemyStateController enemy, out AbilityUI[] cards, int gadgetLevel, Ability special, params Ability[] abilities)
    {
        return Fight(map, out enemy, out cards, gadgetLevel, 1, special, abilities);
    }

    static Map Fight(Map map, out EnemyStateController enemy, out AbilityUI[] cards, int gadgetLevel, int attack, Ability special, params Ability[] abilities)
    {
        map.gadget.Abilities = abilities;
        map.gadget.StatUpgradeValues.CurrentLevel = gadgetLevel;
        map.gadget.SpecialAbilityPrefab = special;
        cards = BuildCards(map);
        enemy = Enemy(map, new Vector2(2, 1), 100, attack);
        Start(map);
        return map;
    }

    static T AbilityPrefab<T>(int cost, int coolDown) where T : Ability
    {
        var a = Prefab<T>(typeof(T).Name);
        a.TechPointCost = cost;
        a.CoolDown = coolDown;
        return a;
    }

    // The ability animation's hit, then its end (its state carries the "Attack" callback).
    static void Hit(Map map)
    {
        Events(map.player).OnHit();
        ExitState(map.player, "Attack");
        Frames(20);
    }

    // One round: the player defends, the enemy attacks from its combat idle, the player's turn
    // comes back.
    static void Round(Map map, EnemyStateController enemy)
    {
        Tap(map, map.player.transform.position);
        Frames(1);
        Events(map.player).OnDefend();
        Frames(20);
        Assert.Equal(GameTurnController.gameTurn.enemy, map.turns.turn);
        EnterState(enemy, "CombatIdle");
        Events(enemy).OnHit();
        ExitState(enemy, "Attack");
        Frames(20);
        Assert.Equal(GameTurnController.gameTurn.player, map.turns.turn);
    }

    [Fact]
    public void PowerShieldRaisesDefenceForItsTurnsShocksAttackersAndCoolsDown()
    {
        var map = Map();
        var shield = AbilityPrefab<PowerShield>(5, 3);
        shield.ShieldEffect = Child(shield.gameObject, "Effect").AddComponent<ParticleSystem>();
        shield.GroundEffect = Child(shield.gameObject, "Ground").AddComponent<ParticleSystem>();
        shield.Shield = Child(shield.gameObject, "Shield").AddComponent<SpriteRenderer>();
        shield.ActiveTurnCount = 2;
        Fight(map, out var enemy, out var cards, 0, null, shield);
        map.player.Stats[0].Defense = 10;

        cards[0].OnCardPressed();
        Assert.Equal("Ability_Normal", map.player.CurrentCharacter.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.name);
        Hit(map);

        Assert.True(map.player.Shielded);
        Assert.Equal(14, map.player.Stats[0].Defense);
        Assert.Equal("15/20", map.player.TechPoints.text);
        Assert.True(cards[0].Used);
        Assert.Equal("3", cards[0].CountDownObject.GetComponentInChildren<Text>().text);

        // The enemy's hit on the shielded player shocks it back.
        Round(map, enemy);
        Assert.Equal(100 - 10, enemy.CharacterHP.GetCurrentHealth());
        Assert.True(map.player.Shielded);

        Round(map, enemy);
        Assert.False(map.player.Shielded);
        Assert.Equal(10, map.player.Stats[0].Defense);
        Assert.True(cards[0].Used);
        // The gone shield's pulse stops too.
        Transform pulse = ((PowerShield)map.gadget.ActiveAbilities[0]).Shield.transform;
        Vector3 size = pulse.localScale;
        Frames(5);
        Assert.Equal(size, pulse.localScale);

        Round(map, enemy);
        Assert.False(cards[0].Used);
        Assert.False(cards[0].CountDownObject.activeSelf);
    }

    // The special card (gadget level 5) holds the flash: it blinds and damages the enemies around
    // the player, not one four tiles above, and the card frees again after its cooldown.
    [Fact]
    public void RazzleDazzleFlashesAndBlindsAndDamagesTheEnemiesAround()
    {
        var map = Map();
        var flash = AbilityPrefab<RazzleDazzle>(4, 2);
        flash.Damage = 7;
        flash.TileRange = 3;
        flash.ScreenFlash = Child(flash.gameObject, "Flash").AddComponent<CanvasGroup>();
        var above = Enemy(map, new Vector2(1, 5), 100, 1);
        above.NumPatrolCells = 0;
        Fight(map, out var enemy, out var cards, 5, flash);
        var card = cards[3];

        card.OnCardPressed();
        Assert.Equal("Ability_RazzleDazzle", map.player.CurrentCharacter.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.name);
        Events(map.player).OnHit();
        Frames(4);
        CanvasGroup screen = ((RazzleDazzle)map.gadget.ActiveAbilities[0]).ScreenFlash;
        Assert.Same(map.canvas.transform, screen.transform.parent);
        Assert.True(screen.alpha > 0.5f);
        ExitState(map.player, "Attack");
        Frames(20);

        Assert.Equal(0f, screen.alpha);
        Assert.Equal(93, enemy.CharacterHP.GetCurrentHealth());
        Assert.Contains(TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.BLIND), enemy.GetComponent<EnemyStatusEffects>().AllCurrentEffectNames());
        Assert.Equal(100, above.CharacterHP.GetCurrentHealth());
        Assert.Equal("", above.GetComponent<EnemyStatusEffects>().AllCurrentEffectNames());
        Assert.Equal("16/20", map.player.TechPoints.text);
        Assert.True(card.Used);

        Round(map, enemy);
        Assert.True(card.Used);
        Round(map, enemy);
        Assert.False(card.Used);
        Frames(10);
        Assert.Equal(1f, card.AbilityCard.GetComponent<Image>().color.a);
    }

    // The laser is aimed: its card arms it, then a tap on the foe fires it at that foe.
    [Fact]
    public void SpookLaserFrightensAndDamagesItsTarget()
    {
        var map = Map();
        var laser = AbilityPrefab<SpookLaser>(6, 2);
        laser.TargetSelectable = true;
        laser.Damage = 9;
        laser.Phantom = Child(laser.gameObject, "Phantom").AddComponent<SpriteRenderer>();
        Fight(map, out var enemy, out var cards, 0, null, laser);

        cards[0].OnCardPressed();
        Frames(2);
        Assert.True(map.input.IsTurnActive);
        Tap(map, enemy.transform.position);
        Frames(3);
        Assert.Equal("Ability_Normal", map.player.CurrentCharacter.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.name);
        Hit(map);

        Assert.Equal(91, enemy.CharacterHP.GetCurrentHealth());
        Assert.Contains(TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.FEAR), enemy.GetComponent<EnemyStatusEffects>().AllCurrentEffectNames());
        Assert.Equal("14/20", map.player.TechPoints.text);
        Assert.True(cards[0].Used);
        Assert.Null(map.player.GetCurrentAbility());
    }

    // The bomb's first press places it under the player and leaves the card ready; the second
    // blasts the tiles around it ring by ring, hurting the enemy and breaking the metal crate,
    // out to the last ring of its range (an enemy two tiles off is inside a range of 7 only).
    [Theory]
    [InlineData(5, 100)]
    [InlineData(7, 89)]
    public void StinkBombIsPlacedThenDetonatedBreakingCratesAndHurtingEnemies(int range, int farHealth)
    {
        var map = Map();
        var far = Enemy(map, new Vector2(3, 1), 100, 1, false);
        far.NumPatrolCells = 0;
        var bomb = AbilityPrefab<StinkBombAbility>(3, 0);
        bomb.TileRange = range;
        bomb.Damage = 11;
        bomb.Bomb = Engine.MakePrefab(new GameObject("Bomb"));
        bomb.ExplosionEffect = Engine.MakePrefab(new GameObject("Explosion"));
        bomb.BombClickerImage = new Sprite();
        var crate = Root(map, "Crate").AddComponent<Crate>();
        crate.transform.position = new Vector3(1, 2, 0);
        crate.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        crate.MetalCrate = true;
        crate.LootValue = 0;
        Fight(map, out var enemy, out var cards, 0, null, bomb);

        cards[0].OnCardPressed();
        Hit(map);
        Assert.NotNull(GameObject.Find("Bomb(Clone)"));
        Assert.False(cards[0].Used);
        Assert.Same(bomb.BombClickerImage, cards[0].AbilityCard.GetComponent<Image>().sprite);
        Assert.Equal("17/20", map.player.TechPoints.text);

        Round(map, enemy);
        cards[0].OnCardPressed();
        Hit(map);
        Frames(30);

        Assert.Null(GameObject.Find("Bomb(Clone)"));
        Assert.Equal(89, enemy.CharacterHP.GetCurrentHealth());
        Assert.Equal(farHealth, far.CharacterHP.GetCurrentHealth());
        Assert.False(crate.MetalCrate);
        Assert.Equal(1, PlayerPrefs.GetInt("LootedAmount"));
        Assert.Equal("14/20", map.player.TechPoints.text);
        Assert.True(cards[0].Used);
    }

    // Fear stops the enemy's attacks for its two turns, then runs out; applied again, it works
    // again.
    [Fact]
    public void FearStopsTheEnemysAttacksUntilItExpires()
    {
        var map = Map();
        map.player.Stats[0].MaxHealth = 500;
        Fight(map, out var enemy, out var cards, 0, 30, null);
        var hp = map.player.CharacterHP;

        enemy.AddStatusEffectSingle(EnemyStatusEffects.StatusType.FEAR);
        Round(map, enemy);
        Round(map, enemy);
        Assert.Equal(500, hp.GetCurrentHealth());

        Round(map, enemy);
        Assert.True(hp.GetCurrentHealth() < 500);
        Assert.Equal("", enemy.GetComponent<EnemyStatusEffects>().AllCurrentEffectNames());

        int before = hp.GetCurrentHealth();
        enemy.AddStatusEffectSingle(EnemyStatusEffects.StatusType.FEAR);
        Round(map, enemy);
        Assert.Equal(before, hp.GetCurrentHealth());
    }
}
