using UnityEngine;

/// <summary>
/// Carries the player number and the amount grated into Game.UpdateGame.
/// </summary>
public class CheeseEvent : MonoBehaviour
{
    public enum Type { GRATED };
    public Type type;
    public int PlayerNumber;
    public int amount;
    public CheeseEvent(Type type, int playerNumber, int amount)
    {
        this.type = type;
        this.PlayerNumber = playerNumber;
        this.amount = amount;
    }
}
