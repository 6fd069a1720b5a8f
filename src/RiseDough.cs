using Mirror;
using UnityEngine;

/// <summary>
/// A thrown ball of instant-rise dough: it rises, then bursts and knocks back the players near it.
/// </summary>
public class RiseDough : NetworkBehaviour
{
    [SyncVar] public int ThrownPlayerNumber;
    [SerializeField] float riseTime = 1f;
    [SerializeField] float explosionRadius = 3f;
    [SerializeField] float explosionForce = 15f;
    float timeRisen = 0f;

    [ServerCallback]
    private void FixedUpdate()
    {
        timeRisen += Time.fixedDeltaTime;
        transform.localScale = Vector3.one * (1 + timeRisen);
        if (timeRisen < riseTime)
        {
            return;
        }

        foreach (NetworkGamePlayer player in (NetworkManager.singleton as NetworkManagerMK).GamePlayers.ToArray())
        {
            if (player.PlayerNumber != ThrownPlayerNumber && Vector3.Distance(player.transform.position, transform.position) <= explosionRadius)
            {
                player.GetExploded(transform.position, explosionForce, true);
            }
        }
        NetworkServer.Destroy(gameObject);
    }
}
