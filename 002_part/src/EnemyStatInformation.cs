/*
 * Fills the stat panel for one enemy and pans the main camera onto it. UpdateInformation has to
 * come before OpenPanel, because it sets currentEnemy, which the pan moves toward and which
 * HideMovementRange and ClosePanel act on. OpenPanel raises CameraMoved and starts the pan by
 * name. ClosePanel stops the pan, then either hands the trip back to CameraControl or clears
 * CameraMoved itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// The panel a long press on an enemy opens: the enemy's health, attack, defense and status
/// effects. Opening pans the camera to the enemy (CameraMoved keeps CameraControl from following
/// the player); closing hides the enemy's movement range and lets the camera glide back.
/// </summary>
public class EnemyStatInformation : MonoBehaviour
{
    /// <summary>
    /// Set by the latest Awake; OnDestroy clears it only while it still points at this instance, so
    /// a newer panel keeps its registration.
    /// </summary>
    public static EnemyStatInformation Singleton;

    public GameObject Panel;
    public Text HealthText;
    public Text AttackText;
    public Text DefenseText;
    public Text StatusText;

    public float PanTime = 0.3f;

    public bool CameraMoved;

    EnemyStateController currentEnemy;
    /// <summary>
    /// True from OpenPanel until ClosePanel; with CameraMoved it lets ClosePanel return early when
    /// nothing is open.
    /// </summary>
    bool panelOpen;

    void Awake()
    {
        Singleton = this;
        if (Panel)
        {
            Panel.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if (Singleton == this)
        {
            Singleton = null;
        }
    }

    public void UpdateInformation(EnemyStateController enemy)
    {
        // Hides the range of the enemy shown so far before switching; a null enemy only clears the
        // selection and leaves the texts as they were.
        HideMovementRange();
        currentEnemy = enemy;
        if (enemy == null)
            return;

        int chapter = ObjectiveController.Singleton ? ObjectiveController.Singleton.ChapterIndex : 0;
        // Keeps the index inside the enemy's Stats array: with three entries, a ChapterIndex of 5
        // reads entry 2, and with no ObjectiveController entry 0 is read.
        chapter = Mathf.Clamp(chapter, 0, enemy.Stats.Length - 1);
        CharacterStateController.CharacterStats stats = enemy.Stats[chapter];

        // Without a CharacterHP the enemy shows at full health, e.g. 10/10.
        int health = enemy.CharacterHP ? enemy.CharacterHP.GetCurrentHealth() : stats.MaxHealth;
        if (HealthText)
            HealthText.text = health + "/" + stats.MaxHealth;
        if (AttackText)
            AttackText.text = stats.AttackDamage.ToString();
        if (DefenseText)
            DefenseText.text = stats.Defense.ToString();
        if (StatusText)
        {
            EnemyStatusEffects effects = enemy.GetComponent<EnemyStatusEffects>();
            StatusText.text = effects ? effects.AllCurrentEffectNames() : string.Empty;
        }
    }

    public void OpenPanel()
    {
        panelOpen = true;
        if (Panel)
        {
            Panel.SetActive(true);
        }

        if (currentEnemy && Camera.main)
        {
            // Stopping by name ends a pan still running from an earlier open; only coroutines
            // started by name can be stopped this way.
            StopCoroutine("PanToEnemy");
            CameraMoved = true;
            StartCoroutine("PanToEnemy");
        }
    }

    IEnumerator PanToEnemy()
    {
        Transform cam = Camera.main.transform;
        Vector3 start = cam.position;
        Vector3 end = new Vector3(currentEnemy.transform.position.x, currentEnemy.transform.position.y, start.z);
        float elapsed = 0f;
        // Lerp clamps the fraction at 1, so the last frame lands on the enemy: with PanTime 0.3
        // and 0.1 s frames the camera sits at one third, two thirds, then all the way. The loop
        // also ends if the enemy is destroyed.
        while (elapsed < PanTime && currentEnemy)
        {
            elapsed += Time.deltaTime;
            cam.position = Vector3.Lerp(start, end, elapsed / PanTime);
            yield return null;
        }
    }

    public void ClosePanel()
    {
        HideMovementRange();

        if (!panelOpen && !CameraMoved)
            return;

        panelOpen = false;
        if (Panel)
        {
            Panel.SetActive(false);
        }

        StopCoroutine("PanToEnemy");
        if (CameraMoved)
        {
            // The camera control glides back to the player and clears CameraMoved when done.
            CameraControl cameraControl = Camera.main ? Camera.main.GetComponent<CameraControl>() : null;
            if (cameraControl)
            {
                cameraControl.StartResetCamera();
            }
            else
            {
                CameraMoved = false;
            }
        }
        currentEnemy = null;
    }

    void HideMovementRange()
    {
        if (currentEnemy == null)
            return;

        // Find with a plain name looks only at the enemy's direct children.
        Transform movement = currentEnemy.transform.Find("MovementRangeSprites");
        if (movement)
        {
            movement.gameObject.SetActive(false);
        }
    }
}
