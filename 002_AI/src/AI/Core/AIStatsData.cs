using UnityEngine;

namespace AI.Core {
    /// <summary>Base stats of an AI agent type (an asset set on the agent prefab).</summary>
    [CreateAssetMenu(fileName = "AIStatsData", menuName = "UGenData/AI/AIStatsData")]
    public class AIStatsData : ScriptableObject {
        public AIType aiType;
        public float maxHp = 100f;
        public float minSpeed = 2f;
        public float maxSpeed = 5f;
        public float scanRange = 32f;
        public float minAttackRange = 0f;
        public float maxAttackRange = 2.5f;
        public float minProjectileAttackRange = 6f;
        public float maxProjectileAttackRange = 24f;
        public bool hasViewCone;
        public float viewConeAngle = 90f;
        public float initialInvulnerabilityTime = 1f;
        /// <summary>Wide bodies steer with a wider clearance (BotAI.DoFixedUpdate wideAI).</summary>
        public bool wide;
    }
}
