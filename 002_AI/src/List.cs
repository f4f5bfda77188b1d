/*
 * Declares two empty admin reply types that hold no data.
 */
using UnityEngine;

[ResponseAdmin]
public class AddXpResponse {}

[ResponseAdmin]
public class ResetForceFactorResponse {}
