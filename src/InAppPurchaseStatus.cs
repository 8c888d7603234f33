/// <summary>
/// Outcome passed to IIAP purchase callbacks: Succeeded, Failed or Cancelled.
/// </summary>
public enum InAppPurchaseStatus
{
	Succeeded,
	Failed,
	Cancelled
}
