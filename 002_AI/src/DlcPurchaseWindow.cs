using System;

/// <summary>The DLC offer's confirm window: the buy button runs the action the offer set, then the offer closes it.</summary>
public class DlcPurchaseWindow : Window
{
    private Action clickAction;

    public void SetClickAction(Action action) => clickAction = action;

    public void UE_Buy() => clickAction?.Invoke();
}
