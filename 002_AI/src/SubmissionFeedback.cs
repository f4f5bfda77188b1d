/*
 * A component whose Start and Update methods have empty bodies, so attaching it adds no behaviour.
 */
using UnityEngine;

public class SubmissionFeedback : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
