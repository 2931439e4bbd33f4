using DG.Tweening;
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
        map.gadget.Abilities = abilities;
        map.gadget.StatUpgradeValues.CurrentLevel = gadgetLevel;
        map.gadget.SpecialAbilityPrefab = special;
        cards = BuildCards(map);
        enemy = Enemy(map, new Vector2(2, 1), 100, 1);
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

        Round(map, enemy);
        Assert.False(cards[0].Used);
        Assert.False(cards[0].CountDownObject.activeSelf);
    }
}
