using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A character's health and its display. The maximum comes from the character's stats: the
/// player's Stats[0], an enemy's Stats for the current chapter.
/// </summary>
public class HealthPoints : MonoBehaviour
{
    // Scaled on x from 0 to its start width as health drops.
    public Transform HealthBar;
    // Shows "current/max".
    public Text HealthText;

    int currentHealth;
    int maxHealth;
    Vector3 barScale = Vector3.one;
    bool barScaleRead;
    bool setUp;

    void Start()
    {
        // A character whose controller never set the display up still starts at full health.
        if (!setUp)
        {
            SetUpHealthDisplay();
        }
    }

    CharacterStateController Owner()
    {
        CharacterStateController owner = GetComponentInParent<CharacterStateController>();
        if (owner == null && PlayerStateController.Player && PlayerStateController.Player.CharacterHP == this)
        {
            owner = PlayerStateController.Player;
        }
        return owner;
    }

    int ReadMaxHealth()
    {
        CharacterStateController owner = Owner();
        if (owner == null || owner.Stats == null || owner.Stats.Length == 0)
            return maxHealth;

        int index = 0;
        if (owner is EnemyStateController && ObjectiveController.Singleton)
        {
            index = Mathf.Clamp(ObjectiveController.Singleton.ChapterIndex, 0, owner.Stats.Length - 1);
        }
        return owner.Stats[index].MaxHealth;
    }

    /// <summary>
    /// Reads the maximum from the owner's stats and starts at current, or full health when current
    /// is left out.
    /// </summary>
    public void SetUpHealthDisplay(int current = -1)
    {
        setUp = true;
        maxHealth = ReadMaxHealth();
        currentHealth = current < 0 ? maxHealth : Mathf.Clamp(current, 0, maxHealth);
        UpdateDisplay();
    }

    public void IncrementHealth(int value)
    {
        currentHealth = Mathf.Clamp(currentHealth + value, 0, maxHealth);
        UpdateDisplay();
    }

    /// <summary>
    /// Returns the health left; 0 means the character is down.
    /// </summary>
    public int DecrementHealth(int value)
    {
        currentHealth = Mathf.Clamp(currentHealth - value, 0, maxHealth);
        UpdateDisplay();
        return currentHealth;
    }

    public int GetCurrentHealth()
    {
        return currentHealth;
    }

    void UpdateDisplay()
    {
        if (HealthBar)
        {
            if (!barScaleRead)
            {
                barScale = HealthBar.localScale;
                barScaleRead = true;
            }
            float ratio = maxHealth > 0 ? (float)currentHealth / maxHealth : 0f;
            HealthBar.localScale = new Vector3(barScale.x * ratio, barScale.y, barScale.z);
        }

        if (HealthText)
        {
            HealthText.text = currentHealth + "/" + maxHealth;
        }
    }
}
