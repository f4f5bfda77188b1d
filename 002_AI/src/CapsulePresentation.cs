/*
 * Presents capsule rewards. PopulatePresentation marks the vending machine step done and restarts
 * a routine. The routine hides and resets the rewards view, waits cardDelay (0.05 s), shows the
 * collect button, then enables and fills the view. Pop hides the view and pushes the vending
 * machine menu; disabling moves to the next first-time step.
 */
using System.Collections;
using EvviNex.TRoutines;
using UnityEngine;

public class CapsulePresentation : SingleWindow<CapsulePresentation>
{
  [SerializeField] private GameObject collectButton;
  [SerializeField] private CapsuleRewardsView capsuleRewardsView;
  private float cardDelay = 0.05f;
  private TRoutine populatePresentationTRoutine = TRoutine.Null;

  public CapsuleRewardsView CapsuleRewardsView => capsuleRewardsView;

  public void PopulatePresentation(SpendTokenRecord[] rewardRecords)
  {
    FirstTimeUserExperience.CompleteVendingMachine();
    // The returned handle is stored so the next call restarts from it.
    populatePresentationTRoutine =
        populatePresentationTRoutine.Restart(this, PopulatePresentationCoroutine(rewardRecords));
  }

  private IEnumerator PopulatePresentationCoroutine(SpendTokenRecord[] rewardRecords)
  {
    // These lines use the view's static instance, not the serialized capsuleRewardsView field.
    global::CapsuleRewardsView.instance?.HideGameObjects();
    global::CapsuleRewardsView.instance?.ResetCreditsCurrency();

    yield return new WaitForSeconds(cardDelay);

    collectButton.SetActive(true);
    // Unlike the lines above, this call has no null check on the view instance. It runs before the
    // setup, as the view's OnEnable hides every reward object.
    global::CapsuleRewardsView.instance.EnableCapsuleRewardsView(true);
    global::CapsuleRewardsView.instance?.SetupRewards(rewardRecords);
  }

  protected override void OnDisable()
  {
    base.OnDisable();
    Cleanup();
    FirstTimeUserExperience.NextFTUE();
  }

  private void Cleanup()
  {
  }

  public override void Pop()
  {
    base.Pop();
    CapsuleRewardsView?.HideGameObjects();
    // Leaving the presentation always pushes the vending machine menu back.
    SingleWindow<VendingMachineMenu>.instance.Push(false);
  }
}
