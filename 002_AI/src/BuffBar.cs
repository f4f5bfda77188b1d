/*
 * Arranges up to five buff icons in a row, showing only those whose flag in buffStates is true and
 * centring them with fixed x offsets. UpdateLayout hides every icon and re-enables the flagged
 * ones in buffList order, collecting them in activeBuffs. It then spaces them according to how
 * many there are, using evenLayout or oddLayout. SetUpperPos and SetLowerPos move the whole bar
 * vertically between two serialized heights.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuffBar : MonoBehaviour
{
    [SerializeField] private GameObject invisiBuff;
    [SerializeField] private GameObject shieldBuff;
    [SerializeField] private GameObject strengthBuff;
    [SerializeField] private GameObject speedBuff;
    [SerializeField] private GameObject reloadBuff;

    [SerializeField] private float upperPos = 284;
    [SerializeField] private float lowerPos = 244;
    
    /// <summary>
    /// A new array is built on each access. Its order must match buffStates index for index, and
    /// UpdateLayout reads it only once per layout.
    /// </summary>
    private GameObject[] buffList =>
        new GameObject[] {invisiBuff, shieldBuff, strengthBuff, speedBuff, reloadBuff};

    private bool[] buffStates = new bool[5];
    private List<GameObject> activeBuffs = new List<GameObject>();

    /// <summary>
    /// Both tables step by 0.4. Even counts use the central entries, so two buffs sit at -0.2 and
    /// 0.2, and three sit at -0.4, 0 and 0.4.
    /// </summary>
    private float[] evenLayout = new float[] {-0.6f, -0.2f, 0.2f, 0.6f};
    private float[] oddLayout = new float[] {-0.8f, -0.4f, 0f, 0.4f, 0.8f};

    /// <summary>
    /// Counts the true flags, which equals activeBuffs.Count once ShowBuffs has run.
    /// </summary>
    private int NumActive
    {
        get
        {
            int count = 0;
            for (var i = 0; i < buffStates.Length; i++)
            {
                count += buffStates[i] ? 1 : 0;
            }

            return count;
        }
    }

    public void SetUpperPos()
    {
        var pos = transform.localPosition;
        pos.y = upperPos;
        transform.localPosition = pos;
    }

    public void SetLowerPos()
    {
        var pos = transform.localPosition;
        pos.y = lowerPos;
        transform.localPosition = pos;
    }

    private void UpdateLayout()
    {
        var buffs = buffList;
        var activeCount = NumActive;

        // Hiding everything first makes sure icons whose flag was cleared are turned off before
        // the active ones are shown again.
        HideAll(buffs);
        ShowBuffs(buffs);

        // No case beyond 5 is needed, because buffStates has five entries.
        switch (activeCount)
        {
            case 0:
                return;
            case 1:
                // N=1: Center
                SetPosition(activeBuffs[0], 0);
                return;
            case 2:
                // N=2: evenLayout[1], evenLayout[2]
                SetPosition(activeBuffs[0], evenLayout[1]);
                SetPosition(activeBuffs[1], evenLayout[2]);
                return;
            case 3:
                // N=3: oddLayout[1], oddLayout[2], oddLayout[3]
                SetPosition(activeBuffs[0], oddLayout[1]);
                SetPosition(activeBuffs[1], oddLayout[2]);
                SetPosition(activeBuffs[2], oddLayout[3]);
                return;
            case 4:
                // N=4: evenLayout[0], evenLayout[1], evenLayout[2], evenLayout[3]
                SetPosition(activeBuffs[0], evenLayout[0]);
                SetPosition(activeBuffs[1], evenLayout[1]);
                SetPosition(activeBuffs[2], evenLayout[2]);
                SetPosition(activeBuffs[3], evenLayout[3]);
                return;
            case 5:
                // N=5: oddLayout[0], oddLayout[1], oddLayout[2], oddLayout[3], oddLayout[4]
                SetPosition(activeBuffs[0], oddLayout[0]);
                SetPosition(activeBuffs[1], oddLayout[1]);
                SetPosition(activeBuffs[2], oddLayout[2]);
                SetPosition(activeBuffs[3], oddLayout[3]);
                SetPosition(activeBuffs[4], oddLayout[4]);
                return;
        }
    }

    /// <summary>
    /// Only x is changed, so each icon keeps its own y and z.
    /// </summary>
    private void SetPosition(GameObject o, float xPos)
    {
        Transform t = o.transform;
        Vector3 pos = t.localPosition;
        pos.x = xPos;
        t.localPosition = pos;
    }

    private void ShowBuffs(GameObject[] buffs)
    {
        // The list is rebuilt each time, so activeBuffs[0] is always the lowest-index active buff
        // and takes the leftmost slot.
        activeBuffs.Clear();
        for (var i = 0; i < buffStates.Length; i++)
        {
            if (buffStates[i] == false)
            {
                continue;
            }

            activeBuffs.Add(buffs[i]);
            buffs[i].SetActive(true);
        }
    }

    private void HideAll(GameObject[] buffs)
    {
        for (int i = 0; i < buffs.Length; i++)
        {
            buffs[i].SetActive(false);
        }
    }
}
