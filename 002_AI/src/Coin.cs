using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An energy coin players (or coin-collecting AI) pick up. Coins are spawned locally from a pool
/// of the "Coin" prefab; Remove puts one back.
/// </summary>
public class Coin : MonoBehaviour
{
    const string prefabName = "Coin";
    const int primeCount = 16;

    static readonly Stack<Coin> pool = new Stack<Coin>();
    static readonly List<Coin> active = new List<Coin>();

    static Coin Instantiate()
    {
        var prefab = u.PhotonPool.IsInstanceNull ? null : u.PhotonPool.FindPrefab(prefabName);
        if (prefab == null) return null;
        var go = Object.Instantiate(prefab);
        go.SetActive(false);
        var coin = go.GetComponent<Coin>() ?? go.AddComponent<Coin>();
        return coin;
    }

    public static void PrimePool()
    {
        while (pool.Count < primeCount)
        {
            var coin = Instantiate();
            if (coin == null) return;
            pool.Push(coin);
        }
    }

    /// <summary>Spawns a coin at position, thrown with velocity.</summary>
    public static Coin Create(Vector3 position, Vector3 velocity)
    {
        Coin coin = null;
        while (pool.Count > 0 && coin == null) coin = pool.Pop();
        if (coin == null) coin = Instantiate();
        if (coin == null) return null;
        coin.transform.position = position;
        coin.gameObject.SetActive(true);
        var rb = coin.GetComponent<Rigidbody>();
        if (rb != null) rb.velocity = velocity;
        active.Add(coin);
        return coin;
    }

    public static void Remove(Coin coin)
    {
        if (coin == null || !active.Remove(coin)) return;
        coin.gameObject.SetActive(false);
        pool.Push(coin);
    }
}
