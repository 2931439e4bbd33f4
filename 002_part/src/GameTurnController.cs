using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs the turn loop: the player's turn, then each active enemy in the order they were
/// activated, then the player again. In stealth missions every character restarts its own turns
/// and EndTurn does nothing.
/// </summary>
public class GameTurnController : MonoBehaviour
{
	public enum gameTurn
	{
		player,
		enemy
	}

	public static GameTurnController Singleton;

	public bool StealthMission;

	public List<EnemyStateController> Enemies = new List<EnemyStateController>();

	public gameTurn turn = gameTurn.player;

	// Pause after an attack or defend so its hit and texts show before the next character acts.
	public float AttackPause = 0.5f;

	int enemyIndex = -1;
	EnemyStateController actingEnemy;
	bool actingEnemyDied;
	bool advancing;

	void Awake()
	{
		Singleton = this;

		// The mission type is known from the objective before any enemy wakes.
		if (ObjectiveController.Singleton && ObjectiveController.Singleton.CurrentObjective)
		{
			StealthMission = ObjectiveController.Singleton.CurrentObjective is StealthMissionObjective;
		}
	}

	void OnDestroy()
	{
		if (Singleton == this)
		{
			Singleton = null;
		}
	}

	void Update()
	{
		// An enemy that died during its own turn and is gone without ending it hands the turn on.
		if (!StealthMission && turn == gameTurn.enemy && actingEnemyDied && actingEnemy == null && !advancing)
		{
			EndTurn(false);
		}
	}

	public void EnemyActivated(EnemyStateController enemy)
	{
		if (enemy == null || Enemies.Contains(enemy))
			return;

		Enemies.Add(enemy);

		// Stealth enemies run their own turns from the start.
		if (StealthMission)
		{
			StartCoroutine(StartStealthTurn(enemy));
		}
	}

	IEnumerator StartStealthTurn(EnemyStateController enemy)
	{
		yield return null;
		if (enemy != null && enemy.gameObject.activeInHierarchy)
		{
			enemy.StartTurn();
		}
	}

	public void EnemyDied(EnemyStateController enemy)
	{
		int index = Enemies.IndexOf(enemy);
		if (index < 0)
			return;

		Enemies.RemoveAt(index);
		// Keeps the loop pointing at the same next enemy.
		if (index <= enemyIndex)
		{
			enemyIndex--;
		}

		if (enemy == actingEnemy && turn == gameTurn.enemy)
		{
			actingEnemyDied = true;
		}
	}

	public void CheckAllCombatStances()
	{
		if (PlayerStateController.Player)
		{
			PlayerStateController.Player.CheckCombatStance();
		}

		foreach (EnemyStateController enemy in Enemies.ToArray())
		{
			if (enemy != null && enemy.gameObject.activeInHierarchy)
			{
				enemy.CheckCombatStance();
			}
		}
	}

	public void EndTurn(bool attacked = false)
	{
		if (StealthMission || advancing)
			return;

		if (turn == gameTurn.player)
		{
			if (PlayerStateController.Player)
			{
				PlayerStateController.Player.TurnEnded();
			}
			turn = gameTurn.enemy;
			enemyIndex = -1;
		}
		else if (actingEnemy != null)
		{
			actingEnemy.TurnEnded();
		}

		actingEnemy = null;
		actingEnemyDied = false;
		advancing = true;
		StartCoroutine(NextTurn(attacked ? AttackPause : 0f));
	}

	IEnumerator NextTurn(float delay)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		else
		{
			yield return null;
		}

		advancing = false;

		// The next living, active enemy in order takes its turn.
		while (++enemyIndex < Enemies.Count)
		{
			EnemyStateController enemy = Enemies[enemyIndex];
			if (enemy != null && enemy.gameObject.activeInHierarchy)
			{
				actingEnemy = enemy;
				enemy.StartTurn();
				yield break;
			}
		}

		StartPlayerTurn();
	}

	void StartPlayerTurn()
	{
		turn = gameTurn.player;
		enemyIndex = -1;

		PlayerStateController player = PlayerStateController.Player;
		if (!player)
			return;

		player.UpdateAbilities();
		player.UpdateTurnBasedAbilities();
		player.StartTurn();

		if (player.PlayerTurnNotifier)
		{
			player.PlayerTurnNotifier.ShowYourTurn();
		}
	}
}
