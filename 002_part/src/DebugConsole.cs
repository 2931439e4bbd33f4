/*
 * Debug panel that mirrors Unity log messages into a Text and offers menu actions that reset or
 * unlock saved progress through PlayerPrefs, reveal every room, or toggle the resolution.
 * HandleLog is subscribed only while the component is enabled and keeps the last ten queued
 * entries. Most actions close the menu afterwards, and those that change progress load another
 * scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DebugConsole : MonoBehaviour
{
    private string myLog;
    private Queue myLogQueue = new Queue();

    private float timer = -10000000;
    public Text Print;
    public GameObject Menu;
    private bool clicked = false;

    private int initialScreenWidth;
    private int initialScreenHeight;

    void OnEnable() { Application.logMessageReceived += HandleLog; }
    void OnDisable() { Application.logMessageReceived -= HandleLog; }

    void Awake()
    {
        // Captured once, so ChangeRes can switch between this size and half of it.
        initialScreenWidth = Screen.currentResolution.width;
        initialScreenHeight = Screen.currentResolution.height;
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        myLog = logString;
        string newString = "\n [" + type + "] : " + myLog;
        myLogQueue.Enqueue(newString);
        // An exception adds its stack trace as a second, separate entry.
        if (type == LogType.Exception)
        {
            newString = "\n" + stackTrace;
            myLogQueue.Enqueue(newString);
        }
        // The cap counts entries, not messages: five exceptions, at two entries each, fill it.
        while (myLogQueue.Count > 10)
        {
            myLogQueue.Dequeue();
        }
        // The text is rebuilt from the whole queue on every message, oldest first.
        myLog = string.Empty;
        foreach (string mylog in myLogQueue)
        {
            myLog += mylog;
        }
        Print.text = myLog;
    }

    private void Update()
    {
    }

    public void CloseMenu()
    {
        Menu.SetActive(false);
    }

    public void DebugLoggerOn()
    {
        Print.gameObject.SetActive(true);
        CloseMenu();
    }

    public void DebugLoggerOff()
    {
        Print.gameObject.SetActive(false);
        CloseMenu();
    }

    public void Reset()
    {
        // DeleteAll removes every saved key. The in-memory tutorial flags and the static comic
        // settings are set back to their starting values too, so play starts again from the intro
        // comic.
        PlayerPrefs.DeleteAll();
        TutorialManager.Singleton.PlayedTutorial = false;
        TutorialManager.Singleton.PlayingHQTut = false;
        TutorialManager.Singleton.json = new Boomlagoon.JSON.JSONObject();
        TutorialManager.Singleton.json.Add("InGameCompleted", false);
        TutorialManager.Singleton.json.Add("HqComplete", false);
        ComicController.PrefabName = "Comic1_Intro";
        ComicController.SceneOnCompletion = "MainInGame";
        Loading.Singleton.LoadLevel("MainMenu", false);
        CloseMenu();
    }

    public void RevealRooms()
    {
        foreach (TaggedDungeonPiece room in FindObjectsOfType<TaggedDungeonPiece>())
        {
            room.Reveal(false);
        }
        CloseMenu();
    }

    public void Cheat()
    {
        PlayerPrefs.SetString("TrophiesUnlocked", "Unlocked");
        PlayerPrefs.SetInt("Hackatron", 2);
        PlayerPrefs.SetInt("MissionsUnlocked", 10);
        PlayerPrefs.SetInt("SpyAgency", 2);
        PlayerPrefs.SetInt("TotalGold", 9999999);
        CloseMenu();
        Loading.Singleton.LoadLevel("GumballHQ", false);
        // The ObjectiveController is destroyed after the HQ load has been requested.
        Destroy(ObjectiveController.Singleton.gameObject);
    }

    public void BlueGems()
    {
        PlayerPrefs.SetInt("Gem_Hp", 199);
        PlayerPrefs.SetInt("Gem_Hp", 199);
        PlayerPrefs.SetInt("Gem_Tp", 199);
        PlayerPrefs.SetInt("Gem_Def", 199);
        PlayerPrefs.SetInt("Gem_Att", 199);
        PlayerPrefs.SetInt("GoldBriefcases", 199);
        PlayerPrefs.SetInt("TotalGold", 9999999);
        CloseMenu();
        Loading.Singleton.LoadLevel("GumballHQ", false);
        Destroy(ObjectiveController.Singleton.gameObject);
    }

    public void ChangeRes()
    {
        // Halves when the width still matches the stored value and restores it otherwise; 1920 by
        // 1080 becomes 960 by 540, and then back again.
        if (Screen.currentResolution.width == initialScreenWidth)
        {
            Screen.SetResolution(initialScreenWidth / 2,initialScreenHeight / 2, true);
            Debug.Log("Res is now half");
            // The empty message adds a blank entry to the on-screen log.
            Debug.Log(string.Empty);
        }
        else
        {
            Screen.SetResolution(initialScreenWidth ,initialScreenHeight , true);
            Debug.Log("Res is now full");
            Debug.Log(string.Empty);
        }
    }

}
