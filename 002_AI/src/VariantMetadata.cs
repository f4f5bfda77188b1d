/*
 * Holds a variant's string friendly id and float sort order.
 */
using Sirenix.Serialization;
using Sirenix.OdinInspector;

public class VariantMetadata {
    [OdinSerialize, ReadOnly] public string friendly_id;
    [OdinSerialize, ReadOnly] public float sort_order;
}
