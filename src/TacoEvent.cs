using UnityEngine;

/// <summary>
/// Carries the kind of change, the player number and the taco into Game.UpdateGame.
/// </summary>
public class TacoEvent : MonoBehaviour
{
    public enum Type { STATUSCHAGE, CHEESEADD };
    public Type type;
    public int PlayerNumber;
    public Taco taco;
    public TacoEvent(Type type, int playerNumber, Taco taco)
    {
        this.type = type;
        this.PlayerNumber = playerNumber;
        this.taco = taco;
    }
}
