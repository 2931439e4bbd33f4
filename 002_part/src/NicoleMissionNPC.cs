/// <summary>
/// The HQ mission NPC: her menu (ObjectToEnable) is the mission select. She takes her walkthrough
/// step as the other HQ NPCs do (her collider is off until the walkthrough sends the player back to
/// her).
/// </summary>
public class NicoleMissionNPC : BobartLarryNPC
{
}
