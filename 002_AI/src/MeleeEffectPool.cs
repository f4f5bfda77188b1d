/*
 * Keeps a fixed ring of ten melee hit particle systems, each instantiated from a randomly chosen
 * prefab, and replays the next one in turn wherever an effect is requested. Initialize must run
 * before CreateEffect.
 */
using UnityEngine;

public static class MeleeEffectPool {
    private const int maxParticles = 10;
    private static ParticleSystem[] particleSystems;
    private static int nextParticleSystem = 0;

    public static void Initialize() {
        if (particleSystems != null) {
            return;
        }

        particleSystems = new ParticleSystem[maxParticles];
        for (int i = 0; i < maxParticles; i++) {
            GameObject hitEffectMelee = GameObject.Instantiate(
                UGen.SelectRandom<GameObject>(
                    SingleMonoBehaviour<GameStateManager>.instance.hitEffectMelee
                )
            );

            particleSystems[i] = hitEffectMelee.GetComponent<ParticleSystem>();
        }
    }

    public static void CreateEffect(Vector3 position, Quaternion rotation) {
        ParticleSystem ps = particleSystems[nextParticleSystem];
        ps.transform.SetPositionAndRotation(position, rotation);
        ps.Play();
        // The index wraps after the tenth effect, so the eleventh call reuses the first instance.
        nextParticleSystem = (nextParticleSystem + 1) % maxParticles;
    }
}
