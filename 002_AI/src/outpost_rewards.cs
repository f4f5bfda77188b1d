/*
 * Declares reward claim replies; the outpost claim returns package yields grouped as an array of
 * arrays.
 */
using System;

[Serializable]
[ResponseProgressionV1]
public class ClaimOutpostRewardResponse {
	public PackageYield[][] rewards;
}

[Serializable]
[ResponseProgression]
public class ClaimRewardResponse {}

[Serializable]
public class PackageYield {
  public string kind;
  public string pkey;
  public int quantity = -1;
}
