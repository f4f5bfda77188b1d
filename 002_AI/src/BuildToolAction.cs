/*
 * Turns a BuildToolActionMetadata asset into a live action. Create instantiates the asset's prefab
 * under a tool item or a palette item, scales it, links the spawned BuildToolAction back to the
 * asset and hands it to the item. On Start the action hooks its OnPointerUp to pointer-up and
 * touch-pad-up handlers on the owning item, so subclasses only need to override OnPointerUp.
 */
using NewtonVR;
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu]
public class BuildToolActionMetadata : BuildToolItemMetadata
{
  [SerializeField]
  private string m_label;
  [SerializeField, TextArea(5, 5)]
  private string m_description;
  public GameObject actionPrefab;
  public float scale = 1;

  public override string label => m_label;
  [HideInInspector]
  public override string itemType => "BuildToolActionMetadata";
  public override string description => m_description;

  public override void RegisterSelf()
  {
  }

  /// <summary>
  /// actionPrefab must carry a BuildToolAction component. The clone is parented to the item's block
  /// transform and keeps its local pose.
  /// </summary>
  public override GameObject Create(BuildToolItem item)
  {
    GameObject newItem = GameObject.Instantiate(actionPrefab, item.components.block.transform);
    newItem.transform.localScale = UGen._xxx(scale);

    BuildToolAction action = newItem.GetComponent<BuildToolAction>();
    action.meta = this;
    item.SetAction(action);

    return newItem;
  }

  /// <summary>
  /// Works like the other overload, but parents the clone to the palette item's BlockParent.
  /// </summary>
  public override GameObject Create(BuildPaletteItem item)
  {
    GameObject newItem = GameObject.Instantiate(actionPrefab, item.BlockParent, worldPositionStays: false);
    newItem.transform.localScale = UGen._xxx(scale);

    BuildToolAction action = newItem.GetComponent<BuildToolAction>();
    action.meta = this;
    item.SetAction(action);

    return newItem;
  }
}

public class BuildToolAction : MonoBehaviour
{
  public BuildToolActionMetadata meta;
  /// <summary>
  /// Looked up on every access, so it is null unless the action sits under a BuildToolItem.
  /// </summary>
  public BuildToolItem item => GetComponentInParent<BuildToolItem>();
  protected NVRHand hand => SingleMonoBehaviour<UIManager>.instance.rightTouchPadInput.hand;
  protected MobileBuildToolController tool => SingleMonoBehaviour<MobileBuildToolController>.instance;


  public virtual void OnPointerUp()
  {
  }

  /// <summary>
  /// Existing handlers are reused, so several actions on one item share them instead of stacking
  /// components. A pointer release and a touch-pad release both end in OnPointerUp.
  /// </summary>
  private void Start()
  {
    OnPointerUpHandler pointer = item.gameObject.GetComponent<OnPointerUpHandler>();
    if (pointer == null) pointer = item.gameObject.AddComponent<OnPointerUpHandler>();
    pointer.onPointerUp.AddListener(OnPointerUp);

    OnTouchPadUpHandler touchpad = item.gameObject.GetComponent<OnTouchPadUpHandler>();
    if (touchpad == null) touchpad = item.gameObject.AddComponent<OnTouchPadUpHandler>();
    touchpad.onTouchPadUp.AddListener(OnPointerUp);

    if (item.gameObject.GetComponent<OnClickHandler>() == null)
      item.gameObject.AddComponent<OnClickHandler>();
  }
}
