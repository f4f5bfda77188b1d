/*
 * Response body for the age gate: adult flag, email, parent-created flag and success.
 */
using UnityEngine;

[ResponseSocial]
public class AgeGateResponse
{
    public bool adult;
    public string email;
    public bool parent_created;
    public bool success;
}
