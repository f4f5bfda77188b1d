/*
 * Window whose Pop also closes the submission menu.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowSubmission : Window
{
    public override void Pop()
    {
        base.Pop();
        // Runs even when base.Pop did nothing because this window was not on top.
        SingleMonoBehaviour<DaldatecSubmissionMenuController>.instance.Close();
    }
}
