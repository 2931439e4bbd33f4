/*
 * Handles press and hold on an enemy. Holding for over half a second without the pointer drifting
 * more than moveFactor opens the stat panel and shows that enemy's movement range, while a press
 * on the enemy whose panel is open closes it instead. The static CurrentEnemy records the enemy
 * pressed last.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EnemyClickDetection : WorldClickDetection
{
    public static EnemyClickDetection CurrentEnemy;
    private float pointerDownTime;
    private bool statsOpen;
    private EnemyStateController enemy;

    private Vector2 clickPos;
    private float moveFactor;

    void Start()
    {
        enemy = GetComponentInParent<EnemyStateController>();
        // Drift tolerance is 5% of the screen width, capped at 100 pixels: 1280 wide gives 64, and
        // 2560 wide gives 128, capped to 100.
        moveFactor = (0.05f) * Screen.width;
        moveFactor = Mathf.Clamp(moveFactor, 0, 100);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if (PointerDown)
        {
            PointerUp = true;
        }
        PointerDown = false;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // A press on the enemy whose panel is open closes it and does not start a new hold.
        if(statsOpen && CurrentEnemy == this)
        {
            EnemyStatInformation.Singleton.ClosePanel();
            statsOpen = false;
        }
        else
        {
            PointerDown = true;
            pointerDownTime = Time.time;
            statsOpen = false;
            clickPos = eventData.position;
        }

        CurrentEnemy = this;
    }

    void Update()
    {
        // Both the enemy and the player must be in NORMAL state, and drift is measured against
        // Input.mousePosition on each frame.
        if (PlayerStateController.Player && enemy.CurrentState == CharacterStateController.State.NORMAL && PlayerStateController.Player.CurrentState == CharacterStateController.State.NORMAL
            && PointerDown == true && Vector2.Distance(clickPos, Input.mousePosition) < moveFactor && Time.time - pointerDownTime > 0.5f)
        {
            if(TutorialManager.Singleton)
            {
                TutorialManager.Singleton.UpdateCurrentTutorial(TutorialManager.TutorialType.STEALTH);
            }
            // Clearing PointerDown makes the panel open only once per hold.
            PointerDown = false;
            statsOpen = true;
            EnemyStatInformation.Singleton.UpdateInformation(GetComponentInParent<EnemyStateController>());
            EnemyStatInformation.Singleton.OpenPanel();
            GameObject movement = GetComponentInParent<EnemyStateController>().transform.Find("MovementRangeSprites").gameObject;
            movement.SetActive(true);
            MovementRangeCell[] cells = movement.GetComponentsInChildren<MovementRangeCell>(true);
            foreach(MovementRangeCell cell in cells)
            {
                cell.EnableObject();
            }
        }
        else if (PlayerStateController.Player && Vector2.Distance(clickPos,Input.mousePosition) > moveFactor)
        {
            PointerDown = false;
        }
    }

    void OnDestroy()
    {
        // Clears the static only while this enemy is current.
        if (EnemyClickDetection.CurrentEnemy == this)
            EnemyClickDetection.CurrentEnemy = null;
    }
}
